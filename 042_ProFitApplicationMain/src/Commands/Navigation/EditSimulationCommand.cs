/*
 * Leaves the current session for product selection. It saves the session, stores the CROS
 * transmitter side for the detail view, then goes back to a selection screen.
 */
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.GlobalViews.SimulateProducts.DetailView;
using ProFit.Application.MVC;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class EditSimulationCommand : ViewNavigationCommandBase
    {
        public override string Caption => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TX01_MSG05_40_Simulation);

        public override bool IsActiveView => false;

        protected override void Navigate()
        {
            // Goes to rim configuration only when the session is a product-selection session whose
            // selection has no invalid side. Any other session type, or any invalid side, goes
            // back to aid selection.
            var selectionViewToReturnTo = AppController.Instance.SessionController is SelectProductsSessionController selectProductsSessionController &&
                                          selectProductsSessionController.SelectionController.InvalidSide == FittingSide.None
                ? SelectionViewType.SelectRimConfiguration
                : SelectionViewType.SelectAid;

            AppController.Instance.SaveOnExitingSession();
            DetailViewModel.PreviousCrosTransmitterSide = AppController.Instance.GetCrosTransmitterSideIfInFitting();
            AppController.Instance.NavigateToSelection(selectionViewToReturnTo);
        }
    }
}
