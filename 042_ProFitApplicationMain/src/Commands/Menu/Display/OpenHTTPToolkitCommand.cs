/*
 * Menu command that opens a new, non-modal HTTP toolkit window each time it runs. It is available
 * only when the ShowTechnicalToolbox app setting is true; a null setting counts as false.
 */
using ProFit.Application.Main.Windows;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu.Display
{
    internal class OpenHTTPToolkitCommand : ButtonCommandBase
    {
        public OpenHTTPToolkitCommand() : base(UIActionCategory.Window) { }

        public override string Caption => "HTTP Toolkit...";

        public override bool IsAvailable => AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox").GetValueOrDefault();

        public override void Execute(object param) => new HTTPToolkitWindow().Show();
    }
}
