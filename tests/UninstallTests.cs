using System.Diagnostics;
using Xunit;

namespace ProFit.Tests.Setup
{
    /// <summary>
    /// Uninstall: the uninstaller lists the patches of the installed products and asks Windows Installer to remove
    /// the one picked. Runs the built ProFit.Setup.Uninstall.exe under Mono and Xvfb through its own Main (admin
    /// and running checks included), from a driver that clicks its buttons, with the Windows Installer stand-in
    /// (msi.dll, MSIEXEC.EXE) and a copy of the stand-in's example record.
    /// </summary>
    public class UninstallTests
    {
        private const string Product = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\2C6AA7E4D1C055F4D9B3A7E3B5C1D201";

        /// <summary>
        /// Starts the uninstaller; clicks "Remove Patch" when it is enabled, prints the patch list of the prompt,
        /// picks the patch named by its second argument and clicks "Remove", else closes the window.
        /// </summary>
        private const string Driver = @"
using System; using System.Linq; using System.Reflection; using System.Windows.Forms;
static class Driver {
    [STAThread] static void Main(string[] args) {
        Application.Idle += (sender, e) => {
            var forms = Application.OpenForms.Cast<Form>().ToList();
            var prompt = forms.FirstOrDefault(f => f.Name == ""PromptWindow"");
            var patchPrompt = forms.FirstOrDefault(f => f.Name == ""PatchPrompt"");
            if (patchPrompt != null) {
                var patches = (ComboBox)patchPrompt.Controls[""cboPatches""];
                Console.WriteLine(""patches: "" + string.Join(""|"", patches.Items.Cast<object>()));
                patches.SelectedIndex = args.Length > 1 ? patches.Items.IndexOf(args[1]) : -1;
                ((Button)patchPrompt.Controls[patches.SelectedIndex < 0 ? ""btnCancel2"" : ""btnRemove""]).PerformClick();
                if (!prompt.IsDisposed) prompt.Close();
            } else if (prompt != null) {
                var button = (Button)prompt.Controls[""btnPatch""];
                Console.WriteLine(button.Text + (button.Enabled ? """" : "" (disabled)""));
                if (button.Enabled) button.PerformClick(); else prompt.Close();
            }
        };
        Assembly.LoadFrom(args[0]).EntryPoint.Invoke(null, new object[] { new string[0] });
    }
}";

        private static (string Output, bool Hotfix1, bool Hotfix2) Run(bool productKey, params string[] patch)
        {
            using (var uninstall = new MonoProgram("ProFit.Setup.Uninstall"))
            {
                if (!productKey)
                {
                    Directory.Delete(uninstall.Key(@"SOFTWARE\Zenrovio\ProFit"), true);
                }
                File.WriteAllText(Path.Combine(uninstall.Folder, "Driver.cs"), Driver);
                using (var mcs = Process.Start(new ProcessStartInfo("mcs", "-r:System.Windows.Forms.dll Driver.cs") { WorkingDirectory = uninstall.Folder }))
                {
                    mcs.WaitForExit();
                    Assert.Equal(0, mcs.ExitCode);
                }
                var (exitCode, output) = uninstall.Run(true, "Driver.exe", new[] { Path.Combine(uninstall.Folder, "ProFit.Setup.Uninstall.exe") }.Concat(patch).ToArray());
                Assert.Equal(0, exitCode);
                return (output.Trim(), Directory.Exists(uninstall.Key(Product + @"\Patches\19E2B0C7F6A382D45B4EF0A9C1D7E325")),
                    Directory.Exists(uninstall.Key(Product + @"\Patches\8C7F3A5D2B1960E4C8D4B2E6A0F9D137")));
            }
        }

        [Fact]
        public void PatchListHoldsThePatchesOfTheProductsProFitRecords()
        {
            Assert.Equal(("Remove Patch" + Environment.NewLine + "patches: Pro Fit 5.1 Hotfix 1|Pro Fit 5.1 Hotfix 2", true, true), Run(true));
        }

        [Fact]
        public void WithoutProFitsProductsNoPatchCanBeRemoved()
        {
            Assert.Equal(("Remove Patch (disabled)", true, true), Run(false));
        }

        [Fact]
        public void RemovingAPatchAsksWindowsInstallerToRemoveThatPatchOnly()
        {
            Assert.Equal(("Remove Patch" + Environment.NewLine + "patches: Pro Fit 5.1 Hotfix 1|Pro Fit 5.1 Hotfix 2", true, false), Run(true, "Pro Fit 5.1 Hotfix 2"));
        }
    }
}
