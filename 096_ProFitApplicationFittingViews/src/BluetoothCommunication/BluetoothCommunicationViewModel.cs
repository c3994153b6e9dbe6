/*
 * A MEF-exported dialog view model that shows a per-side boolean adjustment for blocking the
 * patient's Bluetooth Low Energy connection. It also offers an OK command that raises
 * CloseRequested. The adjustment view model is rebuilt on each base refresh from a factory tied to
 * clearing BLE bonds and accessory associations. Its session notes are recorded under the patient
 * BLE blocked entry.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.AdjustmentBinding.AdjustmentFactories;
using ProFit.Controls.General.WPF;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Application.FittingLogicCore.SessionNotes;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.BluetoothCommunication
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BluetoothCommunicationViewModel : SupportedSideAdjustmentFittingViewModel
    {
        private BinauralBooleanAdjustmentCompositeViewModel _isPatientBleBlockedViewModel;
        public event EventHandler CloseRequested;

        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// True only when no instrument has the TabletBluetooth source; with no instruments at all
        /// it is true.
        /// </summary>
        public bool IsBluetoothToggleAvailable => !Instruments.Any(fi => fi.Source == FittingInstrumentSource.TabletBluetooth);

        public BinauralBooleanAdjustmentCompositeViewModel IsPatientBleBlockedViewModel
        {
            get => _isPatientBleBlockedViewModel;
            private set => this.SetProperty(ref _isPatientBleBlockedViewModel, value, nameof(IsPatientBleBlockedViewModel));
        }

        [ImportingConstructor]
        public BluetoothCommunicationViewModel(IFittingViewModelContext context)
            : base(context)
        {
            this.OkCommand = new DelegateCommand(delegate(object o)
            {
                // Raises the event only when someone has subscribed; with no subscriber the
                // command does nothing.
                this.CloseRequested?.Invoke(this, EventArgs.Empty);
            });
        }

        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();
            // The base refresh runs first. The previous view model, the factory and the
            // per-instrument getter are then handed to RefreshAdjustmentViewModel to produce the
            // current one.
            IsPatientBleBlockedViewModel = RefreshAdjustmentViewModel(IsPatientBleBlockedViewModel, new ClearBleBondsAndAccessoryAssociationsBooleanAdjustmentViewModelFactory(FittingDataManager), GetIsPatientBleBlockedAdjustment);
        }

        private AdjustmentInfo<bool> GetIsPatientBleBlockedAdjustment(IFittingInstrument fittingInstrument)
        {
            // Reads the IsPatientBleBlocked setting from the fitting configuration feature of the
            // instrument's virtual hearing aid and passes an empty string as the second argument.
            return CreateAdjustmentInfo(fittingInstrument.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>().IsPatientBleBlocked, string.Empty, SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.PatientBleBlocked));
        }
    }
}
