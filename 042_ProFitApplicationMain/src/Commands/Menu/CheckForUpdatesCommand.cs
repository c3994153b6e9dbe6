using System.Diagnostics;
using System.IO;
using System.Reflection;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that starts the updater beside this assembly with its "CheckForUpdates"
    /// argument, which shows the updater's check window. Shown only when the skin supports
    /// updating and the updater is not disabled on this machine.
    /// </summary>
    internal class CheckForUpdatesCommand : ButtonCommandBase
    {
        private const string UpdaterExeName = "ProFitUpdater.SystemTray.exe";

        public CheckForUpdatesCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.Menu_Help_CheckForUpdates);

        public override bool IsAvailable =>
            UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.Updating)
            && !ProFit.Framework.Configuration.UpdaterConfiguration.UpdaterDisabledForThisMachine()
            && File.Exists(UpdaterExePath);

        private static string UpdaterExePath => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), UpdaterExeName);

        public override void Execute(object parameter)
        {
            if (File.Exists(UpdaterExePath))
            {
                var process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.FileName = UpdaterExePath;
                process.StartInfo.Arguments = "CheckForUpdates";
                process.Start();
            }
        }
    }
}
