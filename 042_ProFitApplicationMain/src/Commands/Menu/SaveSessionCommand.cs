using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that saves the current fitting session, as Save or as Save As by the reason
    /// it is given; enabled only in a fitting session.
    /// </summary>
    internal class SaveSessionCommand : ActiveViewDependentCommandBase
    {
        private readonly SessionSaveReason _reason;

        public SaveSessionCommand(UIActionCategory uiActionCategory, SessionSaveReason reason)
            : base(uiActionCategory)
        {
            _reason = reason;
            AddBlockingCategory(UIActionCategory.Save);
        }

        public override string Caption => UITranslator.GetString(_reason == SessionSaveReason.ExplicitSaveAs
            ? ProFitStringKeys.Menu_File_SaveAs
            : ProFitStringKeys.Menu_File_Save);

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && AppController.Instance.IsInFittingSession;
        }

        /// <summary>
        /// A CancelException from the save dialog is swallowed, so cancelling is silent.
        /// </summary>
        public override void Execute(object parameter)
        {
            try
            {
                AppController.Instance.SessionController.AttemptSave(_reason);
            }
            catch (CancelException) { }
        }
    }
}
