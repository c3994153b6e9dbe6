/*
 * Backs the swap-fit wizard step where acoustic options are chosen for one side. It pairs the
 * hearing aid saved in the session with the instrument now connected on that side. The session aid
 * feeds a read-only summary of its options and sets the session device type. The connected aid's
 * shell code picks which editable acoustic options panel is built. Moving forward is blocked only
 * while a RIC panel reports an incomplete receiver change.
 */
using System.Text;

namespace ProFit.Application.FittingViews.SwapFit
{
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using ProFit.Application.FittingLogicCore.FeatureCommandParameters;

    using ProFit.Application.FittingLogicCore;

    using ProFit.Framework.Components;
    using ProFit.Framework.Preferences;
    using ProFit.Framework.Preferences.UserPreferences;
    using System.Runtime.CompilerServices;
    using System.Windows;

    using ProFit.Framework.Communications;
    using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingViews.AcousticOptions;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.VirtualFitting.Features;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using ProFit.Framework.Utils;

    using ProFitStringEnums;
    using ProFit.Framework.Undo;


    using PRINOZO.Fitting.Services;
    using PRINOZO.VirtualFitting.Services;
    using PRINOZO.TeldeLia.Definition.ProductStructures;

    using PRINOZO.Common.Definition.FirmwareStructures;

    using PRINOZO.Common.Logging;





    public class SelectOptionsViewModel : BinauralFittingViewModel, ISwapFitWizardViewModel
    {
        /// <summary>
        /// Shared wizard data, indexed by side both for the saved session data and for the per-side
        /// settings handed to the panel.
        /// </summary>
        private readonly SwapFitWizardData _wizardData;
        private SwapFitAcousticOptionsPanelViewModel _deviceAcousticOptionsPanel;
        private ReadonlyAcousticOptionsSideViewModel _sessionAcousticOptions;
        private IVirtualHearingAid _sessionHearingAid;
        /// <summary>
        /// The connected instrument for this side; its virtual aid may be null, which
        /// GetPanelViewModel and GetDeviceType treat as no device.
        /// </summary>
        private IFittingInstrument _ngfi;
        private DeviceType _sessionDeviceType;

        /// <summary>
        /// The side is set before Initialize runs, because every per-side lookup is keyed by
        /// SwapFitSide.
        /// </summary>
        public SelectOptionsViewModel(SwapFitWizardData wizardData, FittingSide side, IFittingViewModelContext context) : base(context)
        {
            _wizardData = wizardData;
            SwapFitSide = side;
            Initialize(context);

        }

        private void Initialize(IFittingViewModelContext context)
        {
            InitializeSideState(context);
            this.SessionDeviceType = GetDeviceType(_sessionHearingAid);
            // Built after SessionDeviceType is set, so the custom-only panel receives
            // SessionSupportsEarpiece computed from the session's device.
            this.DeviceAcousticOptionsPanel = GetPanelViewModel(context);
        }

        /// <summary>
        /// Requires saved session data for this side and an acoustic options selection service on
        /// the session aid, because the receiver type is read from that service directly.
        /// </summary>
        private void InitializeSideState(IFittingViewModelContext context)
        {
            _ngfi = Instruments[SwapFitSide];

            _sessionHearingAid =
                _wizardData.SavedSessionData[SwapFitSide].MarketedHearingAidController.HearingAidController
                    .VirtualHearingAid;
            // The same service instance supplies both the summary labels and the receiver type.
            var acousticService = _sessionHearingAid.GetComponent<IAcousticOptionsSelectionService>();

            this.SessionAcousticOptions = new ReadonlyAcousticOptionsSideViewModel(
                acousticService, 
                _sessionHearingAid.HearingAidConfiguration.MatrixPowerLevel,
                acousticService.RicReceiverTypeSelected);
        }

