using Xunit;

namespace ProFit.Tests.Setup
{
    /// <summary>
    /// Module service install: the Bootstrapper installs or updates the module service through Setup.exe. Runs the built
    /// Bootstrapper under Mono beside the stand-in Setup.exe (file version 1.1.0.0, which records its version
    /// as installed), with the Windows Installer stand-in answering from a copy of its example record.
    /// </summary>
    public class BootstrapperTests
    {
        private const string UpgradeCode = @"SOFTWARE\Classes\Installer\UpgradeCodes\64C964593CF5C2C4BBF6327FB1E09FD3";
        private const string Service = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\A0F5C8B214D769E43A2CE5F1B9D0C473\InstallProperties";

        /// <summary>
        /// Runs the Bootstrapper with the service recorded at the given version (none: no related product)
        /// and gives its exit code and the version recorded afterwards.
        /// </summary>
        private static (int ExitCode, string Version) Run(string installed, bool setupThere, params string[] args)
        {
            using (var bootstrapper = new MonoProgram("Bootstrapper"))
            {
                var values = Path.Combine(bootstrapper.Key(Service), "values.xml");
                File.WriteAllText(values, File.ReadAllText(values).Replace(">1.0.0<", ">" + installed + "<"));
                if (installed == null)
                {
                    Directory.Delete(bootstrapper.Key(UpgradeCode), true);
                }
                if (!setupThere)
                {
                    File.Delete(Path.Combine(bootstrapper.Folder, "Setup.exe"));
                }
                var exitCode = bootstrapper.Run(false, "Bootstrapper.exe", args).ExitCode;
                return (exitCode, bootstrapper.Value(Service, "DisplayVersion"));
            }
        }

        [Theory]
        [InlineData("1.0.0", "1.1.0.0")]
        [InlineData(null, "1.1.0.0")]
        [InlineData("2.0", "2.0")]
        public void SetupRunsOnlyWhenNoSameOrNewerVersionIsInstalled(string installed, string afterwards)
        {
            Assert.Equal((0, afterwards), Run(installed, true));
        }

        [Fact]
        public void SilentUpdateRunsSetupToo()
        {
            Assert.Equal((0, "1.1.0.0"), Run("1.0.0", true, "/SILENT"));
        }

        [Fact]
        public void MissingSetupEndsWithMinus10()
        {
            Assert.Equal((unchecked((byte)-10), "1.0.0"), Run("1.0.0", false, "/passive"));
        }

        [Fact]
        public void WrongArgumentEndsWithMinus11WithoutRunningSetup()
        {
            Assert.Equal((unchecked((byte)-11), "1.0.0"), Run("1.0.0", true, "/quiet"));
        }
    }
}
