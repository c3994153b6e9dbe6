using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;
using ProFit.Setup.InstallProcess;
using ProFit.Setup.Translation;
using ProFitStringEnums;
using Xunit;

namespace ProFit.Tests
{
    /// <summary>
    /// Setup: the installer runs each install step through SoftwareInstall, which hands an Exe step to
    /// ExeInstall; the step's exit code sets its state and a failed step is named as the failed installer.
    /// </summary>
    public class SetupTests
    {
        [Fact]
        public void ExeStepStateFollowsItsExitCode()
        {
            // The step logs into the installer's log folder, which Setup's start makes (App.CreateLogsFolder).
            Directory.CreateDirectory(AppSettings.LogFilesDirectory);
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

        [Fact(Timeout = 60000)]
        public async Task ExeStepThatWritesMoreThanAPipeHoldsStillEnds()
        {
            Directory.CreateDirectory(AppSettings.LogFilesDirectory);
            var item = new InstallItem(new XElement("Feature", new XAttribute("Name", "Chatty"), new XAttribute("ExecType", "Exe"),
                new XAttribute("Exec", "/bin/sh"), new XAttribute("Cmdline", "-c \"head -c 1000000 /dev/zero\"")));

            await Task.Run(new SoftwareInstall(item).Execute);

            Assert.Equal(InstallItem.State.Complete, item.InstallState);
        }

        /// <summary>
        /// The install loop's zip worker hands each ZipOnly step to SoftwareInstall and counts it installed when
        /// it ends InstallCompleted: the archive is unpacked into the step's install location.
        /// </summary>
        [Fact]
        public void ZipOnlyStepUnpacksIntoItsInstallLocation()
        {
            var folder = Directory.CreateTempSubdirectory("profit-setup-").FullName;
            var zip = Path.Combine(folder, "Step.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("Step.txt").Open()))
            {
                writer.Write("installed");
            }
            var item = new InstallItem(new XElement("Feature", new XAttribute("Name", "Zip"), new XAttribute("ExecType", "ZipOnly"),
                new XAttribute("Exec", zip))) { InstallLocation = Path.Combine(folder, "ProFit") };

            new SoftwareInstall(item).Execute();

            Assert.Equal(InstallItem.State.InstallCompleted, item.InstallState);
            Assert.Equal("installed", File.ReadAllText(Path.Combine(folder, "ProFit", "Step.txt")));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The window's title, pages, prompts and the install loop read their texts by the installer's key list
        /// through InstallerTranslator: each key has an English text that formats with the (at most two) values
        /// its callers give, so the window's constructor no longer throws on a missing title.
        /// </summary>
        [Fact]
        public void EveryInstallerKeyHasAnEnglishText()
        {
            foreach (var key in Enum.GetValues<ProFitInstallerStringKeys>())
            {
                var text = InstallerTranslator.GetString(key);
                Assert.False(string.IsNullOrEmpty(text), key + " has no text");
                _ = string.Format(CultureInfo.InvariantCulture, text, "1", "2");
            }
        }
    }
}
