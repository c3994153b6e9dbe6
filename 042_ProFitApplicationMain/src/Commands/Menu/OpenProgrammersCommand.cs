/*
 * Opens the programmer selection dialog and is enabled only while the active view is not a fitting
 * view.
 */
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Resources;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    internal class OpenProgrammersCommand : ActiveViewDependentCommandBase
    {
        public OpenProgrammersCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption
        {
            get { return $"{Framework.Components.UITranslator.GetString(ProFitStringKeys.ProFit_Programmers)}..."; }
        }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) &&
                   !(AppController.Instance.ActiveView is IFittingView);
        }

        /// <summary>
        /// The communications controller's current view is cast with as, so this call requires that
        /// view to be a CommunicationsView, because any other type yields null before
        /// CommunicationsViewModel is read.
        /// </summary>
        public override void Execute(object parameter)
        {
            (ProFitController.Instance.CommunicationsController.CurrentView as CommunicationsView).CommunicationsViewModel.ShowProgrammerSelectionDialog();
        }
    }
}
