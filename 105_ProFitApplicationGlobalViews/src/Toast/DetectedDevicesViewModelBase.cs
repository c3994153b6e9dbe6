/*
 * Builds the per-programmer view model behind a toast listing the hearing aids that a programmer
 * has detected. Aids are held in four observable collections, and collection-change handlers
 * re-raise the computed flags and the selected-pair property so bindings refresh. When an aid's
 * selection or selectability changes, protected handlers keep its binaural partner in step,
 * deselect clashing aids and may auto-select by patient name or pairing. The class also tracks the
 * programmer's connection state and starts a background firmware-update check when a connection
 * appears. It also offers commands to reconnect, launch Inspire or open a firmware update. Dispose
 * detaches the preference and connection-change subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;
using ProFit.Resources.GlobalResources;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using IBeginInvoke = ProFit.Framework.Components.IBeginInvoke;
using ProFit.OfficeSystem.Interfaces;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Abstract base: derived types must supply StartDiscovery and may override the empty wireless
    /// discovery hooks and the virtual text properties.
    /// </summary>
    public abstract class DetectedDevicesViewModelBase : PropertyChangedViewModel, IDisposable
    {
        /// <summary>
        /// Result of GetCrosPairingIncompatibilityReason: Compatible when no conflict is found,
        /// otherwise the first conflict the checks reach. Tier is never returned by the shown
        /// method.
        /// </summary>
        protected enum CrosPairingIncompatibilityReason
        {
            Compatible,
            TwoTransmitters,
            TwoReceivers,
            Style,
            Tier
        }

        /// <summary>
        /// Backing field for ProgrammerConnectionStatus
        /// </summary>
        private ProgrammerConnectionStatus _programmerConnectionStatus = ProgrammerConnectionStatus.NotConnected;

        /// <summary>
        /// Starts as NotConnected. SetProperty raises the change notification for bindings.
        /// </summary>
        public ProgrammerConnectionStatus ProgrammerConnectionStatus
        {
            get { return _programmerConnectionStatus; }
            set
            {
                SetProperty(ref _programmerConnectionStatus, value, nameof(ProgrammerConnectionStatus));
            }
        }

        /// <summary>
        /// activeProgrammer and its CommunicationsManager must be non-null, since both are
        /// dereferenced here. The connection and preference subscriptions are detached in Dispose.
        /// The collection subscriptions are on collections this object owns.
        /// </summary>
        protected DetectedDevicesViewModelBase(
            CommunicationsViewModel commViewModel,
            IActiveProgrammer activeProgrammer,
            IBeginInvoke beginInvoke)
        {
            CommService = activeProgrammer.CommServices;
            _beginInvoke = beginInvoke;
            CommViewModel = commViewModel;
            ProgrammerInformation = activeProgrammer.ProgrammerInformation;
            CommunicationsManager = activeProgrammer.CommunicationsManager;
            ProgrammerModel = CommunicationsManager.ProgrammerModel;

            // A new connection is the trigger for fetching firmware update information.
            ProgrammerModel.ProgrammerConnectionChanged += ProgrammerModelProgrammerConnectionChanged;

            // Any change to the selectable list can change both the selection pair and
            // AreAnyInstrumentsDetected.
            DevicesDetected.CollectionChanged += DevicesDetected_CollectionChanged;
            // Unsupported and legacy lists share one handler. The power-cycle flags are also
            // re-raised there, so they refresh when either of these two lists changes.
            UnsupportedDevicesDetected.CollectionChanged += this.UnsupportedOrLegacyDevicesDetected_CollectionChanged;
            LegacyDevicesDetected.CollectionChanged += UnsupportedOrLegacyDevicesDetected_CollectionChanged;

            // Each instance owns its own facade. Its change event pushes the patient-name
            // preference to every aid in DevicesDetected.
            _generalTabFacade = new GeneralTabUserPreferencesFacade();
            _generalTabFacade.ShowPatientNamesInToastChanged += GeneralTabFacade_ShowPatientNamesInToastChanged;
        }

        /// <summary>
        /// Acts only when a connection exists and the programmer information supports firmware
        /// updates. The UI configuration must also enable the update feature. Otherwise the handler
        /// does nothing.
        /// </summary>
        private void ProgrammerModelProgrammerConnectionChanged(object sender, EventArgs e)
        {
            if (this.ProgrammerModel.ProgrammerConnection != null)
            {
                // Get firmware update info
                if (this.ProgrammerInformation is IFirmwareUpdatablePhysicalProgrammerInformation updatableProgrammer &&
                        UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.ProgrammerUpdateInformation))
                {
                    // Runs the retrieval on the thread pool and does not wait for it, so the event
                    // handler returns at once.
                    Task.Run(async () =>
                    {
                        // ConfigureAwait(false) lets the code after the await, which sets the two
                        // properties below, run on a thread-pool thread rather than the caller's
                        // context.
                        await updatableProgrammer.RetrieveFirmwareUpdateInformationAsync().ConfigureAwait(false);
                        this.IsFirmwareUpdateAvailable = updatableProgrammer.IsFirmwareUpdateAvailable;
                        // Format arguments in order: a newline, the programmer display name, the
                        // current firmware version and Item1 of the update information. The
                        // localized format decides where each appears.
                        this.FirmwareUpdateTooltip = string.Format(
                                    CultureInfo.CurrentCulture,
                                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ProgrammerToolTipUpdateAvailableFormat),
                                    Environment.NewLine,
                                    ProgrammerDisplayName,
                                    updatableProgrammer.FirmwareVersion,
                                    updatableProgrammer.FirmwareUpdateInformation.Item1);
                    });
                }
            }

            return;
        }

        /// <summary>
        /// The flag is passed as true, but the base Dispose(bool) detaches both events regardless
        /// of its value.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Overrides should call the base so the preference and connection-change handlers are
        /// removed. Otherwise the facade and programmer model keep referencing this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _generalTabFacade.ShowPatientNamesInToastChanged -= GeneralTabFacade_ShowPatientNamesInToastChanged;
            ProgrammerModel.ProgrammerConnectionChanged -= this.ProgrammerModelProgrammerConnectionChanged;
        }

        /// <summary>
        /// The selectable aids. Every selection, pairing and auto-select query in this class runs
        /// over this list only.
        /// </summary>
        public ObservableCollection<IDetectedAid> DevicesDetected { get; } = new ObservableCollection<IDetectedAid>();

        /// <summary>
        /// Aids shown as legacy. Cleared and disposed by ClearDevicesDetected.
        /// </summary>
        public ObservableCollection<IDetectedAid> LegacyDevicesDetected { get; } = new ObservableCollection<IDetectedAid>();

        /// <summary>
        /// Aids shown as unsupported. Also the source of UninitializedDevicesDetected.
        /// </summary>
        public ObservableCollection<IDetectedAid> UnsupportedDevicesDetected { get; } = new ObservableCollection<IDetectedAid>();

        /// <summary>
        /// Feeds the power-cycle flags. ClearDevicesDetected does not clear this list.
        /// </summary>
        public ObservableCollection<IDetectedAid> DeviceRequiresPowerCycleForProgrammerToConnectDetected { get; } = new ObservableCollection<IDetectedAid>();

        /// <summary>
        /// Null when there is no programmer information.
        /// </summary>
        public string ProgrammerDisplayName
        {
            get { return ProgrammerInformation?.DisplayName; }
        }

        /// <summary>
        /// Null by default. Derived types override this to show a subheading.
        /// </summary>
        public virtual string ProgrammerSubheading { get { return null; } }

        public virtual string ProgrammerSubheadingTooltip { get { return null; } }

        public virtual string ProgrammerReconnectButtonText
        {
            get { return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Reconnect); }
        }

        /// <summary>
        /// Set once in the constructor from the active programmer's communication services.
        /// </summary>
        public ICommunicationsServiceProvider CommService { get; private set; }

        public IProgrammerInformation ProgrammerInformation { get; }
        /// <summary>
        /// Starts true, so the programmer counts as disconnected until something sets this to
        /// false.
        /// </summary>
        private bool _programmerHasBeenDisconnected = true;
        /// <summary>
        /// Requires ProgrammerInformation and its ProgrammerType to be non-null.
        /// </summary>
        public string ProgrammerTypeName
        {
            get
            {
                return this.ProgrammerInformation.ProgrammerType.Name;
            }
        }

        /// <summary>
        /// Read from the preferences facade on each get. The preference-change handler copies the
        /// new value onto each selectable aid.
        /// </summary>
        public bool ShowPatientName => _generalTabFacade.ShowPatientNamesInToast;

        /// <summary>
        /// A type test, so it is true for WirelessDetectedDevicesViewModel and any type derived
        /// from it.
        /// </summary>
        public bool IsCurrentProgrammerWireless => this is WirelessDetectedDevicesViewModel;

        // Internal

        protected CommunicationsViewModel CommViewModel { get; }

        /// <summary>
        /// Dispatcher abstraction. It marshals ClearDevicesDetected and queues the compatibility
        /// dialog.
        /// </summary>
        protected IBeginInvoke _beginInvoke;

        protected IProgrammerModel ProgrammerModel { get; }

        protected ICommunicationsManager CommunicationsManager { get; }

        /// <summary>
        /// Backing static field for the AllowUnprogrammedReceivers property.
        /// </summary>
        private static bool? _allowUnprogrammedReceivers;

        /// <summary>
        /// Reads the app setting once and caches it in a static field, so all instances share it
        /// and later config changes are not seen. A missing or unparsable setting gives null, which
        /// becomes false.
        /// </summary>
        protected static bool AllowUnprogrammedReceivers
        {
            get
            {
                if (!_allowUnprogrammedReceivers.HasValue)
                {
                    _allowUnprogrammedReceivers = AppConfigSettings.GetAppSettingBool("AllowReceiverCablesToBeProgrammed") ?? false;
                }

                return _allowUnprogrammedReceivers.Value;
            }
        }

        private readonly GeneralTabUserPreferencesFacade _generalTabFacade;

        /// <summary>
        /// Raises the change for AreAnyInstrumentsDetected and for the selection properties.
        /// </summary>
        private void DevicesDetected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged(nameof(AreAnyInstrumentsDetected));
            this.OnSelectedAidsChanged();
        }

        /// <summary>
        /// SelectedDetectedAids and its error flag are computed on each get. Raising their change
        /// makes bindings recompute them. Call this after any selection change made outside the
        /// handlers here.
        /// </summary>
        protected void OnSelectedAidsChanged()
        {
            this.OnPropertyChanged(nameof(SelectedDetectedAids));
            OnPropertyChanged(nameof(SelectedDetectedAidsEnabledWithErrors));
        }

        /// <summary>
        /// Raised for both the unsupported and legacy lists. It also re-raises the power-cycle
        /// flags, which read a third list.
        /// </summary>
        private void UnsupportedOrLegacyDevicesDetected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //tell UI to update
            OnPropertyChanged(nameof(IsPowerCycleRequiredDeviceDetected));
            OnPropertyChanged(nameof(IsPowerCycleRequiredDeviceRequestingIdentification));
            OnPropertyChanged(nameof(IsUnsupportedDevicesDetected));
            OnPropertyChanged(nameof(IsUnsupportedDeviceRequestingIdentification));
            OnPropertyChanged(nameof(IsLegacyDevicesDetected));

            //inner list may not have changed but state of aids may have changed which UI may parse to determine whether it should appear or not
            OnPropertyChanged(nameof(UninitializedDevicesDetected));
            OnPropertyChanged(nameof(UninitializedDevicesErrorDetail));   
            OnPropertyChanged(nameof(IsUninitializedDevicesDetected));
        }

        /// <summary>
        /// Backing field for the RunInspireCommand property.
        /// </summary>
        private DelegateCommand _runInspireCommand;

        /// <summary>
        /// Command for starting Inspire to update settings.
        /// </summary>
        public DelegateCommand RunInspireCommand
        {
            // Created on first access and reused afterwards.
            get { return _runInspireCommand ?? (_runInspireCommand = new DelegateCommand(RunInspireAction)); }
        }

        /// <summary>
        /// Launch sequence: find the Inspire path, pick the module id to pass, record the launch
        /// result, start the process and queue app shutdown. An empty path shows an error box and
        /// records a failed launch. A missing matching module records a failure without any
        /// message.
        /// </summary>
        private void RunInspireAction(object o)
        {
            string inspirePath = PlatformUtilities.GetInspirePath();
            if (string.IsNullOrEmpty(inspirePath))
            {
                SimpleCustomWpfMessageBox.Show(
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CantLaunchErrorMessageBoxMessage),
                                             UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NotInstalledPageUnitializedL2),
                                             MessageBoxButtons.Ok, CustomMessageBoxIcon.Error);

                TrackData.TrackBridgeLaunch(false);

                return;
            }

            // Starts from this app's own manufacturer module id. It is replaced only when the
            // launch target names a different installer.
            ModuleIDEnum moduleIDNumber = (ModuleIDEnum)ManufacturerInfos.Instance.ProFitManufacturerInfo.ModuleID;
            string installerModuleName = ManufacturerInfos.Instance.ProFitManufacturerInfo.GetManufacturerInstallerName();

            string installerNameToLaunch = PlatformUtilities.GetInspireManufacturerToLaunch(installerModuleName);
            // When the launch target is this module's own installer, its own ModuleID is used
            // unchanged.
            if(installerNameToLaunch != installerModuleName)
            {
                // We have a non-*AlwaysOn module as the launch point, retrieve the matching one
                IManufacturerInfo manufacturerEntryToLaunch = ManufacturerInfos.Instance.FirstOrDefault(mi => mi.GetManufacturerInstallerName() == installerNameToLaunch &&
                                                                                                                mi.Noah4ModuleCategory == Noah4ModuleCategory.Standard);

                // No Standard-category entry with that installer name: the launch is abandoned and
                // the app keeps running.
                if(manufacturerEntryToLaunch == null)
                {
                    TrackData.TrackBridgeLaunch(false);
                    return;
                }

                moduleIDNumber = (ModuleIDEnum)manufacturerEntryToLaunch.ModuleID;
            }

            // The argument is "launch " plus the enum's ToString. An undefined numeric value
            // prints as its digits instead of a member name.
            string strArgs = "launch " + moduleIDNumber.ToString();

            // Success is recorded before the process is started.
            TrackData.TrackBridgeLaunch(true);

            // After starting Inspire, the app queues its own Shutdown on the dispatcher at
            // Background priority. Higher-priority pending work therefore runs before the app
            // closes.
            Process.Start( inspirePath, strArgs);

            // Close this app
            System.Windows.Application.Current.Dispatcher.BeginInvoke(    // We are a UI so we have a dispatcher
                    new Action(() => System.Windows.Application.Current.Shutdown()),
                            System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Backing field for the ReconnectCommand property.
        /// </summary>
        private DelegateCommand _reconnectCommand;

        /// <summary>
        /// Command for reconnecting a programmer.
        /// </summary>
        public DelegateCommand ReconnectCommand
        {
            get { return _reconnectCommand ?? (_reconnectCommand = new DelegateCommand(Reconnect)); }
        }

        /// <summary>
        /// Any exception from the reconnect attempt is swallowed and marks the programmer
        /// disconnected. If it was connected, that also clears the detected lists.
        /// </summary>
        private void Reconnect(object o)
        {
            try
            {
                this.CommViewModel.CommunicationsController.ProgrammerManager.ReconnectSingleProgrammer(this.ProgrammerInformation);
            }
            catch
            {
                ProgrammerHasBeenDisconnected = true;
            }
        }

        /// <summary>
        /// Logs at Info level through a logger for the runtime type, with a fixed prefix.
        /// </summary>
        protected void LogDebugInfo(string text)
        {
            BasicLogManager.GetLogger(GetType()).Info(string.Format(CultureInfo.InvariantCulture, "DetectedDevicesViewModel: {0}", text));
        }

        public bool IsLegacyDevicesDetected => LegacyDevicesDetected.Any();

        /// <summary>
        /// Reads the power-cycle list, which is refreshed only through the unsupported/legacy
        /// handler.
        /// </summary>
        public bool IsPowerCycleRequiredDeviceDetected => DeviceRequiresPowerCycleForProgrammerToConnectDetected.Any();

        public bool IsPowerCycleRequiredDeviceRequestingIdentification
        {
            // True when any power-cycle aid is asking to be visually identified, for example by
            // blinking.
            get { return DeviceRequiresPowerCycleForProgrammerToConnectDetected.Any(d => d.IsRequestingVisualIdentification); }
        }

        public bool IsUnsupportedDevicesDetected => UnsupportedDevicesDetected.Any();

        public bool IsUnsupportedDeviceRequestingIdentification
        {
            // Same test as the power-cycle variant, over the unsupported list.
            get { return UnsupportedDevicesDetected.Any(d => d.IsRequestingVisualIdentification); }
        }

        public IEnumerable<IDetectedAid> UninitializedDevicesDetected
        {
            // A deferred query re-evaluated on each enumeration, so it follows the aids' current
            // IsUninitialized state. This is why the handler re-raises it even when the list
            // itself is unchanged.
            get { return UnsupportedDevicesDetected.Where(d => d.IsUninitialized); }
        }

        public bool IsUninitializedDevicesDetected => UninitializedDevicesDetected.Any();

        public string UninitializedDevicesErrorDetail
        {
            // Example: uninitialized serials 111 and 222 give "SN: 111, 222". With none it gives
            // "SN: ".
            get { return string.Format(CultureInfo.InvariantCulture, "SN: {0}", string.Join(", ", UninitializedDevicesDetected.Select(d => d.SerialNumber).ToArray())); }
        }

        /// <summary>
        /// When called off the dispatcher thread, it re-calls itself through InvokeNow and returns,
        /// so the clears run where InvokeRequired is false. Each list's aids are disposed before
        /// the list is cleared. Each Clear raises the collection handlers.
        /// </summary>
        public void ClearDevicesDetected()
        {
            if (_beginInvoke.InvokeRequired)
            {
                _beginInvoke.InvokeNow(ClearDevicesDetected);
                return;
            }

            DisposeDetectedAids(DevicesDetected);
            DevicesDetected.Clear();

            DisposeDetectedAids(UnsupportedDevicesDetected);
            UnsupportedDevicesDetected.Clear();

            DisposeDetectedAids(LegacyDevicesDetected);
            LegacyDevicesDetected.Clear();
        }

        /// <summary>
        /// Aids that do not implement IDisposable are skipped.
        /// </summary>
        private static void DisposeDetectedAids(IEnumerable<IDetectedAid> aids)
        {
            foreach (var aid in aids)
            {
                IDisposable d = aid as IDisposable;
                d?.Dispose();
            }
        }

        /// <summary>
        /// Virtual so derived types can count other sources of instruments.
        /// </summary>
        public virtual bool AreAnyInstrumentsDetected => DevicesDetected.Any();

        /// <summary>
        /// Raised by derived types through OnExistingSelectedAidDiscoveryDataUpdated.
        /// </summary>
        public event EventHandler ExistingSelectedAidDiscoveryDataUpdated;

        protected void OnExistingSelectedAidDiscoveryDataUpdated()
        {
            ExistingSelectedAidDiscoveryDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a new pair on every get. Each side holds the first selected aid on that side, or
        /// null when none is selected there.
        /// </summary>
        public IReadOnlyPair<IDetectedAid> SelectedDetectedAids =>
            new Pair<IDetectedAid>(
                GetSelectedForSide(FittingSide.Left),
                GetSelectedForSide(FittingSide.Right));

        /// <summary>
        /// True when a selected aid has errors but is not set to disable on error, so it stays
        /// usable despite the errors.
        /// </summary>
        public bool SelectedDetectedAidsEnabledWithErrors =>
            SelectedDetectedAids.Any(aid => aid.HasErrors && !aid.DisableOnError);

        /// <summary>
        /// If several aids on one side are selected, the first in list order wins. The side is
        /// converted with ToPrinozo before comparing.
        /// </summary>
        public IDetectedAid GetSelectedForSide(FittingSide side)
        {
            return DevicesDetected.FirstOrDefault(aid =>
                aid.IsSelected && aid.Side == side.ToPrinozo());
        }

        /// <summary>
        /// Maps a compatibility result to a localized title and message and shows a warning box.
        /// None and any unlisted result fall to default with an empty title, so nothing is shown.
        /// Static, so it can be queued without an instance.
        /// </summary>
        public static void ShowCompatibilityFailureDialog(
            BinauralCompatibilityResult compatibilityResult,
            IReadOnlyPair<IDetectedAid> selectedAids)
        {
            string title;
            string message;

            switch (compatibilityResult)
            {
                case BinauralCompatibilityResult.WirelessTypeMismatch:
                    title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WirelessTypeMismatch);
                    message = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WirelessTypesMustMatch);
                    break;

                case BinauralCompatibilityResult.FittingTechnologyMismatch:
                case BinauralCompatibilityResult.FeatureSetMismatch:
                    title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ChangesNotApplied);
                    message = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NonCompatibleMixedWireless);
                    break;

                case BinauralCompatibilityResult.StyleMismatch:
                    title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StyleMismatch);
                    message = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NonCompatibleMixedWireless);
                    break;

                case BinauralCompatibilityResult.TierMismatch:
                case BinauralCompatibilityResult.UnknownTierMismatch:
                    title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NonSyncInstrument);
                    message = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NonCompatibleMixedWireless);
                    break;

                // The IFM case builds its title from which side reports IFM presence and which
                // does not, so selectedAids needs an aid on each side.
                case BinauralCompatibilityResult.IFMIcFaultMismatch:
                    message = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DifferentCableIFM);

                    // Each aid maps to Standard when it reports IFM presence and to CNO otherwise.
                    // GetTrueSide then finds the side holding each type.
                    IPair<RicCableType> ifmPresences = selectedAids.Convert(
                                sa => sa.IsDeviceReportingIfmPresence ? RicCableType.Standard : RicCableType.CNO);

                    var ifmSide = ifmPresences.GetTrueSide(ct => ct == RicCableType.Standard);
                    var cnoSide = ifmPresences.GetTrueSide(ct => ct == RicCableType.CNO);

                    title = UITranslator.GetFormattedString(ProFitStringEnums.ProFitStringKeys.IFMOnIFMEnabledOnCNOSideMessageFormat, ifmSide.GetCapitalizedSideString(SideStringPluralOption.IsOrAre), cnoSide.GetCapitalizedSideString(SideStringPluralOption.IsOrAre));
                    break;
                default:
                    title = string.Empty;
                    message = string.Empty;
                    break;
            }

            if (!string.IsNullOrEmpty(title))
            {
                SimpleCustomWpfMessageBox.Show(title, message, MessageBoxButtons.Ok, CustomMessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Checks in order: a legacy Inspire aid on either side is accepted; two non-CROS aids are
        /// accepted; matching CROS types are rejected by type; differing types are accepted only
        /// with matching style. Example: two Receivers give TwoReceivers. A Transmitter and a
        /// Receiver of the same style give Compatible.
        /// </summary>
        protected CrosPairingIncompatibilityReason GetCrosPairingIncompatibilityReason(IDetectedAid a1, IDetectedAid a2)
        {
            if (a1.AidDiscoveryData.IsLegacyInspireProduct || a2.AidDiscoveryData.IsLegacyInspireProduct)
            {
                return CrosPairingIncompatibilityReason.Compatible;
            }

            if (a1.CrosType == CrosDeviceType.None && a2.CrosType == CrosDeviceType.None)
            {
                return CrosPairingIncompatibilityReason.Compatible;
            }

            if (a1.CrosType == a2.CrosType)
            {
                switch (a1.CrosType)
                {
                    case CrosDeviceType.Transmitter:
                        return CrosPairingIncompatibilityReason.TwoTransmitters;

                    case CrosDeviceType.Receiver:
                        return CrosPairingIncompatibilityReason.TwoReceivers;
                    default:
                        // Reached only when both share a CrosType other than None, Transmitter or
                        // Receiver.
                        throw new InvalidOperationException();
                }
            }
            else
            {
                Style? style1 = a1.MarketedHearingAidConfiguration?.Style;
                Style? style2 = a2.MarketedHearingAidConfiguration?.Style;

                // Nullable comparison: two missing styles are equal. One missing and one present
                // counts as a Style conflict.
                if (style1 != style2)
                {
                    return CrosPairingIncompatibilityReason.Style;
                }

                return CrosPairingIncompatibilityReason.Compatible;
            }
        }

        /// <summary>
        /// A change in whether an aid can be selected is a chance to auto-select it. Senders that
        /// are not IDetectedAid are ignored.
        /// </summary>
        protected virtual void DeviceDetected_CanSelectChanged(object sender, EventArgs e)
        {
            IDetectedAid updatedAid = sender as IDetectedAid;

            if (updatedAid != null)
            {
                AutoSelectIfPossible(updatedAid);
            }
        }

        /// <summary>
        /// Acts only when the sender became selected. There are three paths. An allowed
        /// unprogrammed receiver stands alone and all others are deselected. A found pair is kept
        /// in step and everything else deselected. Otherwise clashing aids are deselected.
        /// OnSelectedAidsChanged runs in every case, deselection included.
        /// </summary>
        protected virtual void DeviceDetected_IsSelectedChanged(
            object sender,
            DetectedAidIsSelectedEventArgs e)
        {
            IDetectedAid newSelected = sender as IDetectedAid;

            if (newSelected != null && newSelected.IsSelected)
            {
                if (DoesAidHaveAllowedUnprogrammedReceiver(newSelected))
                {
                    foreach (var otherDevice in DevicesDetected.Where(d => d != newSelected))
                    {
                        otherDevice.SetSelectedNoEvents(false);
                    }
                }
                else
                {
                //      Determine if binaural pairing required
                IDetectedAid detectedPair;

                // A found pair means the aids belong together, so the pair decides the whole
                // selection instead of the incompatibility checks.
                if (FindPairedAid(newSelected, out detectedPair))
                {
                    // Example: new aid on the left, pair on the right and not an unprogrammed
                    // receiver gives true, so the pair should be selected. A pair on the same side
                    // gives false and is deselected.
                    bool isSelectedPair = detectedPair.Side != newSelected.Side && !DoesAidHaveAllowedUnprogrammedReceiver(detectedPair);

                    if (detectedPair.IsSelected != isSelectedPair)
                    {
                        // Turning the pair off is always allowed. Turning it on requires
                        // CanSelect.
                        if (!isSelectedPair || detectedPair.CanSelect)
                        {
                            detectedPair.SetSelectedNoEvents(isSelectedPair);
                        }
                    }

                    //make sure nobody else (none of other 2) is selected
                    foreach (var otherDevice in DevicesDetected.Where(d => d != newSelected && d != detectedPair && d.IsSelected))
                    {
                        otherDevice.SetSelectedNoEvents(false);
                    }
                }
                else
                {
                        // ShowDialog from the event arguments decides whether compatibility
                        // failures show a dialog.
                        DeselectIncompatibleAids(newSelected, e.ShowDialog);
                    } 
                    }

                // Called after all selection adjustments, so the communications view model sees
                // the settled selection.
                CommViewModel.OnUserSelectsHearingAid(this);

                
                // The cast holds because the as-cast above was non-null.
                DataTrackingForSelectedAid((IDetectedAid)sender);
            }

            OnSelectedAidsChanged();
        }

        /// <summary>
        /// True only when all of these hold: the aid is non-null and a RIC, the static setting
        /// allows it, and the aid is wireless. Its advertisement data, or failing that its
        /// discovery data's, must also report the receiver's power level as Disconnected. Missing
        /// receiver data compares as null and gives false.
        /// </summary>
        protected bool DoesAidHaveAllowedUnprogrammedReceiver(IDetectedAid aid)
        {
            if (aid != null && aid.IsRIC && AllowUnprogrammedReceivers)
            {
                if (aid is IWirelessDetectedAid iwa)
                {
                    IAdvertisementData ad = iwa.AdvertisementData;
                    if (ad == null)
                    {
                        IWirelessAidDiscoveryData wd = iwa.AidDiscoveryData as IWirelessAidDiscoveryData;
                        ad = wd?.AdvertisementData;
                    }

                    if (ad != null)
                    {
                        return ad.DiscoveredReceiverData?.PowerLevel == ReceiverPowerLevel.Disconnected;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the other selected aids, same-side aids first, and settles each against the new
        /// one. Wired/wireless mismatch or same side deselects the aid and its pair. A mismatch in
        /// unprogrammed-receiver status deselects only the aid. Otherwise binaural compatibility
        /// decides.
        /// </summary>
        private void DeselectIncompatibleAids(IDetectedAid newSelected, bool showDialog)
        {
                bool newSelectedIsUnprogrammedReceiver = DoesAidHaveAllowedUnprogrammedReceiver(newSelected);

                // OrderByDescending on a bool puts same-side aids (true) first. It buffers the
                // candidates when the loop starts, so deselections during the loop don't change
                // which aids are visited.
                foreach (var aid in DevicesDetected.Where(d => d != newSelected && d.IsSelected).OrderByDescending(d => d.Side == newSelected.Side))
                {
                    // Re-checked because an earlier iteration may already have deselected this aid
                    // as someone's pair.
                    if (aid.IsSelected)
                    {
                        if (aid.IsWiredConnection != newSelected.IsWiredConnection || aid.Side == newSelected.Side) // Wired and Wireless, or same side
                        {
                            DeselectAidAndPairedAid(aid, newSelected);
                        }
                        else if ( newSelectedIsUnprogrammedReceiver != DoesAidHaveAllowedUnprogrammedReceiver(aid))
                        {
                            aid.SetSelectedNoEvents(false);
                        }
                        else
                        {
                            BinauralCompatibilityResult compatibilityResult = aid.CheckBinauralCompatibility(newSelected);
                            bool showDialogForCompatibilityFailure = compatibilityResult != BinauralCompatibilityResult.None;
                            // A wireless type mismatch is tolerated as a hybrid mix: no dialog and
                            // both aids stay selected.
                            bool isHybridMixException = compatibilityResult == BinauralCompatibilityResult.WirelessTypeMismatch;

                            if (showDialogForCompatibilityFailure && !isHybridMixException)
                            {
                                if (showDialog)
                                {
                                    // By this branch the aid is on the opposite side, so the pair
                                    // holds newSelected on its side and the clashing aid on the
                                    // other.
                                    IReadOnlyPair<IDetectedAid> selectedAids = Pair.Create(s => s == newSelected.Side ? newSelected : aid);
                                    // Queued through the dispatcher, so the selection changes
                                    // finish before the dialog appears.
                                    _beginInvoke.BeginInvoke(() => ShowCompatibilityFailureDialog(compatibilityResult, selectedAids));
                                }

                                DeselectAidAndPairedAid(aid, newSelected);
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Does nothing unless the aid is selected. The aid and its pair are deselected, but
        /// newSelected itself is never turned off here.
        /// </summary>
        private void DeselectAidAndPairedAid(IDetectedAid aid, IDetectedAid newSelected)
        {
            if (aid.IsSelected)
            {
                if (aid != newSelected)
                {
                    aid.SetSelectedNoEvents(false);
                }

                IDetectedAid detectedPair;

                if (FindPairedAid(aid, out detectedPair) && detectedPair != newSelected)
                {
                    detectedPair.SetSelectedNoEvents(false);
                }
            }
        }

        /// <summary>
        /// Records a selected aid only when its side is valid and a settings reset is still in
        /// progress.
        /// </summary>
        private void DataTrackingForSelectedAid(IDetectedAid aid)
        {
            if (aid.IsSelected && aid.IsSideValid && aid.IsResetSettingsInProgress)
            {
                TrackData.TrackSelectedAidHalfBaked();
            }
        }

        /// <summary>
        /// Discovery needs a Connected programmer and no live fitting already launched.
        /// </summary>
        public virtual bool CanStartDiscovery
        {
            get
            {
                return CommViewModel.GetProgrammerStatus(ProgrammerInformation) == ProgrammerConnectionStatus.Connected
                    && !CommViewModel.HasLiveFittingBeenLaunched;
            }
        }

        /// <summary>
        /// Perform a real-device probe for connected aids for specific manufacturer programmers.
        /// <remarks>
        /// This should only be overridden by implementations for manufacturer-specific programmers (i.e. not NNX).
        /// </remarks>
        /// </summary>
        public abstract void StartDiscovery();

        public virtual void UpdateDetectedDevices(object sender, IReadOnlyCollection<IWirelessAidDiscoveryData> discoveryResults)
        {
            // Empty virtual method; override in derived class to expose updating from wireless discovery
        }

        public virtual void UpdateManualDiscoveryComplete(bool discoveryWasInterrupted)
        {
            // Empty virtual method; override in derived class to expose updating from wireless discovery
        }

        public virtual void UpdateCallForAllAidsDiscoveryComplete(bool discoveryWasInterrupted)
        {
            // Empty virtual method; override in derived class to expose updating from wireless discovery
        }

        public virtual void UpdateDiscoveryOff(bool discoveryWasInterrupted)
        {
            // Empty virtual method; override in derived class to expose updating from wireless discovery
        }

        /// <summary>
        /// Lets outside code raise a change for any property, such as computed ones this class does
        /// not re-raise itself.
        /// </summary>
        public void ForcePropertyChange(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Only a real change counts. False to true clears and disposes the detected lists. True to
        /// true does nothing, and setting false leaves the lists as they are.
        /// </summary>
        public virtual bool ProgrammerHasBeenDisconnected
        {
            get { return _programmerHasBeenDisconnected; }
            set
            {
                if (SetProperty(ref _programmerHasBeenDisconnected, value))
                {
                    if (value)
                    {
                        ClearDevicesDetected();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the programmer display name into the localized disconnected format.
        /// </summary>
        public virtual string ProgrammerDisconnectedText
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DisconnectedMsgFormat), ProgrammerDisplayName);
            }
        }

        public virtual string ProgrammerDisconnectedTooltip
        {
            get { return null; }
        }

        /// <summary>
        /// Picks the wireless wording whenever this is a wireless view model.
        /// </summary>
        public virtual string NoAidsDetectedText
        {
            get
            {
                return IsCurrentProgrammerWireless ?  
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NoAidsDetectedMessageWireless) 
                    : 
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NoAidDetectedMessage);
            }
        }

        /// <summary>
        /// Two independent attempts. First, if no aid is selected in any programmer's view model,
        /// the aid is selected when its patient name matches the current client's full name after
        /// ToValidPatientName. Second, a fitted aid whose pair is selected on the opposite side is
        /// selected when its own side is still empty.
        /// </summary>
        protected void AutoSelectIfPossible(IDetectedAid aid)
        {
            //DORMEREX-1171: Do not select an incoming aid from a non-wireless device if the wireless programmer is already connected
            if (CommViewModel.HasLiveFittingBeenLaunched)
            {
                return;
            }

            //if no selected instruments exist in collection of detected ones across programmer types, auto select if name matches patient
            if (!CommViewModel.AllDetectedDevicesViewModels.Any(ddvm => ddvm.DevicesDetected.Any(d => d.IsSelected)))
            {
                // Plain string equality after normalizing the client's name. CanSelect is still
                // required.
                if (aid.PatientName == OfficeSystem.OfficeSystemManager.CurrentRoot.CurrentClient.FullName?.ToValidPatientName() && aid.CanSelect)
                {
                    aid.IsSelected = true;
                }
            }
            
            //if not auto-select, then auto-select if pairing situation is this one
            IDetectedAid pairedAid;
            if (aid.CanSelect && aid.IsFittedAid && FindPairedAid(aid, out pairedAid) && pairedAid.IsSelected && pairedAid.Side != aid.Side)
            {
                // If the first attempt already selected this aid, it occupies its own side and
                // this second selection is skipped.
                if(!DevicesDetected.Any(d => d.Side == aid.Side && d.IsSelected))
                {
                    // Uses SetIsSelected rather than the property setter, with its second argument
                    // false.
                    aid.SetIsSelected(true, false);
                }
            }
        }

        /// <summary>
        /// Delegates to the collection's FindPairedAid, which also sets the out value. Only
        /// DevicesDetected is searched.
        /// </summary>
        public bool FindPairedAid(IDetectedAid aid, out IDetectedAid pairedAid)
        {
            return this.DevicesDetected.FindPairedAid(aid, out pairedAid);
        }

        // Handle changes from User Preferences
        void GeneralTabFacade_ShowPatientNamesInToastChanged()
        {
            // Legacy and unsupported aids are not updated.
            foreach (IDetectedAid aid in DevicesDetected)
            {
                aid.ShowPatientName = _generalTabFacade.ShowPatientNamesInToast;
            }
        }

        /// <summary>
        /// Backing field for the FirmwareUpdateCommand property.
        /// </summary>
        private DelegateCommand _firmwareUpdateCommand;

        /// <summary>
        /// Command to update the programmer's firmware
        /// </summary>
        public DelegateCommand FirmwareUpdateCommand
        {
            get
            {
                // Created once. It executes only while IsFirmwareUpdateAvailable is true, and the
                // CanExecute change is raised when that flag changes.
                return _firmwareUpdateCommand ?? (_firmwareUpdateCommand =
                        new DelegateCommand(
                            param =>
                            {
                                // Requires ProgrammerInformation to be firmware-updatable. Item2
                                // of the update information is opened with shell execute, so the
                                // operating system picks the handler for it.
                                Process.Start(new ProcessStartInfo((this.ProgrammerInformation as IFirmwareUpdatablePhysicalProgrammerInformation).FirmwareUpdateInformation.Item2) { UseShellExecute = true });
                            },
                            param =>
                            {
                                return this.IsFirmwareUpdateAvailable;
                            }));
            }
        }

        /// <summary>
        /// Backing field for the IsFirmwareUpdateAvailable property.
        /// </summary>
        private bool _isFirmwareUpdateAvailable;

        /// <summary>
        /// Returns true if this connected programmer has a firmware update available.
        /// </summary>
        public bool IsFirmwareUpdateAvailable
        {
            get { return _isFirmwareUpdateAvailable; }
            set
            {
                // Raises CanExecuteChanged only when the flag actually changed, so the firmware
                // button re-queries its enabled state.
                if (this.SetProperty(ref _isFirmwareUpdateAvailable, value))
                {
                    this.FirmwareUpdateCommand.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Backing field for the FirmwareUpdateTooltip property.
        /// </summary>
        private string _firmwareUpdateTooltip;

        /// <summary>
        /// Returns the tooltip to apply to the FirmwareUpdateCommand button.
        /// </summary>
        public string FirmwareUpdateTooltip
        {
            get { return _firmwareUpdateTooltip; }
            // Set from the firmware retrieval task once update information arrives.
            set { this.SetProperty(ref _firmwareUpdateTooltip, value); }
        }
    }
}
