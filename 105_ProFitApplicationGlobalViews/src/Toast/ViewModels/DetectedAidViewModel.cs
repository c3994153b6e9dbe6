/*
 * Wraps one hearing aid's discovery record as a bindable view model. Most properties read straight
 * from the wrapped record, while Side, ConnectionSide, selection, connection state and the
 * DeviceIssues list are held here. The constructor and UpdateDiscoveredAid both rebuild
 * FirmwareInformation and run CheckForErrors, which records problems through AddIssue. Issues of
 * type Error or Fatal feed CanSelect, and CanSelect together with IsSideValid decides whether
 * SetIsSelected may store true. Selection changes raise IsSelectedChanged, side changes raise
 * SideChanged, and issue changes that flip CanSelect raise CanSelectChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Media;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFit.ProductSelection;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Toast.ViewModels;

public abstract class DetectedAidViewModel<T> : PropertyChangedViewModel, IDetectedAid where T : IAidDiscoveryData
{
    protected T _discoveredAid;
    private bool _isRequestingVisualIdentification;
    private ImageSource _instrumentImage;
    private bool _showName;
    private bool _isSelected;
    private bool _isConnected;
    private Side _connectionSide;
    private Side _side;

    public event EventHandler<EventArgs> CanSelectChanged;

    public event EventHandler<EventArgs> SideChanged;

    public event EventHandler<DetectedAidIsSelectedEventArgs> IsSelectedChanged;

    public DetectedAidViewModel(T aidDiscoveryData, bool showPatientName)
    {
        _discoveredAid = aidDiscoveryData;
        FirmwareInformation = new FirmwareInformationViewModel(_discoveredAid);
        // Side and ConnectionSide are set before CheckForErrors because IsSideValid, which
        // CheckForErrors reads, compares them for wired aids.
        Side = _discoveredAid.AidSide;
        ConnectionSide = _discoveredAid.ConnectionSide;
        CheckForErrors();
        ShowPatientName = showPatientName;
        // When the setting is absent, DisableOnError defaults to true, so any Error issue blocks
        // selection.
        DisableOnError = AppConfigSettings.GetAppSettingBool("ErrorsDisableHearingAids") ?? true;
    }

    /// <summary>
    /// Keeps at most one entry per message text, because AddIssue replaces or skips an entry whose
    /// Details match; HasErrors and CanSelect are computed from it on every read.
    /// </summary>
    public ObservableCollection<IDetectedIssue> DeviceIssues { get; } = [];

    protected static IInstrumentConfigurationProvider InstrumentConfigurationProvider
        => _instrumentConfigurationProvider.Value;

    /// <summary>
    /// Static and lazy, so the repository lookup runs once, on first access, and all instances of
    /// every closed generic type share it.
    /// </summary>
    private static readonly Lazy<IInstrumentConfigurationProvider> _instrumentConfigurationProvider
        = new(() =>
            NGDataUtils.RepositoryContainer.GetRepository<IInstrumentConfigurationProvider>());

    /// <summary>
    /// Side and ConnectionSide keep their current values here. Existing issues are not cleared;
    /// CheckForErrors adds to the list, and an issue with the same text is skipped or replaced.
    /// </summary>
    public virtual void UpdateDiscoveredAid(T discoveredAid)
    {
        _discoveredAid = discoveredAid;
        FirmwareInformation = new FirmwareInformationViewModel(discoveredAid);
        // Clears the cached image so InstrumentImage rebuilds it from the new configuration on its
        // next read.
        _instrumentImage = null;
        CheckForErrors();
        // A null property name tells bindings that every property may have changed, which covers
        // all the read-through properties at once.
        OnPropertyChanged(null);
    }

    public bool IsRequestingVisualIdentification
    {
        get => _isRequestingVisualIdentification;
        protected set => SetProperty(ref _isRequestingVisualIdentification, value);
    }

    public virtual void UpdateAdvertisedDevice(IAdvertisementData advertisementData) { }

    public virtual IProgrammableDevice ProgrammableDevice => AidDiscoveryData.ProgrammableDevice;

    public IAidDiscoveryData AidDiscoveryData => _discoveredAid;

    public IMarketedHearingAidConfiguration MarketedHearingAidConfiguration => _discoveredAid.MarketedHearingAidConfiguration;

    public FirmwareInformationViewModel FirmwareInformation { get; private set; }

    public BatteryStateViewModel BatteryState { get; protected set; }

    public DeviceAddress DeviceConnectionAddress => _discoveredAid.DeviceConnectionAddress;

    public IBleDeviceIdentity BleDeviceIdentity
        => (_discoveredAid as IWirelessAidDiscoveryData)?.BleDeviceIdentity;

    /// <summary>
    /// Falls back to None when no marketed configuration is known, so CROS checks elsewhere treat
    /// such an aid as a normal device.
    /// </summary>
    public CrosDeviceType CrosType => MarketedHearingAidConfiguration?.CrosDeviceType ?? CrosDeviceType.None;

    public bool IsResetSettingsInProgress => _discoveredAid.IsResetSettingsInProgress;

    public bool IsBrandedBySuite => _discoveredAid.IsBrandedBySuite;

    public bool IsDemoUnit => _discoveredAid.IsDemoUnit;

    public bool IsScifAllowed => _discoveredAid.IsScifAllowed;

    public bool IsInTestMode => _discoveredAid.IsInTestMode;

    public bool IsChangedByBestFitPro => _discoveredAid.IsChangedByBestFitPro;

    public bool IsReceiverChangeInProgress => _discoveredAid.IsReceiverChangeInProgress;

    /// <summary>
    /// Decided by the runtime type of the discovery record, not by a flag.
    /// </summary>
    public bool IsWiredConnection => _discoveredAid is IWiredAidDiscoveryData;

    public bool IsStandardProduct => MarketedHearingAidConfiguration?.ProductType == ProductType.Standard;

    public bool IsRIC => MarketedHearingAidConfiguration?.ShellCode == ShellCode.ReceiverInCanal;

    public bool IsRechargeable => MarketedHearingAidConfiguration?.IsRechargeable == true;

    public string PatientName => _discoveredAid.PatientName;

    public bool HasPatientName => !string.IsNullOrWhiteSpace(PatientName);

    public string ReceiverPowerLevel =>
            _discoveredAid.MarketedHearingAidConfiguration?.MatrixPowerLevel;

    public string SerialNumber => _discoveredAid.SerialNumber;

    public ImageSource InstrumentImage
    {
        get
        {
            // The image is built on first read and cached. With no configuration it stays null and
            // is retried on each read; Side changes and UpdateDiscoveredAid clear the cache.
            if (_instrumentImage == null && MarketedHearingAidConfiguration != null)
            {
                _instrumentImage = ProductImageUtils.GetStandardDeviceImage(
                    MarketedHearingAidConfiguration.HearingAidConfigurationId,
                    Side,
                    MarketedHearingAidConfiguration.HardwareParameterSetStyle);
            }
            return _instrumentImage;
        }
    }

    public bool ShowPatientName
    {
        get => _showName;
        set
        {
            SetProperty(ref _showName, value);
        }
    }

    /// <summary>
    /// CanQuickConnect and CanSessionConnect use the same condition.
    /// </summary>
    public bool CanQuickConnect => _discoveredAid.CanStartFitting && !IsResetSettingsInProgress;

    public bool CanSessionConnect => _discoveredAid.CanStartFitting && !IsResetSettingsInProgress;

    public IWirelessIdentity WirelessIdentity => _discoveredAid.WirelessIdentity;

    public IWirelessIdentity PairedAidWirelessIdentity => _discoveredAid.PairedAidWirelessIdentity;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Setting the property always requests the dialog; callers that must suppress it use
            // SetIsSelected or SetSelectedNoEvents.
            SetIsSelected(value, showDialog: true);
        }
    }

    public bool IsConnected
    {
        get => _isConnected;
        set
        {
            // Only a real change to disconnected forces deselection, done without a dialog;
            // connecting never selects the aid.
            if (SetProperty(ref _isConnected, value) && !_isConnected)
            {
                SetIsSelected(false, showDialog: false);
            }
        }
    }

    public void SetIsSelected(bool isSelected, bool showDialog = true)
    {
        // A request to select is turned into a deselect when the side is invalid or the aid cannot
        // be selected, so _isSelected can only be true while both checks pass at the time it is
        // set.
        if (!IsSideValid || !CanSelect)
        {
            isSelected = false;
        }

        // The event fires only when the stored value actually changes, so selecting an already
        // selected aid raises nothing.
        if (SetProperty(ref _isSelected, isSelected))
        {
            IsSelectedChanged?.Invoke(this, new DetectedAidIsSelectedEventArgs(showDialog));
        }
    }

    /// <summary>
    /// Applies the same coercion as SetIsSelected but raises only the property change, not
    /// IsSelectedChanged.
    /// </summary>
    public void SetSelectedNoEvents(bool isSelected)
    {
        if (!IsSideValid || !CanSelect)
        {
            isSelected = false;
        }
        _ = SetProperty(ref _isSelected, isSelected);
    }

    public bool IsSideValid
    {
        get
        {
            // Wireless aids are always side-valid. A wired aid is valid only when its reported
            // side matches the side it is connected on; for example, a Right aid on the Left
            // connection is invalid.
            if (!IsWiredConnection)
            {
                return true;
            }

            return Side == ConnectionSide;
        }
    }

    public Side ConnectionSide
    {
        get => _connectionSide;
        protected set
        {
            SetProperty(ref _connectionSide, value);
        }
    }

    public virtual bool IsSideAmbiguous => false;

    public virtual bool IsDeviceReportingIfmPresence => false;

    public Side Side
    {
        get => _side;
        set
        {
            // Every property that derives from Side is re-announced, and the cached image is
            // dropped because it depends on the side.
            if (SetProperty(ref _side, value))
            {
                _instrumentImage = null;
                OnPropertyChanged(nameof(IsLeft));
                OnPropertyChanged(nameof(IsRight));
                OnPropertyChanged(nameof(IsSideValid));
                OnPropertyChanged(nameof(CanResetSide));
                OnPropertyChanged(nameof(IsSideAmbiguous));
                OnPropertyChanged(nameof(InstrumentImage));
                OnPropertyChanged(nameof(AllowManualSideChange));
                OnSideChanged();
            }
        }
    }

    protected virtual void OnSideChanged()
    {
        SideChanged?.Invoke(this, new EventArgs());
    }

    public bool IsLeft
    {
        get => Side == Side.Left;
        // Clearing IsLeft selects Right and clearing IsRight selects Left, so these setters only
        // ever produce one of the two sides.
        set => Side = value ? Side.Left : Side.Right;
    }

    public bool IsRight
    {
        get => Side == Side.Right;
        set => Side = value ? Side.Right : Side.Left;
    }

    /// <summary>
    /// Builds a key that is the same when computed from either aid of a pair. For example,
    /// identities "B" and "A" give "A_B" on both aids. Null is returned when either identity is
    /// missing or blank.
    /// </summary>
    public string PairId
    {
        get
        {
            if (WirelessIdentity != null && PairedAidWirelessIdentity != null)
            {
                string pairIdentity;
                string otherPairIdentity;
                if (CrosType.IsPartOfCrosSystem())
                {
                    // CROS systems pair by NFMI address, and null, 0 or 1 count as no address.
                    // Other aids use AidPairingId.
                    pairIdentity = WirelessIdentity.NfmiAddress is null or 0 or 1
                                ? null : WirelessIdentity.NfmiAddress.Value.ToString(CultureInfo.InvariantCulture);
                    otherPairIdentity = PairedAidWirelessIdentity.NfmiAddress is null or 0 or 1
                                ? null : PairedAidWirelessIdentity.NfmiAddress.Value.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    pairIdentity = WirelessIdentity.AidPairingId;
                    otherPairIdentity = PairedAidWirelessIdentity.AidPairingId;
                }

                if (!string.IsNullOrWhiteSpace(pairIdentity) && !string.IsNullOrWhiteSpace(otherPairIdentity))
                {
                    // When this aid's identity sorts at or after the other's, the other goes
                    // first; equal identities give "X_X".
                    if (pairIdentity.CompareTo(otherPairIdentity) != -1)
                    {
                        return (otherPairIdentity + "_" + pairIdentity);
                    }

                    return (pairIdentity + "_" + otherPairIdentity);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Side reset is offered only for standard products, and then when the aid is selectable or its
    /// wired side does not match.
    /// </summary>
    public bool CanResetSide => IsStandardProduct && (CanSelect || !IsSideValid);

    public string HearingAidName
    {
        get
        {
            if (MarketedHearingAidConfiguration == null)
            {
                return null;
            }

            return DeviceInformationHelper.GetDeviceName(MarketedHearingAidConfiguration, IsDemoUnit, IsScifAllowed);
        }
    }

    public string ProgrammerSerialNumber { get; set; }

    public ISessionCompatibilityChecker GetCompatibilityChecker()
    {
        // Returns null without a marketed configuration; the last two constructor flags are passed
        // as false.
        return MarketedHearingAidConfiguration == null ? null :
            new SessionCompatibilityChecker(_discoveredAid.MarketedHearingAidConfiguration, _discoveredAid.FirmwareConfiguration, _discoveredAid.FitDepth, _discoveredAid.IsScifAllowed, false, false);
    }

    public BinauralCompatibilityResult CheckBinauralCompatibility(IDetectedAid other)
    {
        IAidDiscoveryData thisAid = AidDiscoveryData;
        IAidDiscoveryData otherAid = other.AidDiscoveryData;

        return ReadabilityRules.IsBinauralCompatible(thisAid.MarketedHearingAidConfiguration, thisAid.FirmwareConfiguration, otherAid.MarketedHearingAidConfiguration, otherAid.FirmwareConfiguration, thisAid.IsDemoUnit, otherAid.IsDemoUnit, thisAid.IsScifAllowed, otherAid.IsScifAllowed, this.IsDeviceReportingIfmPresence, other.IsDeviceReportingIfmPresence);
    }

    public AidDiscoveryStatus DiscoveryStatus => _discoveredAid.DiscoveryStatus;

    /// <summary>
    /// A firmware configuration whose Int64 form is zero marks the aid as uninitialized;
    /// CheckForErrors uses this during wireless discovery.
    /// </summary>
    public bool IsUninitialized => _discoveredAid.FirmwareConfiguration.AsInt64() == 0;

    public bool IsLegacyInspireProduct => _discoveredAid.IsLegacyInspireProduct;

    public FittingProgress FittingProgress => _discoveredAid.FittingProgress;

    public virtual bool IsFittedAid
    {
        get
        {
            // A CROS microphone counts as fitted when it carries a patient name; other aids count
            // as fitted once any fitting progress is recorded.
            if (CrosType == CrosDeviceType.Mic)
            {
                return HasPatientName;
            }
            return FittingProgress != FittingProgress.None;
        }
    }

    public bool DisableOnError { get; private set; }

    public bool HasErrors => DeviceIssues.Any(issue => issue.Type == IssueType.Error);

    public bool CanSelect
    {
        get
        {
            // Without CanStartFitting nothing is selectable. With no Error or Fatal issue it is
            // selectable. With one, DisableOnError false lets only Fatal issues block, so an aid
            // with just an Error stays selectable; DisableOnError true blocks on either.
            if (_discoveredAid.CanStartFitting)
            {
                if (!DeviceIssues.All(issue => issue.Type != IssueType.Error && issue.Type != IssueType.Fatal))
                {
                    if (!DisableOnError)
                    {
                        return DeviceIssues.All(issue => issue.Type != IssueType.Fatal);
                    }

                    return false;
                }
                return true;
            }

            return false;
        }
    }

    public bool AllowManualSideChange
    {
        get
        {
            // Legacy products, non-standard products and one in-the-ear shell code never allow a
            // manual change. Wired aids allow it only while their side is invalid. For wireless
            // aids, the app setting, a CROS microphone or any non-RIC shell allows it.
            if (IsLegacyInspireProduct)
            {
                return false;
            }

            if (!IsStandardProduct || MarketedHearingAidConfiguration?.ShellCode == ShellCode.InTheEarNonDominetBattery)
            {
                return false;
            }

            if (IsWiredConnection)
            {
                return !IsSideValid;
            }

            return (AppConfigSettings.GetAppSettingBool("AllowManualSideChange") ?? false)
                   || (MarketedHearingAidConfiguration?.CrosDeviceType == CrosDeviceType.Mic)
                || !IsRIC;
        }
    }

    protected virtual void CheckForErrors()
    {
        // Until discovery completes, the only possible issue is the Fatal discovering message for
        // an uninitialized aid during wireless discovery, and the remaining checks are skipped.
        if (DiscoveryStatus != AidDiscoveryStatus.Complete)
        {
            if (DiscoveryStatus == AidDiscoveryStatus.WirelessDiscovery && IsUninitialized)
            {
                AddIssue(UITranslator.GetString(ProFitStringKeys.DIALOG_MESSAGE_DISCOVERING_HEARING_AID), IssueType.Fatal, firstIssueInList: false);
            }
            return;
        }

        if (IsSideValid)
        {
            if (!(AppConfigSettings.GetAppSettingBool("DisableAidNotReadyToBeFitError") ?? false))
            {
                // The not-ready check runs only for side-valid aids and can be switched off by a
                // setting. Not being branded by the suite or having an unknown firmware platform
                // adds it.
                if (!IsBrandedBySuite || FirmwareInformation.FirmwareConfiguration.FirmwarePlatform == PRINOZO.Common.Definition.FirmwareStructures.FirmwarePlatform.Unknown)
                {
                    string errorMessage = UITranslator.GetString(ProFitStringKeys.DIALOG_MESSAGE_DISCOVERING_HEARING_AID);
                    // This uses the same text as the Fatal discovering issue, so AddIssue replaces
                    // an earlier Fatal entry with this Error entry instead of keeping both.
                    AddIssue(errorMessage, IssueType.Error);
                }
            }
        }

        if (IsSideValid && IsResetSettingsInProgress)
        {
            string warningMessage = UITranslator.GetString(ProFitStringKeys.DIALOG_MESSAGE_RESET_AID_IN_PROGRESS_EXPLANATION);
            AddIssue(warningMessage, IssueType.Warning);
        }

        // The legacy fitting formula only warns and never affects CanSelect.
        if (_discoveredAid.FittingFormula == FittingFormulaName.Dslio5Rule)
        {
            AddIssue(UITranslator.GetString(ProFitStringKeys.DIALOG_MESSAGE_DISCOVERING_HEARING_AID_LEGACY_FORMULA), IssueType.Warning);
        }
    }

    protected void AddIssue(string text, IssueType type, bool firstIssueInList = false)
    {
        // CanSelect is captured before the change so the notifications below fire only when the
        // new issue flips it.
        bool canSelect = CanSelect;
        var existingError = DeviceIssues.FirstOrDefault(i => i.Details == text);
        if (existingError != null)
        {
            // Same text and type means nothing to do; same text with a new type is replaced, for
            // example a Warning upgraded to an Error.
            if (existingError.Type == type)
            {
                return;
            }
            else
            {
                DeviceIssues.Remove(existingError);
            }
        }
        var issue = new DetectedIssueViewModel(text, type);
        if (firstIssueInList)
        {
            DeviceIssues.Insert(0, issue);
        }
        else
        {
            DeviceIssues.Add(issue);
        }

        // When the new issue blocks selection, deselection goes through IsSelected and so raises
        // IsSelectedChanged requesting the dialog.
        if (!CanSelect)
        {
            IsSelected = false;
        }

        if (CanSelect != canSelect)
        {
            OnPropertyChanged(nameof(CanSelect));
            // CanResetSide depends on CanSelect, so it is re-announced with it.
            OnPropertyChanged(nameof(CanResetSide));
            CanSelectChanged?.Invoke(this, new EventArgs());
        }
    }

    protected void RemoveIssue(string text)
    {
        bool canSelect = CanSelect;
        // Removes the entry with matching text, of which AddIssue keeps at most one; unknown text
        // does nothing and raises no event.
        var existingError = DeviceIssues.FirstOrDefault(issue => issue.Details == text);
        if (existingError != null)
        {
            _ = DeviceIssues.Remove(existingError);
            if (CanSelect != canSelect)
            {
                OnPropertyChanged(nameof(CanSelect));
                OnPropertyChanged(nameof(CanResetSide));
                CanSelectChanged?.Invoke(this, new EventArgs());
            }
        }
    }
}
