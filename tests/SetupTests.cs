using System.Xml.Linq;
using ProFit.Setup.InstallProcess;
using Xunit;

namespace ProFit.Tests
{
    /// <summary>
    /// Job 16: the installer runs each install step through SoftwareInstall, which hands an Exe step to
    /// ExeInstall; the step's exit code sets its state and a failed step is named as the failed installer.
    /// </summary>
    public class SetupTests
    {
        [Fact]
        public void ExeStepStateFollowsItsExitCode()
        {
            InstallItem Run(string exitCode)
            {
                var item = new InstallItem(new XElement("Feature", new XAttribute("Name", "Step"), new XAttribute("ExecType", "Exe"),
                    new XAttribute("Exec", "/bin/sh"), new XAttribute("Cmdline", "-c \"exit " + exitCode + "\"")));
                var completed = false;
                var install = new SoftwareInstall(item);
                install.CompleteEvent += (s, e) => completed = true;
                install.Execute();
                Assert.True(completed);
                return item;
            }

            Assert.Equal(InstallItem.State.Complete, Run("0").InstallState);
            Assert.Equal(InstallItem.State.Fail, Run("1").InstallState);
            Assert.Equal("z_Step", ProgramArgumentMode.Instance.FailedInstaller);
        }
    }
}
