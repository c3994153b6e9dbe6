/*
 * Menu command that shows the end user license agreement in a modal dialog titled
 * LicenseAgreement. The dialog has no system menu, and its view is bound to a view model.
 */
namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using ProFitStringEnums;
    using Resources.GlobalResources;
    using Application.GlobalViews.Dialogs;

    internal class OpenEULACommand : ButtonCommandBase
    {
        public OpenEULACommand(UIActionCategory uiActionCategory) : base(uiActionCategory) { }

        public override string Caption
        {
            get
            {
                return UITranslator.GetString(ProFitStringKeys.EULA) + "...";
            }
        }

        public override void Execute(object param)
        {
            WPFDialog dialog = new WPFDialog();

            EndUserLicenseAgreementView view = new EndUserLicenseAgreementView();
            // The view model is given the dialog itself, so the dialog has to be created before
            // the view model.
            EndUserLicenseAgreementViewModel viewModel = new EndUserLicenseAgreementViewModel(dialog);
            view.DataContext = viewModel;

            dialog.Title = UITranslator.GetString(ProFitStringKeys.LicenseAgreement);
            dialog.Content = view;
            dialog.ShowSystemMenu = false;
            dialog.ShowDialog();
        }
    }
}
