using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using ProFit.Framework.Communications.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// A hearing aid found by discovery, together with its identity, side, state and selection.
    /// </summary>
    public interface IDetectedAid
    {
        AidDiscoveryStatus DiscoveryStatus { get; }
        bool IsUninitialized { get; }
        IMarketedHearingAidConfiguration MarketedHearingAidConfiguration { get; }
        FirmwareInformationViewModel FirmwareInformation { get; }
        BatteryStateViewModel BatteryState { get; }
        string HearingAidName { get; }
        ImageSource InstrumentImage { get; }
        DeviceAddress DeviceConnectionAddress { get; }

        IBleDeviceIdentity BleDeviceIdentity { get; }
        IWirelessIdentity WirelessIdentity { get; }

        /// <summary>
        /// When advertising, this is the other device (aide or aide+programmer) that this aid is currently paired with,
        /// otherwise null. 
        /// </summary>
        IWirelessIdentity PairedAidWirelessIdentity { get; }
        string SerialNumber { get; }
        CrosDeviceType CrosType { get; }
        String ReceiverPowerLevel { get; }
        bool IsStandardProduct { get; }
        bool IsRIC { get; }
        bool IsRechargeable { get; }
        bool IsDemoUnit { get; }
        bool IsScifAllowed { get; }
        bool IsInTestMode { get; }

        /// <summary>
        /// Indicates that the the instrument was changed using BFP.  This is the same as Unuitialized, but the underlying time has been shown to be different.
        /// </summary>
        bool IsChangedByBestFitPro { get; }

        /// <summary>
        /// Indicates that the the instrument is in the process of changing receiver level
        /// </summary>
        bool IsReceiverChangeInProgress { get; }

        bool IsWiredConnection { get; }
        string PairId { get; }
        bool IsBrandedBySuite { get; }

        /// <summary>
        /// SetSelectedNoEvents changes the selection without raising IsSelectedChanged.
        /// </summary>
        event EventHandler<DetectedAidIsSelectedEventArgs> IsSelectedChanged;
        bool IsSelected { get; set; }
        /// <summary>
        /// The showDialog argument controls whether selecting may show a dialog.
        /// </summary>
        void SetIsSelected(bool isSelected, bool showDialog = true);
        void SetSelectedNoEvents(bool selected);

        bool IsConnected { get; set; }

        /// <summary>
        /// Indicates that the the instrument is in the process of resetting settings
        /// </summary>
        bool IsResetSettingsInProgress { get; }

        bool CanQuickConnect { get; }
        bool CanSessionConnect { get; }

        bool CanResetSide { get; }

        event EventHandler<EventArgs> SideChanged;
        /// <summary>
        /// Side is the assigned side and can be changed; ConnectionSide is the side reported on
        /// connection.
        /// </summary>
        Side Side { get; set; }

        /// <summary>
        /// The side the aid connected.
        /// If the aid is part binaural pair, this is left or right.
        /// If the aid is a monaural aid, this is Unknown.
        /// </summary>
        Side ConnectionSide { get; }

        bool IsDeviceReportingIfmPresence { get; }

        /// <summary>
        /// Indicates if the aid is a left aid, right aid or any one.
        /// </summary>
        bool IsSideAmbiguous { get; }

        /// <summary>
        /// If this is true and the side is ambiguous, the controls associated with IsLeft and IsRight should be enabled
        /// </summary>
        bool AllowManualSideChange { get; }

        /// <summary>
        /// Used with AllowManualSideChange when the side is ambiguous.
        /// </summary>
        bool IsLeft { get; set; }
        bool IsRight { get; set; }
        bool IsSideValid { get; }

        /// <summary>
        /// Indicates whether patient name is available.
        /// </summary>
        bool HasPatientName { get; }

        string PatientName { get; }

        bool ShowPatientName { get; set; }
        bool IsFittedAid { get; }

        /// <summary>
        /// Used to connect an aid to a programmer in the programmer management dialog when using the Suite
        /// </summary>
        string ProgrammerSerialNumber { get; set; }

        /// <summary>
        /// Provides access to the IProgrammableDevice object which models the interface and implementation of the device
        /// </summary>
        IProgrammableDevice ProgrammableDevice { get; }

        IAidDiscoveryData AidDiscoveryData { get; }
        
        /// <summary>
        /// Indicates that the aide is blinking the device issue icon (one blue, one white) to identify itself
        /// </summary>
        bool IsRequestingVisualIdentification { get; }

        /// <summary>
        /// Refreshes this aid from newer advertisement data.
        /// </summary>
        void UpdateAdvertisedDevice(IAdvertisementData advertisementData);

        ISessionCompatibilityChecker GetCompatibilityChecker();

        /// <summary>
        /// Checks whether this aid can form a binaural pair with the other aid.
        /// </summary>
        BinauralCompatibilityResult CheckBinauralCompatibility(IDetectedAid other);

        ObservableCollection<IDetectedIssue> DeviceIssues { get; }

        bool CanSelect { get; }

        event EventHandler<EventArgs> CanSelectChanged;

        bool HasErrors { get; }

        /// <summary>
        /// When true, an error is expected to disable the aid in the view.
        /// </summary>
        bool DisableOnError { get; }
    }
}
