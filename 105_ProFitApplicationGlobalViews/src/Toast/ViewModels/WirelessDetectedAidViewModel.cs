/*
 * Represents one wirelessly discovered hearing aid and turns its advertisements into state and
 * user-facing issues. The constructor and UpdateDiscoveredAid both pass advertisement data to
 * UpdateAdvertisedDevice. That method drops stale data by timestamp, tracks visual-identification
 * requests with a 1500 ms timer and raises StoppedAdvertisingChanged. For successfully discovered
 * aids it also reruns the receiver checks on this aid and on the pair found through the shared
 * WirelessDetectedDevicesViewModel. The checks add or remove issue strings and fold their
 * severities into _worstMonauralReceiverSeverity, which later non-bondable advertisements reuse;
 * battery warnings are recomputed whenever the optional BatteryState reports a change.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.StateMachines.DeviceStatus;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Threading;
using PRINOZO.Common.Logging;
using LocalizedStrings = ProFitStringEnums.ProFitStringKeys;
using CrosDeviceType = PRINOZO.Common.ComponentFramework.Data.CrosDeviceType;
using ProFit.Application.FittingLogicCore.Extensions;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.GlobalViews.Toast.ViewModels
{
    public class WirelessDetectedAidViewModel : DetectedAidViewModel<IWirelessAidDiscoveryData>, IWirelessDetectedAid, IDisposable
    {
        #region Fields
            /// <summary>
            /// Started by each locating advertisement; its Tick clears
            /// IsRequestingVisualIdentification and stops the timer.
            /// </summary>
            private readonly DispatcherTimer _visualIdentificationTimer = new DispatcherTimer();
            /// <summary>
            /// Shared list of detected aids, used to find this aid's pair and to re-raise its
            /// aggregate identification properties.
            /// </summary>
            private WirelessDetectedDevicesViewModel _detectedDevicesViewModel;

            /// <summary>
            /// Set only in the constructor; when false, every receiver check method returns null
            /// without adding or removing its issue.
            /// </summary>
            private bool _checkReceiverErrors;

            /// <summary>
            /// Greatest severity from the four checks of the last bondable pass; it is reset to
            /// null at the start of each bondable pass and reused when later advertisements are not
            /// bondable.
            /// </summary>
            private IssueType? _worstMonauralReceiverSeverity;

            /// <summary>
            /// Receiver side from the previous bondable pass, used to detect the first pass in
            /// which a receiver side appears.
            /// </summary>
            private Side? _lastKnownReceiverSide;

            /// <summary>
            /// IFM report from the last bondable advertisement that carried receiver data; it
            /// stands in while the current advertisement is not bondable.
            /// </summary>
            private bool? _lastKnownIfmPresence;
            
            /// <summary>
            /// Cached signal strength normalized to a value between 0 and 1.
            /// </summary>
            private double? _signalStrength;

            /// <summary>
            /// Cached signal strength normalized to a value between 0 and 1 for the paired accessory.
            /// </summary>
            private double? _signalStrengthPaired;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// WirelessDetectedDeviceViewModel
        /// </summary>
        /// <param name="aidDiscoveryData">AidDiscoveryData</param>
        /// <param name="showPatientName">ShowPatientName</param>
        /// <param name="detectedDevicesViewModel">DetectedDevicesViewModel</param>
        public WirelessDetectedAidViewModel( IWirelessAidDiscoveryData aidDiscoveryData, bool showPatientName,
            WirelessDetectedDevicesViewModel detectedDevicesViewModel) : base(aidDiscoveryData, showPatientName)
        {
            aidDiscoveryData.ThrowIfNull("aidDiscoveryData");
            _detectedDevicesViewModel = detectedDevicesViewModel.ThrowIfNull("detectedDevicesViewModel");

            // Only rechargeable configurations get a BatteryState; for others it stays null, so
            // CheckForBatteryErrors can only remove the low-battery issue.
            if (aidDiscoveryData.MarketedHearingAidConfiguration?.IsRechargeable == true)
            {
                BatteryState = new BatteryStateViewModel(aidDiscoveryData);
                BatteryState.PropertyChanged += OnBatteryStateChanged;
            }
            _visualIdentificationTimer.Tick += OnStopVisualIdentification;
            // The visual-identification flag is cleared on the first tick, 1500 ms after the timer
            // starts.
            _visualIdentificationTimer.Interval = TimeSpan.FromMilliseconds(1500);

            // Receiver checks need the static setting, a successful discovery, a RIC aid and a
            // CROS type other than ICL3000; since this is fixed here, a later change of discovery
            // status does not turn them on or off.
            _checkReceiverErrors =
                (CheckForReceiverChangeState.DeviceDetails.CheckReceiverErrors
                && AidDiscoveryStatus.Success == aidDiscoveryData.DiscoveryStatus
                && IsRIC && CrosDeviceType.ICL3000 != aidDiscoveryData.MarketedHearingAidConfiguration?.CrosDeviceType);
            
            // Evaluated once up front; afterwards the battery issue is re-evaluated only on
            // BatteryState property changes.
            CheckForBatteryErrors();

            // The first call always passes the timestamp guard because AdvertisementData is still
            // null.
            UpdateAdvertisedDevice(aidDiscoveryData.AdvertisementData);
        }
        #endregion Constructors

        #region PublicMethods
            public void Dispose()
            {
                // BatteryState exists only for rechargeable aids, so the null check covers the
                // others.
                if (BatteryState != null)
                {
                    BatteryState.PropertyChanged -= OnBatteryStateChanged;
                    BatteryState.Dispose();
                    BatteryState = null;
                }
                _visualIdentificationTimer.Tick -= OnStopVisualIdentification;
                // Assigning null removes all subscribers at once.
                StoppedAdvertisingChanged = null;
            }
            
            public override void UpdateDiscoveredAid(IWirelessAidDiscoveryData discoveredAid)
            {
                // The advertisement is applied last, after the base and the battery state have
                // taken the new discovery data.
                base.UpdateDiscoveredAid(discoveredAid);
                BatteryState?.UpdateDiscoveryData(discoveredAid);
                UpdateAdvertisedDevice(discoveredAid.AdvertisementData);
            }

            /// <summary>
            /// Prefers the device carried by the current advertisement and falls back to the base
            /// device when there is no advertisement or no advertising device.
            /// </summary>
            public override IProgrammableDevice ProgrammableDevice => AdvertisementData?.AdvertisingDevice ?? base.ProgrammableDevice;

            public IAdvertisementData AdvertisementData { get; private set; }

            public override bool IsSideAmbiguous => IsSideMismatched(Side);

            public override bool IsDeviceReportingIfmPresence
            {
                get
                {
                    // An ICL3000 CROS device never counts as reporting IFM, whatever its
                    // advertisement says.
                    if (CrosType == CrosDeviceType.ICL3000)
                    {
                        return false;
                    }
                    // Example: a bondable ad whose receiver reports HasIfm=false gives false, a
                    // non-bondable ad gives the last stored value, and a null from either source
                    // lets the configuration's IFM flag decide.
                    bool? hasIfm = AdvertisementData?.IsBondable == true ? AdvertisementData.DiscoveredReceiverData?.HasIfm : _lastKnownIfmPresence;

                    return hasIfm ?? DeviceConfigurationHasIfm;
                }
            }

            /// <summary>
            /// False when there is no marketed configuration.
            /// </summary>
            public bool DeviceConfigurationHasIfm => MarketedHearingAidConfiguration?.CircuitConfiguration.HasInwardFacingMic ?? false;
        #endregion PublicMethods
        /// <summary>
        /// Logs at Info by default; UpdateAdvertisedDevice passes false for equivalent
        /// advertisements so that repeats go to Debug, with the base view model's name as the
        /// prefix.
        /// </summary>
        private void LogDebugInfo(string logLine, bool logAtInfoLevel = true)
        {
            IBasicLog logger = BasicLogManager.GetLogger(GetType());
            if (logAtInfoLevel)
            {
                logger.Info($"{nameof(DetectedDevicesViewModelBase)}: {logLine}");
            }
            else
            {
                logger.Debug($"{nameof(DetectedDevicesViewModelBase)}: {logLine}");
            }
        }

        #region Methods: Implementation of IDetectedAid/IWirelessDetectedAid        
            /// <summary>
            /// Expects a non-null advertisementData, since its members are read without a null
            /// check.
            /// </summary>
            public override void UpdateAdvertisedDevice(IAdvertisementData advertisementData)
            {
                // Equal timestamps count as stale too. Example: with current data at 10, an
                // incoming ad at 10 is ignored and one at 11 is applied.
                if (AdvertisementData != null && AdvertisementData.LastAdvertisementReceivedTimestamp >= advertisementData.LastAdvertisementReceivedTimestamp)
                {
                    LogDebugInfo($"{SerialNumber} received discovery updates/ad data from {advertisementData.DeviceAddress}, but it had an older timestamp than our current ad data instance, ignoring it.");
                    return;
                }

                // Only chooses the log level; an equivalent but newer advertisement is still
                // applied below.
                bool newData = AdvertisementData == null || !AdvertisementData.AreAdvertisementsEquivalent(advertisementData);

                LogDebugInfo($"Updated {DiscoveryStatus} detected aid {(SerialNumber?.ToString() ?? DeviceConnectionAddress.ToString(""))} advertisement data, {advertisementData}", newData);

                // True when there was no previous advertisement or it did not report stopped
                // advertising; combined with StoppedAdvertising after the swap, this detects the
                // change to stopped.
                bool deviceStoppedAdPrev = AdvertisementData?.DeviceStoppedAdvertising != true;
                AdvertisementData = advertisementData;

                // IsDeviceReportingIfmPresence reads AdvertisementData, so the notification must
                // follow the swap.
                OnPropertyChanged(nameof(IsDeviceReportingIfmPresence));

                if (advertisementData.IsUserLocatingAid)
                {
                    _visualIdentificationTimer.Start();
                    // The parent is notified only when the flag goes from false to true; later
                    // locating ads only call Start again.
                    if (!IsRequestingVisualIdentification)
                    {
                        IsRequestingVisualIdentification = true;
                        if (DiscoveryStatus == AidDiscoveryStatus.Incompatible)
                        {
                            // Makes the parent re-raise its aggregate identification property for
                            // this discovery status.
                            _detectedDevicesViewModel.ForcePropertyChange(nameof(DetectedDevicesViewModelBase.IsUnsupportedDeviceRequestingIdentification));
                        }
                        else if (DiscoveryStatus == AidDiscoveryStatus.UpdateFitting)
                        {
                            _detectedDevicesViewModel.ForcePropertyChange(nameof(DetectedDevicesViewModelBase.IsPowerCycleRequiredDeviceRequestingIdentification));
                        }
                    }
                }

                // Fires when an aid needing a fitting update goes from not-stopped to stopped
                // advertising.
                if(DiscoveryStatus == AidDiscoveryStatus.UpdateFitting && deviceStoppedAdPrev && StoppedAdvertising)
                {
                    StoppedAdvertisingChanged?.Invoke(this, EventArgs.Empty);
                }

                // Receiver, bond and side tracking below apply only to successfully discovered
                // aids.
                if (DiscoveryStatus != AidDiscoveryStatus.Success)
                {
                    return;
                }

                // Also re-checks the paired aid, because the IFM comparison depends on both aids.
                CheckThisAndPairedAidForBondableAndReceiverErrors();

                // Side follows the receiver only when the user cannot set it manually and the ad
                // is bondable; otherwise Side is left unchanged.
                if (!AllowManualSideChange && advertisementData.IsBondable)
                {
                    var receiverSidePrev = advertisementData.DiscoveredReceiverData?.ReceiverSide;

                    var sidePrev = Side;
                    // Example: a receiver reporting Left sets Side to Left; with no receiver data
                    // or side, the discovery side is used.
                    Side = receiverSidePrev ?? AidDiscoveryData.AidSide;

                    // When Side kept its value but a receiver side appears where the previous pass
                    // had none, OnSideChanged is called explicitly so ConnectionSide and the base
                    // handling still run.
                    if (Side == sidePrev && _lastKnownReceiverSide == null && receiverSidePrev != null)
                    {
                        OnSideChanged();
                    }

                    _lastKnownReceiverSide = receiverSidePrev;

                    // The old IFM value is kept when this ad carries no receiver data.
                    if (advertisementData.DiscoveredReceiverData != null)
                    {
                        _lastKnownIfmPresence = advertisementData.DiscoveredReceiverData.HasIfm;
                    }
                }
            }
        #endregion Methods: Implementation of IDetectedAid/IWirelessDetectedAid

        #region DataVerificationMethods
            /// <summary>
            /// A mismatch counts only for fitted RIC aids without manual side selection;
            /// sideObserved is compared with the side from the discovery data.
            /// </summary>
            protected bool IsSideMismatched(Side sideObserved)
            {
                return !AllowManualSideChange &&
                       IsFittedAid &&
                       IsRIC &&
                       sideObserved != ((IAidDiscoveryData)_discoveredAid).AidSide;
            }

            /// <summary>
            /// With a wireless pair, both aids are checked, each against the other, so IFM mismatch
            /// issues update on both; otherwise only this aid is checked, with no IFM comparison.
            /// </summary>
            internal void CheckThisAndPairedAidForBondableAndReceiverErrors()
            {
                IDetectedAid pair;
                if (_detectedDevicesViewModel.FindPairedAid(this, out pair))
                {
                    if (pair is WirelessDetectedAidViewModel wirelessDetectedAid)
                    {
                        CheckForBondableAndReceiverErrors(AdvertisementData, wirelessDetectedAid);
                        wirelessDetectedAid.CheckForBondableAndReceiverErrors(wirelessDetectedAid.AdvertisementData, this);

                        return;
                    }
                }

                CheckForBondableAndReceiverErrors(AdvertisementData);
            }

            /// <summary>
            /// Leaves at most one of receiverError and bondableError active, chosen from the bond
            /// state and the combined severity.
            /// </summary>
            internal void CheckForBondableAndReceiverErrors(IAdvertisementData thisAdvertisementData,
                WirelessDetectedAidViewModel otherWirelessDetectedAid = null)
            {
                // The translated strings act as issue keys: the same text is passed to AddIssue
                // and RemoveIssue.
                string bondableError = UITranslator.GetString(LocalizedStrings.AidNeedsSetAsReceiver);
                string receiverError = UITranslator.GetString(LocalizedStrings.ReceiverErrorDescription);

                IssueType? receiverErrorSeverity = null;

                if (otherWirelessDetectedAid != null)
                {
                    var thisSide = Side.ToFittingSide();

                    // The selector maps this aid's own Side to this view model and any other side
                    // to the paired aid.
                    var leftRightPair = Pair.Create<WirelessDetectedAidViewModel>((side) => side == Side ? this : otherWirelessDetectedAid);

                    receiverErrorSeverity = CheckForMismatchedIfmErrors(leftRightPair, thisSide);
                }

                if (!thisAdvertisementData.IsBondable)
                {
                    // Keeps whichever value compares greater in IssueType's order. Enum.CompareTo
                    // ranks a null argument lower, and a null stored value makes the comparison
                    // null and so false; a null therefore never displaces a value. Example: stored
                    // Warning and IFM null give Warning.
                    IssueType? worstWirelessCompareSeverity =
                        _worstMonauralReceiverSeverity?.CompareTo(receiverErrorSeverity) > 0
                            ? _worstMonauralReceiverSeverity
                            : receiverErrorSeverity;
                    // With a bond, the receiver issue carries the combined severity and the
                    // bondable issue is cleared.
                    if (thisAdvertisementData.BondExists)
                    {
                        if (worstWirelessCompareSeverity.HasValue)
                            AddIssue(receiverError, worstWirelessCompareSeverity.Value);
                        else
                            RemoveIssue(receiverError);

                        RemoveIssue(bondableError);
                    }
                    else
                    {
                        // Without a bond, any receiver severity becomes a Fatal receiver issue;
                        // with none, the bondable issue is raised as Fatal instead.
                        if (worstWirelessCompareSeverity.HasValue)
                        {
                            AddIssue(receiverError, IssueType.Fatal);
                            RemoveIssue(bondableError);
                        }
                        else
                        {
                            AddIssue(bondableError, IssueType.Fatal);
                            RemoveIssue(receiverError);
                        }
                    }
                }
                else
                {
                    // A bondable ad clears both issues and rebuilds the stored severity from
                    // scratch.
                    RemoveIssue(receiverError);
                    RemoveIssue(bondableError);
                    _worstMonauralReceiverSeverity = null;

                    IssueType? wirelessCompareSeverity;

                    // Each check adds or removes its own issue and returns its severity or null;
                    // the same fold as above keeps the greatest.
                    wirelessCompareSeverity = CheckForAutoFitPreviouslyAttachedIssue();
                    _worstMonauralReceiverSeverity =
                        wirelessCompareSeverity?.CompareTo(_worstMonauralReceiverSeverity) > 0
                            ? wirelessCompareSeverity
                            : _worstMonauralReceiverSeverity;

                    wirelessCompareSeverity = CheckForMismatchedSideErrors(thisAdvertisementData.DiscoveredReceiverData);
                    _worstMonauralReceiverSeverity =
                        wirelessCompareSeverity?.CompareTo(_worstMonauralReceiverSeverity) > 0
                            ? wirelessCompareSeverity
                            : _worstMonauralReceiverSeverity;

                    // Missing receiver is Fatal when a bond exists or manual side change is
                    // allowed, otherwise Warning; CheckForMissingReceiverError may still replace
                    // this.
                    wirelessCompareSeverity = CheckForMissingReceiverError(thisAdvertisementData.DiscoveredReceiverData,
                        issueType: thisAdvertisementData.BondExists || AllowManualSideChange ? IssueType.Fatal : IssueType.Warning);
                    _worstMonauralReceiverSeverity =
                        wirelessCompareSeverity?.CompareTo(_worstMonauralReceiverSeverity) > 0
                            ? wirelessCompareSeverity
                            : _worstMonauralReceiverSeverity;

                    bool skipMatrixPowerLevelWarning = false;
                        
                    wirelessCompareSeverity = CheckForMismatchedMatricesError(thisAdvertisementData.DiscoveredReceiverData, skipMatrixPowerLevelWarning);
                    _worstMonauralReceiverSeverity =
                        wirelessCompareSeverity?.CompareTo(_worstMonauralReceiverSeverity) > 0
                            ? wirelessCompareSeverity
                            : _worstMonauralReceiverSeverity;
                }
            }

            /// <summary>
            /// Returns Warning and adds a side-specific message when a binaural pair disagrees on
            /// IFM presence; otherwise it removes every variant of the message and returns null.
            /// </summary>
            private IssueType? CheckForMismatchedIfmErrors(IReadOnlyPair<WirelessDetectedAidViewModel> dataPair, FittingSide thisSide)
            {
                if (!_checkReceiverErrors)
                {
                    return null;
                }

                bool HasIssue()
                {
                    if (dataPair.SupportedSide != FittingSide.Binaural)
                    {
                        return false;
                    }

                    // Skip this step if one of the aids isn't reporting RCV_CON
                    if (dataPair.Any(data => data.AdvertisementData?.DiscoveredReceiverData?.IsReceiverConnected == false))
                    {
                        return false;
                    }

                    // Skip this step if one of the aids is detected as an ICL30
                    if (dataPair.Any(data => data.CrosType == CrosDeviceType.ICL3000))
                    {
                        return false;
                    }

                    // Example: the left aid reports IFM and the right does not, so there is an
                    // issue; both true or both false give none.
                    return dataPair.Left.IsDeviceReportingIfmPresence != dataPair.Right.IsDeviceReportingIfmPresence;
                }

                string GetString(FittingSide side, bool isIfmSide)
                {
                    var sideString = side.GetCapitalizedSideString();

                    return UITranslator.GetFormattedString(isIfmSide ? LocalizedStrings.MismatchedConfigWarningDescriptionIfmSide : LocalizedStrings.MismatchedConfigWarningDescriptionNonIfmSide, sideString);
                }

                if (HasIssue())
                {
                    // The message depends on this aid's side and on whether this aid is the one
                    // reporting IFM.
                    AddIssue(GetString(thisSide, dataPair[thisSide].IsDeviceReportingIfmPresence), IssueType.Warning);
                    return IssueType.Warning;
                }

                // All four variants (Left or Right, IFM or non-IFM side) are removed, since any of
                // them may have been added on an earlier pass, possibly under a different Side.
                List<string> allRelevantStrings = new[] { FittingSide.Left, FittingSide.Right }
                    .SelectMany(side => new[] {true, false}.Select(isIfmSide => GetString(side, isIfmSide))).ToList();

                foreach (string relevantString in allRelevantStrings)
                {
                    RemoveIssue(relevantString);
                }

                return null;
            }

            /// <summary>
            /// Warns when the receiver is reported connected, the configuration has an IFM and the
            /// device does not report one.
            /// </summary>
            private IssueType? CheckForAutoFitPreviouslyAttachedIssue() {
                bool HasIssue() {
                    // Skip this step if we are not reporting RCV_CON
                    if (AdvertisementData?.DiscoveredReceiverData == null ||
                        !AdvertisementData.DiscoveredReceiverData.IsReceiverConnected) {
                        return false;
                    }

                    return DeviceConfigurationHasIfm && !IsDeviceReportingIfmPresence;
                }

                if (!_checkReceiverErrors) {
                    return null;
                }

                var previousConfig = UITranslator.GetString(LocalizedStrings.AutoFitPreviouslyConnectedToDifferentConfig);
                var currentConfig = UITranslator.GetString(LocalizedStrings.AutoFitPreviouslyNotConnectedToIfmConfig);
                // The message depends on IsFittedAid; both variants are removed when there is no
                // issue, so no text from the other choice is left behind.
                var messageString = IsFittedAid ? previousConfig : currentConfig;

                if (HasIssue()) {
                    AddIssue(messageString, IssueType.Warning);
                    return IssueType.Warning;
                }

                RemoveIssue(previousConfig);
                RemoveIssue(currentConfig);
                return null;
            }

            private IssueType? CheckForMismatchedSideErrors(IDiscoveredReceiverData receiverData)
            {
                if (!_checkReceiverErrors)
                {
                    return null;
                }

                // Picks the message by discovery side: Right gives the right-side text, any other
                // side the left-side text.
                var mismatchSideString = AidDiscoveryData.AidSide == Side.Right ? UITranslator.GetString(LocalizedStrings.WirelessProgrammingWrongSideRight) : UITranslator.GetString(LocalizedStrings.WirelessProgrammingWrongSideLeft);
                // Warns only when a connected receiver reports a side that IsSideMismatched
                // rejects; missing data or a missing side clears the issue.
                if (receiverData?.IsReceiverConnected == true)
                {
                    if (receiverData.ReceiverSide.HasValue)
                    {
                        if (IsSideMismatched(receiverData.ReceiverSide.Value) && IsFittedAid)
                        {
                            AddIssue(mismatchSideString, IssueType.Warning);
                            return IssueType.Warning;
                        }
                    }
                }

                RemoveIssue(mismatchSideString);
                return null;
            }

            private IssueType? CheckForMismatchedMatricesError(IDiscoveredReceiverData receiverData, bool skipError)
            {
                bool HasIssue()
                {
                    if (receiverData?.IsReceiverConnected != true)
                    {
                        return false;
                    }

                    if (!IsFittedAid) {
                        return false;
                    }

                    // Compares the configuration's matrix power level with the power level the
                    // receiver reports.
                    return _discoveredAid.MarketedHearingAidConfiguration.MatrixPowerLevel != receiverData.PowerLevel;
                }

                if (!_checkReceiverErrors)
                {
                    return null;
                }

                var messageString = UITranslator.GetString(LocalizedStrings.PowerLevelMissmatchWarningDescription);
                // A true skipError clears the warning instead of raising it.
                if (!skipError && HasIssue())
                {
                    AddIssue(messageString, IssueType.Warning);
                    return IssueType.Warning;
                }

                RemoveIssue(messageString);
                return null;
            }

            private IssueType? CheckForMissingReceiverError(IDiscoveredReceiverData receiverData, IssueType issueType = IssueType.Error)
            {
                if (!_checkReceiverErrors)
                {
                    return null;
                }

                // The AllowReceiverCablesToBeProgrammed setting switches to the cable wording and
                // replaces the caller's issueType with Warning.
                var messageString = AppConfigSettings.GetAppSettingBool("AllowReceiverCablesToBeProgrammed") == true ? UITranslator.GetString(LocalizedStrings.NoReceiverConnectedToCable) : UITranslator.GetString(LocalizedStrings.NoReceiverConnected);
                if (AppConfigSettings.GetAppSettingBool("AllowReceiverCablesToBeProgrammed") == true)
                {
                    issueType = IssueType.Warning;
                }

                // Only an explicit false counts as missing; null receiver data clears the issue.
                if (receiverData?.IsReceiverConnected == false)
                {
                    AddIssue(messageString, issueType, true);
                    return issueType;
                }

                RemoveIssue(messageString);
                return null;
            }
        #endregion DataVerificationMethods

        #region DetectedDeviceViewModelProperties
            /// <summary>
            /// Normalized signal strength of the aid that is detected by the discovery.
            /// </summary>
            public double SignalStrength
            {
                get
                {
                    // Read from the discovered aid on first access and cached; later reads return
                    // the cached value.
                    if(!_signalStrength.HasValue)
                    {
                        _signalStrength = _discoveredAid.SignalStrength;
                    }

                    return _signalStrength.Value;
                }
            }
            /// <summary>
            /// Normalized signal strength of the paired accessory that is detected by the discovery.
            /// </summary>
            public double SignalStrengthPaired
            {
                get
                {
                    // Falls back to this aid's own strength until a paired value is set;
                    // ResetSignalStrengthPaired restores that fallback.
                    if(!_signalStrengthPaired.HasValue)
                    {
                        return SignalStrength;
                    }

                    return _signalStrengthPaired.Value;
                }
                set
                {
                    _signalStrengthPaired = value;
                }
            }

            public void ResetSignalStrengthPaired()
            {
                _signalStrengthPaired = null;
            }

            /// <summary>
            /// Gets if the aid has stopped sending firmware update advertisements.
            /// </summary>
            public bool StoppedAdvertising
            {
                get
                {
                    // False when no advertisement has arrived yet.
                    return AdvertisementData?.DeviceStoppedAdvertising == true;
                }
            }
        #endregion DetectedDeviceViewModelProperties

        #region Events
            public event EventHandler<EventArgs> StoppedAdvertisingChanged;
        #endregion Events

        #region Evt: AutoFit Status Changed
            protected override void OnSideChanged()
            {
                // Keeps ConnectionSide equal to Side, set before the base handling runs.
                ConnectionSide = Side;
                base.OnSideChanged();
            }
        #endregion

        #region BatteryState
            /// <summary>
            /// Any BatteryState property change re-evaluates the battery issue.
            /// </summary>
            private void OnBatteryStateChanged(object sender, PropertyChangedEventArgs e)
            {
                CheckForBatteryErrors();
            }

            private void CheckForBatteryErrors()
            {
                // Only successful, side-valid discoveries are evaluated; in other states an
                // existing battery issue is left as it is.
                if (DiscoveryStatus == AidDiscoveryStatus.Success)
                {
                    if (IsSideValid)
                    {
                        string str;
                        // Example: with firmware and tier updates both available, the combined
                        // text is used; firmware only gives the firmware text, and neither gives
                        // the plain low-battery text.
                        if (FirmwareInformation?.IsFirmwareUpdateAvailable == true && FirmwareInformation?.IsTierUpdateAvailable == true)
                        {
                            str = UITranslator.GetString(LocalizedStrings.FirmwareHasLowBatteryAndTierUpdateRecommendation);
                        }
                        else if (FirmwareInformation?.IsFirmwareUpdateAvailable == true)
                        {
                            str = UITranslator.GetString(LocalizedStrings.FirmwareHasLowBatteryUpdateRecommendation);
                        }
                        else if (FirmwareInformation?.IsTierUpdateAvailable == true)
                        {
                            str = UITranslator.GetString(LocalizedStrings.FirmwareHasLowBatteryTierUpdateRecommendation);
                        }
                        else
                        {
                            str = UITranslator.GetString(LocalizedStrings.LowBattery);
                        }

                        // Removal targets only the text chosen on this call.
                        if (BatteryState?.BatteryState == Toast.BatteryState.Low)
                        {
                            AddIssue(str, IssueType.Warning);
                        }
                        else
                        {
                            RemoveIssue(str);
                        }
                    }
                }
            }
        #endregion BatteryState

        #region VisualIdentification
            /// <summary>
            /// The timer's Tick handler clears the request flag, re-raises the parent property that
            /// matches the status, and stops the timer so it fires once per request.
            /// </summary>
            private void OnStopVisualIdentification(object sender, EventArgs e)
            {
                IsRequestingVisualIdentification = false;
                if (DiscoveryStatus == AidDiscoveryStatus.Incompatible)
                {
                    _detectedDevicesViewModel.ForcePropertyChange(nameof(DetectedDevicesViewModelBase.IsUnsupportedDeviceRequestingIdentification));
                }
                else if (DiscoveryStatus == AidDiscoveryStatus.UpdateFitting)
                {
                    _detectedDevicesViewModel.ForcePropertyChange(nameof(DetectedDevicesViewModelBase.IsPowerCycleRequiredDeviceRequestingIdentification));
                }
                _visualIdentificationTimer.Stop();
            }
        #endregion VisualIdentification
    }
}
