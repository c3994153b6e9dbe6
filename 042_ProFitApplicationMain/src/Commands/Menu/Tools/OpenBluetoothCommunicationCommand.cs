/*
 * Menu command that navigates to the Bluetooth communication fitting view. It is shown only inside
 * a fitting whose bound state reports IsPatientBleBlockedAvailable, and only when the base
 * availability also holds.
 */
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu.Tools
{
    public class OpenBluetoothCommunicationCommand : ActiveViewDependentCommandBase
    {
        public OpenBluetoothCommunicationCommand(UIActionCategory uiActionCategory) : base(uiActionCategory)
        {
            // FittingAction is added as a blocking category on top of the one given to the base
            // constructor.
            AddBlockingCategory(UIActionCategory.FittingAction);
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.BluetoothCommunication) + "...";

        public override bool IsAvailable
        {
            get
            {
                return base.IsAvailable && CurrentViewManager.Instance.IsInFitting &&
                       CurrentViewManager.Instance.BoundFittingState.IsPatientBleBlockedAvailable;
            }
        }

        public override void Execute(object parameter)
        {
            ProFitController.Instance.NavigateToFitting(FittingViewType.BluetoothCommunicationView); 
        }
    }
}
