/*
 * Menu command, available under the DSLv5InstrumentSupport feature, that builds the DSLv5 About
 * view and binds it to its view model. It then shows the view modally in a dialog that has no
 * system menu and is titled with the plain About text.
 */
namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using ProFitStringEnums;
    using Application.Main.Dialogs.AboutDialogs;
    using Resources.GlobalResources;

    internal class OpenAboutDSLv5Command : UIConfigurationFeatureCommandBase
    {
        public OpenAboutDSLv5Command(UIActionCategory uiActionCategory) 
            : base(uiActionCategory, UIConfigurationFeature.DSLv5InstrumentSupport) { }

        public override string Caption
        {
            get { return UITranslator.GetString(ProFitStringKeys.AboutDSLv5i0122) + "..."; }
        }

        public override void Execute(object param)
        {
            WPFDialog dialog = new WPFDialog();
            AboutDSLv5View view = new AboutDSLv5View();            
            // The callback gives the view model a way to close the dialog. It refers to the dialog
            // created above, so that dialog must exist before the view model is built.
            AboutDSLv5ViewModel viewModel = new AboutDSLv5ViewModel(o =>
            {
                dialog.PerformClose();
            });
            
            view.DataContext = viewModel;
            dialog.Content = view;
            dialog.ShowSystemMenu = false;
            dialog.Title = UITranslator.GetString(ProFitStringKeys.About);
            dialog.ShowDialog();
        }
    }
}