        /// <summary>
        /// Only the RIC panel receives the instrument's receiver-change and acoustic-option side
        /// managers. A null connected aid makes the switch value null, so it falls to the
        /// custom-only panel with DeviceType.None.
        /// </summary>
        private SwapFitAcousticOptionsPanelViewModel GetPanelViewModel(IFittingViewModelContext context)
        {
            switch (_ngfi.VirtualHearingAid?.HearingAidConfiguration.ShellCode)
            {
                case ShellCode.RIC:
                    return new SwapFitRICAcousticOptionsPanelViewModel(context, this.SwapFitSide, _wizardData.SettingsData[SwapFitSide], GetDeviceType(_ngfi.VirtualHearingAid),
                                                                       _ngfi.ReceiverChangeSideManager, _ngfi.AcousticOptionSideManager);
                case ShellCode.BTE:
                    return new SwapFitBTEAcousticOptionsPanelViewModel(context, this.SwapFitSide, _wizardData.SettingsData[SwapFitSide], GetDeviceType(_ngfi.VirtualHearingAid));

                case ShellCode.AetherS:
                    return new SwapFitCustomStockAcousticOptionsPanelViewModel(context, this.SwapFitSide, _wizardData.SettingsData[SwapFitSide], GetDeviceType(_ngfi.VirtualHearingAid));

                default:
                    return new SwapFitCustomOnlyAcousticOptionsPanelViewModel(context, this.SwapFitSide, _wizardData.SettingsData[SwapFitSide], GetDeviceType(_ngfi.VirtualHearingAid), this.SessionSupportsEarpiece);

            }
        }

        /// <summary>
        /// Example: a BTE shell gives BTE, AetherS gives StockCustom, and any shell code not listed
        /// here gives Custom.
        /// </summary>
        private static DeviceType GetDeviceType(IVirtualHearingAid hearingAid)
        {
            if (hearingAid == null)
            {
                return DeviceType.None;
            }

            switch (hearingAid.HearingAidConfiguration.ShellCode)
            {
                case ShellCode.BTE:
                    return DeviceType.BTE;
                case ShellCode.RIC:
                    return DeviceType.RIC;

                case ShellCode.AetherS:
                    return DeviceType.StockCustom;
            }

            return DeviceType.Custom;
        }

        public SwapFitAcousticOptionsPanelViewModel DeviceAcousticOptionsPanel
        {
            get { return _deviceAcousticOptionsPanel; }
            set { SetProperty(ref _deviceAcousticOptionsPanel, value, "DeviceAcousticOptionsPanel"); }
        }

        public ReadonlyAcousticOptionsSideViewModel SessionAcousticOptions
        {
            get { return _sessionAcousticOptions; }
            set { SetProperty(ref _sessionAcousticOptions, value, "SessionAcousticOptions"); }
        }

        /// <summary>
        /// Only BTE and RIC sessions have an earpiece selection; Custom, StockCustom and None
        /// report false.
        /// </summary>
        public bool SessionSupportsEarpiece
        {
            get { return SessionDeviceType == DeviceType.BTE || SessionDeviceType == DeviceType.RIC; }
        }

        /// <summary>
        /// Recomputed from the connected aid on each read, rather than stored like the session
        /// device type.
        /// </summary>
        public bool DeviceSupportsEarpiece
        {
            get
            {
                var deviceType = GetDeviceType(this._ngfi.VirtualHearingAid);

                return deviceType == DeviceType.BTE || deviceType == DeviceType.RIC;
            }
        }

        public DeviceType SessionDeviceType
        {
            get { return _sessionDeviceType; }
            set { SetProperty(ref _sessionDeviceType, value, "SessionDeviceType"); }
        }

        public FittingSide SwapFitSide { get; }

        /// <summary>
        /// Cancel and back are always offered on this step.
        /// </summary>
        public bool CanBeCanceled
        {
            get { return true; }
        }

        public bool CanGoBack
        {
            get { return true; }
        }

        /// <summary>
        /// For any non-RIC panel the cast gives null, so the fallback of false lets the wizard
        /// advance.
        /// </summary>
        public bool CanGoForward
        {
            get { return !((DeviceAcousticOptionsPanel as SwapFitRICAcousticOptionsPanelViewModel)?.WasIncompleteReceiverChange ?? false); }
        }

        public string ForwardText
        {
            get { return UITranslator.GetString(ProFitStringKeys.sf_wz_btn_sync); }
        }

        /// <summary>
        /// Fixed values: this step neither waits for a forward notification nor shows swap-fit
        /// progress.
        /// </summary>
        public bool IsWaitingForGoForwardNotification
        {
            get { return false; }
        }

        public bool ShowSwapFitProgress
        {
            get { return false; }
        }

        public string Title
        {
            get { return UITranslator.GetString(ProFitStringKeys.sf_so_syncopts); }
        }

        /// <summary>
        /// Does no work; advancing from this step needs no action here.
        /// </summary>
        public void GoForward()
        {
            return;
        }
    }
}
