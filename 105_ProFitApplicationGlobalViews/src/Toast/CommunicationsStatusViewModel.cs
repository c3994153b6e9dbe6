/*
 * Tracks the connection state of the current programmer and of the left and right instruments for
 * a status toast, along with signal-strength bars and display text for each side.
 * OnLiveFittingStarted seeds this state from a programmer model and subscribes to each included
 * device's instrument-state, signal-strength and SCIF events. OnFittingTerminated clears the state
 * and removes those handlers. State and signal events are passed through IBeginInvoke before they
 * set properties. Derived values such as ProgrammerCommStatus, the descriptions and the masked
 * signal strengths are computed on each read, so setters raise change notifications for every
 * property that depends on them.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Globalization;
using System.Linq;

namespace ProFit.Application.GlobalViews.Toast
{
    public class CommunicationsStatusViewModel : PropertyChangedViewModel
    {
        private readonly IBeginInvoke _beginInvoke;
        /// <summary>
        /// Starts as Disconnected, so before any fitting has started ProgrammerCommStatus reads
        /// NotConnected and both instrument getters mask any stored state.
        /// </summary>
        private ProgrammerConnectionStatus _programmerStatus = ProgrammerConnectionStatus.Disconnected;
        /// <summary>
        /// Set false for simulated, virtual and demo fitting types; while false,
        /// GetInstrumentDescription returns an empty string for any side with a status.
        /// </summary>
        private bool _supportsCommunicationStatus;
        /// <summary>
        /// Null means the side is not part of the current fitting; the getters pass null through
        /// whatever the programmer status is.
        /// </summary>
        private InstrumentState? _leftInstrumentStatus;
        private InstrumentState? _rightInstrumentStatus;
        /// <summary>
        /// Raw bar counts from ConvertSignalStrengthToBars (0 to 4 with the default); the public
        /// getters report 0 unless the side is in a live state.
        /// </summary>
        private int _leftSignalStrength;
        private int _rightSignalStrength;
        /// <summary>
        /// Assigned in OnLiveFittingStarted and cleared in OnFittingTerminated; while null the
        /// description is empty, the name is null and both wireless and remote flags are false.
        /// </summary>
        private IProgrammerModel? _currentProgrammerModel;

        public CommunicationsStatusViewModel(CommunicationsViewModel commViewModel, IBeginInvoke beginInvoke)
        {
            _beginInvoke = beginInvoke;
            CommunicationsViewModel = commViewModel;
        }

        private CommunicationsViewModel CommunicationsViewModel { get; }

        public ProgrammerConnectionStatus ProgrammerStatus
        {
            get => _programmerStatus;
            set
            {
                // The instrument getters, the signal strengths and the derived status all read
                // ProgrammerStatus, so a change here must notify each of them too.
                if (SetProperty(ref _programmerStatus, value))
                {
                    OnPropertyChanged(nameof(LeftInstrumentStatus));
                    OnPropertyChanged(nameof(LeftSignalStrength));
                    OnPropertyChanged(nameof(RightInstrumentStatus));
                    OnPropertyChanged(nameof(RightSignalStrength));
                    OnPropertyChanged(nameof(ProgrammerCommStatus));
                    OnPropertyChanged(nameof(ProgrammerDescription));
                }
            }
        }

        /// <summary>
        /// Order decides precedence: programmer Disconnected or Error wins first, then Connecting
        /// on either side beats a connected side. Example: left Connected and right Connecting
        /// gives Connecting; both sides null or Disconnected gives InstrumentDisconnected.
        /// </summary>
        public ProgrammerCommunicationStatus ProgrammerCommStatus
        {
            get
            {
                if (ProgrammerStatus == ProgrammerConnectionStatus.Disconnected)
                    return ProgrammerCommunicationStatus.NotConnected;
                if (ProgrammerStatus == ProgrammerConnectionStatus.Error)
                    return ProgrammerCommunicationStatus.Error;
                if (RightInstrumentStatus == InstrumentState.Connecting || LeftInstrumentStatus == InstrumentState.Connecting)
                    return ProgrammerCommunicationStatus.Connecting;
                if (RightInstrumentStatus == InstrumentState.Connected ||
                    RightInstrumentStatus == InstrumentState.Searching ||
                    RightInstrumentStatus == InstrumentState.Loading ||
                    RightInstrumentStatus == InstrumentState.FittingDispensingOnly ||
                    LeftInstrumentStatus == InstrumentState.Connected ||
                    LeftInstrumentStatus == InstrumentState.Searching ||
                    LeftInstrumentStatus == InstrumentState.Loading ||
                    LeftInstrumentStatus == InstrumentState.FittingDispensingOnly)
                    return ProgrammerCommunicationStatus.InstrumentConnected;
                return ProgrammerCommunicationStatus.InstrumentDisconnected;
            }
        }

        /// <summary>
        /// With no programmer model the result is empty; with no programmer information the user is
        /// asked to select one; a disconnected programmer that is neither the null programmer nor
        /// the remote one has its tooltip wrapped in a "please connect" format string; otherwise
        /// the tooltip is shown as is.
        /// </summary>
        private string GetDisplayableProgrammerStatus()
        {

            if(_currentProgrammerModel == null)
            {
                return string.Empty;
            }
            var programmerInformation = _currentProgrammerModel.ProgrammerInformation;
            var programmerConnectionStatus = CommunicationsViewModel.GetProgrammerStatus(programmerInformation);
            if (programmerInformation is null)
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ApplicationManager_cmdFit_ToolTip_PleaseSelectProgrammer);
            }
            if (programmerConnectionStatus == ProgrammerConnectionStatus.Disconnected && !_currentProgrammerModel.IsNullProgrammer && !_currentProgrammerModel.IsZenrovioRemoteFittingProgrammer)
            {
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ApplicationManager_cmdFit_ToolTip_PleaseConnectProgrammer), programmerInformation.ToolTip);
            }
            return programmerInformation.ToolTip;
        }

        public string ProgrammerDescription => GetDisplayableProgrammerStatus();
        public string? ProgrammerName => _currentProgrammerModel?.ProgrammerInformation.DisplayName;
        /// <summary>
        /// A remote fitting programmer never counts as wireless, even when its information reports
        /// IsWireless.
        /// </summary>
        public bool IsCurrentProgrammerWireless => (_currentProgrammerModel?.ProgrammerInformation.IsWireless ?? false) && !IsCurrentProgrammerRemote;
        public bool IsCurrentProgrammerRemote => _currentProgrammerModel?.IsZenrovioRemoteFittingProgrammer ?? false;

        public InstrumentState? LeftInstrumentStatus
        {
            get
            {
                // Stored state is shown only while the programmer is Connected. Example:
                // programmer Error with a stored Connected gives Disconnected, while a null side
                // still gives null.
                if (ProgrammerStatus == ProgrammerConnectionStatus.Connected || !_leftInstrumentStatus.HasValue)
                    return _leftInstrumentStatus;
                return InstrumentState.Disconnected;
            }
            set
            {
                // The description, signal strength and overall status are derived from this value,
                // so they are notified only when it actually changes.
                if (SetProperty(ref _leftInstrumentStatus, value))
                {
                    OnPropertyChanged(nameof(LeftInstrumentDescription));
                    OnPropertyChanged(nameof(LeftSignalStrength));
                    OnPropertyChanged(nameof(ProgrammerCommStatus));
                }
            }
        }

        public InstrumentState? RightInstrumentStatus
        {
            get
            {
                if (ProgrammerStatus == ProgrammerConnectionStatus.Connected || !_rightInstrumentStatus.HasValue)
                    return _rightInstrumentStatus;
                return InstrumentState.Disconnected;
            }
            set
            {
                if (SetProperty(ref _rightInstrumentStatus, value))
                {
                    OnPropertyChanged(nameof(RightInstrumentDescription));
                    OnPropertyChanged(nameof(RightSignalStrength));
                    OnPropertyChanged(nameof(ProgrammerCommStatus));
                }
            }
        }

        public string? RightInstrumentDescription => GetInstrumentDescription(Side.Right);

        public string? LeftInstrumentDescription => GetInstrumentDescription(Side.Left);

        /// <summary>
        /// Reads the masked status, so a side that is excluded yields null, and a disconnected
        /// programmer makes the side non-live and shows the disconnected text. Beyond that, the
        /// text comes from the side's discovery data only while a comm service exists, is not
        /// shutting down and status support is on.
        /// </summary>
        private string? GetInstrumentDescription(Side side)
        {
            var status = side == Side.Right ? RightInstrumentStatus : LeftInstrumentStatus;
            if (status == null)
                return null;

            var communicationService = CommunicationsViewModel.GetActiveCommService();

            if (communicationService != null && !communicationService.CommunicationsManager.IsShuttingDown
                && _supportsCommunicationStatus)
            {
                var device =
                    communicationService?.GetSideInterface<ISideConnectionServices>(side).FittingAidDiscoveryData;

                // The string keys named for the left instrument are used for both sides.
                if (device == null || !status.Value.IsLive())
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Toast_CommunicationsStatus_LeftInstrumentDescription_Disconnected);

                switch (device.DiscoveryStatus)
                {
                    case AidDiscoveryStatus.Uninitialized:
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Toast_CommunicationsStatus_LeftInstrumentDescription_Disconnected);
                    case AidDiscoveryStatus.Searching:
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Toast_CommunicationsStatus_LeftInstrumentDescription_Searching);
                    case AidDiscoveryStatus.Connecting:
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Communications_Status_Connecting);
                    case AidDiscoveryStatus.NotFound:
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Toast_CommunicationsStatus_LeftInstrumentDescription_NotFound);                        
                    case AidDiscoveryStatus.Found:
                        var humanReadableDeviceInformation = DeviceInformationHelper.GetDeviceInformation(device);
                        // Device information uses double spaces as separators; each piece is
                        // trimmed and placed on its own line. Example: "Model X  Serial 12 "
                        // becomes "Model X\r\nSerial 12".
                        var humanReadableDeviceInformationParts = humanReadableDeviceInformation.Split(new string[] { "  " }, StringSplitOptions.None);
                        return string.Join("\r\n", humanReadableDeviceInformationParts.Select(part => part.Trim()));
                    default:
                        return string.Empty;
                }
            }

            return string.Empty;
        }

        public int LeftSignalStrength
        {
            get
            {
                // Uses the masked status, so a disconnected programmer, an excluded side or a
                // connecting side all report 0 bars.
                if (LeftInstrumentStatus != null && LeftInstrumentStatus != InstrumentState.Connecting && LeftInstrumentStatus != InstrumentState.Disconnected)
                    return _leftSignalStrength;
                return 0;
            }
            // Written only through UpdateSignalStrength; SetProperty notifies only on a real
            // change of the stored value.
            private set => SetProperty(ref _leftSignalStrength, value);
        }

        public int RightSignalStrength
        {
            get
            {
                if (RightInstrumentStatus != null && RightInstrumentStatus != InstrumentState.Connecting && RightInstrumentStatus != InstrumentState.Disconnected)
                    return _rightSignalStrength;
                return 0;
            }
            private set => SetProperty(ref _rightSignalStrength, value);
        }

        /// <summary>
        /// For simulated, virtual and demo fitting types it returns before touching any state or
        /// subscribing to anything. It reads CommunicationsManager from the active comm service
        /// directly, so a service must be active when this is called.
        /// </summary>
        public void OnLiveFittingStarted(FittingSide side, IProgrammerModel programmerModel)
        {
            FittingType type= CommunicationsViewModel.GetActiveCommService().CommunicationsManager.FittingType;
            if (type == FittingType.ModelWithVirtualDevice 
                || type == FittingType.SimulatedModel 
                || type == FittingType.SimulatedProgrammer
                || type == FittingType.LocalDemo)
            {
                _supportsCommunicationStatus= false;
                return;
            }
            _supportsCommunicationStatus = true;

            ProgrammerStatus = CommunicationsViewModel.GetProgrammerStatus(programmerModel.ProgrammerInformation);

            // Sides left out of this fitting are cleared to null so state from an earlier fitting
            // does not show.
            if (!side.IsSideIncluded(FittingSide.Left))
            {
                LeftInstrumentStatus = null;
            }
            if (!side.IsSideIncluded(FittingSide.Right))
            {
                RightInstrumentStatus = null;
            }

            // Stored before the device loop so handlers and descriptions can reach the
            // programmer's information.
            _currentProgrammerModel = programmerModel;

            _currentProgrammerModel.DeviceModels.ForEach(d =>
            {
                // Devices on excluded sides are neither read nor subscribed, so their events never
                // reach this view model.
                if (!side.IsSideIncluded(d.Side))
                {
                    return;
                }
                if (d is IWirelessDeviceModel wd)
                {
                    // The current strength is applied before subscribing, so the bars have a value
                    // before the first change event.
                    UpdateSignalStrength(wd.Side, ConvertSignalStrengthToBars(wd.SignalStrength));
                    wd.SignalStrengthChanged += WirelessDeviceModelOnSignalStrengthChanged;
                }

                d.InstrumentStateChanged += DeviceModelOnInstrumentStateChanged;
                d.ScifStateChanged += DeviceModel_ScifStateChanged;

                switch (d.Side)
                {
                    case Side.Left:
                        LeftInstrumentStatus = d.State;
                        break;
                    case Side.Right:
                        RightInstrumentStatus = d.State;
                        break;
                    default:
                        break;
                }
            });

            // The programmer-derived properties have no setters, so their change notifications are
            // raised here explicitly.
            FireProgrammerPropertyChangedEvents();
        }

        /// <summary>
        /// Unsubscribes from every device of the current programmer, including those on sides that
        /// were never subscribed; removing a handler that was not added has no effect on a .NET
        /// event.
        /// </summary>
        public void OnFittingTerminated()
        {
            LeftInstrumentStatus = null;
            RightInstrumentStatus = null;
            if(_currentProgrammerModel != null)
            {
                _currentProgrammerModel.DeviceModels.ForEach(d =>
                {
                    if (d is IWirelessDeviceModel wd)
                        wd.SignalStrengthChanged -= WirelessDeviceModelOnSignalStrengthChanged;
                    d.InstrumentStateChanged -= DeviceModelOnInstrumentStateChanged;
                    d.ScifStateChanged -= DeviceModel_ScifStateChanged;
                });
                _currentProgrammerModel = null;
            }
            FireProgrammerPropertyChangedEvents();

            // Reset last, so a later OnLiveFittingStarted decides support again from its fitting
            // type.
            _supportsCommunicationStatus = false;
        }

        private void FireProgrammerPropertyChangedEvents()
        {
            OnPropertyChanged(nameof(ProgrammerDescription));
            OnPropertyChanged(nameof(ProgrammerName));
            OnPropertyChanged(nameof(IsCurrentProgrammerWireless));
            OnPropertyChanged(nameof(IsCurrentProgrammerRemote));
        }

        /// <summary>
        /// Updates arrive as a side and state pair; sides other than Left and Right are ignored.
        /// </summary>
        private void DeviceModelOnInstrumentStateChanged(object sender, (Side, InstrumentState) sideAndState)
        {

            // Switch to UI thread so XAML bindings work as expected.
            _beginInvoke.BeginInvoke(() =>
            {
                BasicLogManager
                    .GetLogger(GetType())
                    .Debug(string.Format(CultureInfo.InvariantCulture, "Ping - Updating instrument status icon: {0}, {1}", sideAndState.Item1, sideAndState.Item2), null);

                if (sideAndState.Item1 == Side.Left)
                {
                    LeftInstrumentStatus = sideAndState.Item2;
                }

                if (sideAndState.Item1 == Side.Right)
                {
                    RightInstrumentStatus = sideAndState.Item2;
                }
            });
        }

        private void WirelessDeviceModelOnSignalStrengthChanged(Side side, double signalStrength)
        {
            // Switch to UI thread so XAML bindings work as expected.
            _beginInvoke.BeginInvoke(() =>
            {
                UpdateSignalStrength(side, ConvertSignalStrengthToBars(signalStrength));
            });
        }

        /// <summary>
        /// SCIF changes only affect the description text, so just those two properties are
        /// notified, on the thread that raised the event.
        /// </summary>
        private void DeviceModel_ScifStateChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            OnPropertyChanged(nameof(RightInstrumentDescription));
            OnPropertyChanged(nameof(LeftInstrumentDescription));
        }

        /// <summary>
        /// Expects a strength normalised to the 0 to 1 range, split into numBars - 1 equal bands.
        /// With 4 bars each band is 1/3: 0.2 gives 1, 0.5 gives 2, 0.9 gives 3, and 1.0 or above
        /// falls through to 4. NaN or 0 and below give 0.
        /// </summary>
        private static int ConvertSignalStrengthToBars(double signalStrength, int numBars = 4)
        {
            //edge cases
            if (double.IsNaN(signalStrength))
            {
                return 0;
            }
            if (signalStrength <= 0)
            {
                return 0;
            }

            var units = 1.0 / (numBars - 1);
            for (int i = 1; i < numBars; i++)
            {
                if (signalStrength < i * units)
                    return i;
            }

            // If this point is reached, the signal should be the max.
            return numBars;
        }

        /// <summary>
        /// Sides other than Left and Right leave both strengths unchanged.
        /// </summary>
        private void UpdateSignalStrength(Side side, int bars)
        {
            if (side == Side.Left)
            {
                LeftSignalStrength = bars;
            }
            else if (side == Side.Right)
            {
                RightSignalStrength = bars;
            }
        }
    }
}
