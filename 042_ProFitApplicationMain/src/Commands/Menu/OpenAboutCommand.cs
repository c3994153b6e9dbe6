/*
 * Menu command that opens the general About box through the application controller's dialog
 * service. Its caption is the localized About text followed by an ellipsis.
 */
namespace ProFit.Application.Main.Commands.Menu
{
    using Application.MVC;
    using ProFitStringEnums;
    using Framework.Components;
    using Resources.GlobalResources;

    internal class OpenAboutCommand : ButtonCommandBase
    {
        public OpenAboutCommand(UIActionCategory uiActionCategory) : base(uiActionCategory) { }

        public override string Caption
        {
            get
            {
                return UITranslator.GetString(ProFitStringKeys.About) + "...";
            }
        }

        public override void Execute(object param)
        {
            AppController.Instance.GeneralDialogService.ShowAboutBox();
        }
    }
}
