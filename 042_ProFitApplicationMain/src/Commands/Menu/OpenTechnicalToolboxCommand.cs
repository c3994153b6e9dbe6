using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that shows the technical toolbox window of the current fitting. Shown only
    /// when the ShowTechnicalToolbox setting is true, as the other diagnostic commands are.
    /// </summary>
    internal class OpenTechnicalToolboxCommand : ActiveViewDependentCommandBase
    {
        public OpenTechnicalToolboxCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption => "Technical Toolbox...";

        public override bool IsAvailable => AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox").GetValueOrDefault();

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && AppController.Instance.ActiveController is ProFitFittingController;
        }

        public override void Execute(object parameter)
        {
            var window = (AppController.Instance.ActiveController as ProFitFittingController)?.GetTechnicalToolboxWindow();
            window?.Show();
            window?.Activate();
        }
    }
}
