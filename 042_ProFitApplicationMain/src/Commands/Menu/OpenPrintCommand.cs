using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.CustomPrintDialog;
using ProFit.Application.Main.Managers;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that opens the print dialog, from which the reports of the current fitting
    /// session are printed or previewed; enabled only in a fitting session.
    /// </summary>
    internal class OpenPrintCommand : ActiveViewDependentCommandBase
    {
        public OpenPrintCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
            AddBlockingCategory(UIActionCategory.Print);
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.PrintReport) + "...";

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && AppController.Instance.IsInFittingSession;
        }

        /// <summary>
        /// A Report handed as the parameter (the office-system observers' audiogram print) is the dialog's preselected
        /// report; without one the dialog picks its default from the active view.
        /// </summary>
        public override void Execute(object parameter)
        {
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.UiBlocking))
            {
                WPFDialog dialog = new WPFDialog
                {
                    Title = UITranslator.GetString(ProFitStringKeys.PrintReport),
                    ShowSystemMenu = false,
                    SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                    ResizeMode = System.Windows.ResizeMode.NoResize,
                };
                dialog.Uid = "PrintDialog";
                dialog.Content = new CustomPrintDialog
                {
                    DataContext = new PrintViewModel(AppController.Instance.SessionController.FittingController, dialog, new PrintManager(), parameter as Report?)
                };
                dialog.ShowDialog();
            }
        }
    }
}
