/*
 * Keeps three bound lists of paired LE Audio accessories (streaming microphones, remote controls
 * and broadcast TV streamers) and rebuilds them from each hearing instrument's LE Audio device
 * service when its bonded or broadcast device list changes. Devices that the left and right
 * instruments report are merged by unique id into left/right pairs, and every list ends with an
 * empty slot whose command starts pairing. A rebuild that comes from a device event also records,
 * under an async lock, which sides have a new device and when. The pairing-mode overrides reset,
 * wait on and poll that status. The class also builds the adjustment view models for accessory
 * settings and moves its event subscriptions as instruments disconnect and reconnect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Nito.AsyncEx;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.LEAudioDevice;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using BroadcastAutoStartStopPosition = PRINOZO.VirtualFitting.Features.Accessories.LEAudio.BroadcastAutoStartStopPosition;
using Shared.Framework.MVVM;
namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews
{
	/// <summary>
	/// Handles the collection of LE Audio accessories on the Wireless Accessories sub-panel.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class LEAudioAccessoriesViewModel : AccessoriesViewModelBase
	{
		#region Fields
		/// <inheritdoc />
		protected override IBasicLog Log => _log;
		/// <summary>
		/// Backs the overridden Log property, so base-class logging goes to the same logger as this
		/// class.
		/// </summary>
		private readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(LEAudioAccessoriesViewModel));

		/// <summary>
		/// Accessory type given to the empty microphone slot. It does not match the TV streamer
		/// identifier string, so pairing a microphone skips the broadcast-inhibit steps in
		/// EnterPairingModeAsync and ExitPairingModeAsync.
		/// </summary>
		private const string MicrophoneAccessory = "Microphone";

		/// <summary>
		/// Length of the settling window after a side reports a pairing.
		/// DoPostPairingModeDelayAsync only waits out the rest of it: a pairing seen 3 s ago gives
		/// a wait of 10 − 3 = 7 s.
		/// </summary>
		private const int PostPairingDelayInSeconds = 10;

		/// <summary>
		/// Its can-execute predicate always returns false, so the remove button on simulated items
		/// stays disabled and the empty action never runs.
		/// </summary>
		private static readonly DelegateCommand _simulatedRemoveAccessoryCommand = new DelegateCommand(_ => { }, _ => false);

		/// <summary>
		/// Holds the microphone items. The lists are only changed while _collectionsLock is held,
		/// and readers reach them only through the IEnumerable properties below.
		/// </summary>
		private readonly ObservableCollectionEx<LEAudioAccessoryItemViewModel> _streamingMicAccessoryViewModels = new ObservableCollectionEx<LEAudioAccessoryItemViewModel>();
		private readonly ObservableCollectionEx<LEAudioAccessoryItemViewModel> _broadcastAccessoryViewModels = new ObservableCollectionEx<LEAudioAccessoryItemViewModel>();
		private readonly ObservableCollectionEx<LEAudioAccessoryItemViewModel> _remoteControlViewModels = new ObservableCollectionEx<LEAudioAccessoryItemViewModel>();
		/// <summary>
		/// One lock shared by all three collections and registered with WPF, so bindings and
		/// rebuilds exclude each other.
		/// </summary>
		private readonly object _collectionsLock = new object();
		/// <summary>
		/// Device service captured per side when its events were hooked. It is set to null after a
		/// disconnect, and the post-pairing delay then finds no service to listen to.
		/// </summary>
		private readonly Pair<ILEAudioDeviceService> _deviceServices = new Pair<ILEAudioDeviceService>();
		/// <summary>
		/// Per-side pairing result since the last reset. TrackDeviceListChanges sets it,
		/// ResetPairingStatusAsync clears it, and DoPostPairingModeDelayAsync and
		/// CheckForPairingResultsAsync read it.
		/// </summary>
		private readonly Pair<PairingStatus> _pairingStatusUpdated = new Pair<PairingStatus>(PairingStatus.UnPaired, PairingStatus.UnPaired);
		/// <summary>
		/// An AsyncLock so that synchronous event handlers (Lock) and async pairing code
		/// (LockAsync) can share it. It is not reentrant, so no code holding it may call a method
		/// that takes it again.
		/// </summary>
		private readonly AsyncLock _pairingStatusLock = new AsyncLock();

		/// <summary>
		/// Backs ApplePhoneCallStreamingEqualizerViewModel.
		/// </summary>
		private ProFit.Controls.General.WPF.BinauralOptionAdjustmentCompositeViewModel _phoneCallStreamingAttenuationViewModel;
		private ProFit.Controls.General.WPF.BinauralOptionAdjustmentCompositeViewModel _favoriteButtonViewModel;
		private ProFit.Controls.General.WPF.BinauralOptionAdjustmentCompositeViewModel _broadcastAccessoriesMicReduction;
		private ProFit.Controls.General.WPF.BinauralOptionAdjustmentCompositeViewModel _tvStreamerEqualizer;
		private ProFit.Controls.General.WPF.BinauralBooleanAdjustmentCompositeViewModel _broadcastAccessoriesAutoStartViewModel;
		private ProFit.Controls.General.WPF.BinauralOptionAdjustmentCompositeViewModel _micAccessoriesMicReduction;
		private ProFit.Controls.General.WPF.BinauralOptionAdjustmentCompositeViewModel _micAccessoriesEqualizer;
		private ProFit.Controls.General.WPF.BinauralOptionAdjustmentCompositeViewModel _otherAccessoriesMicReduction;
		private ProFit.Controls.General.WPF.BinauralOptionAdjustmentCompositeViewModel _otherAccessoriesEqualizer;

		/// <summary>
		/// Wrappers that present the auto start/stop enum adjustment as a boolean, one per side.
		/// They are disposed and replaced on every refresh and when the page is set inactive.
		/// </summary>
		private readonly Pair<WrappedBooleanFittingAdjustment<BroadcastAutoStartStopPosition>>
			_broadcastAutoStartStopBoolAdjustments = new Pair<WrappedBooleanFittingAdjustment<BroadcastAutoStartStopPosition>>();
		#endregion Fields

		#region Constructors
		/// <inheritdoc />
		[ImportingConstructor]
		public LEAudioAccessoriesViewModel(IFittingViewModelContext context, IUndoManager undoManager, IWasSideOriginallyLiveProvider wasSideOriginallyLiveProvider) 
			: base(context, undoManager, wasSideOriginallyLiveProvider)
		{
			// Sides whose virtual hearing aid exposes the LE Audio accessories feature, worked out
			// by testing that component on each instrument.
			FeatureSupportedSide = SupportedInstruments.GetTrueSide(fi => fi.VirtualHearingAid.IsComponentSupported<IAccessoriesLEAudioFeature>());
			NavigateToAudioStreamingCommand = ViewModelContext.NavigationServices.NavigateToAudioStreaming;
			NavigateToBluetoothCommunicationCommand = ViewModelContext.NavigationServices.NavigateToBluetoothCommunicationDialog;
			// GetNavigationCommand picks the pairing-instructions navigation command from the
			// navigation commands.
			ShowPairingInstructionsCommand = GetNavigationCommand(commands => commands.NavigateToLEAudioAccessoryPairingInstructions);

			// With synchronization enabled, WPF takes _collectionsLock whenever it reads these
			// collections. That lets rebuilds run on device-service event threads, as long as
			// every writer holds the same lock.
			BindingOperations.EnableCollectionSynchronization(_streamingMicAccessoryViewModels, _collectionsLock);
			BindingOperations.EnableCollectionSynchronization(_remoteControlViewModels, _collectionsLock);
			BindingOperations.EnableCollectionSynchronization(_broadcastAccessoryViewModels, _collectionsLock);
		}
		#endregion Constructors

		#region Accessory Display
		#region General
		/// <summary>
		/// Groups matching bonded devices from all feature-supported instruments by UniqueId, so
		/// each entry holds that device's left and right instances. Example: left reports id 7 and
		/// right reports ids 7 and 9. That gives two pairs: id 7 with both sides set, and id 9 with
		/// only Right set. A side that does not report a device stays null in its pair.
		/// </summary>
		private IReadOnlyList<IReadOnlyPair<IBondedDevice>> GetBondedDevicesPerSide(Func<IFittingInstrument, IReadOnlyList<IBondedDevice>> getAccessories, Func<IBondedDevice, bool> isMatchingDeviceType)
		{
			var uniqueDevices = new Dictionary<uint, IPair<IBondedDevice>>();
			foreach (var fi in FeatureSupportedInstruments)
			{
				// A null device list counts as empty. ToList iterates a separate list, so the loop
				// does not run over the service's own list.
				foreach (var dev in (getAccessories(fi) ?? Array.Empty<IBondedDevice>()).ToList())
				{
					if (isMatchingDeviceType(dev))
					{
						if (!uniqueDevices.TryGetValue(dev.UniqueId, out var bondedPair))
						{
							bondedPair = new Pair<IBondedDevice>();
							uniqueDevices[dev.UniqueId] = bondedPair;
						}

						// Stores the device under the reporting instrument's side. If one
						// instrument lists the same id twice, the later entry wins.
						bondedPair[fi.Side] = dev;
					}
				}
			}

			return uniqueDevices.Values.ToList();
		}
		#endregion General

		#region Microphones (streaming)
		/// <summary>
		/// A collection of LE Audio streaming microphones
		/// </summary>
		public IEnumerable<LEAudioAccessoryItemViewModel> StreamingMicAccessories => _streamingMicAccessoryViewModels;

		/// <summary>
		/// Feeds microphone items to addItem: two fixed simulated pairs in a simulated fitting that
		/// is available, otherwise one item per merged pair of RemoteMicrophone or MicrophonePod
		/// devices. The empty pairing slot always comes last.
		/// </summary>
		private void GetStreamingMicAccessories(Action<LEAudioAccessoryItemViewModel> addItem)
		{
			if (IsFittingSimulated)
			{
				if (IsAvailable)
				{
					addItem(new StreamingMicAccessoryViewModel(_simulatedRemoveAccessoryCommand,
						new Pair<IBondedDevice>(new SimulatedBondedDevice(BondedDeviceCategory.RemoteMicrophone, 0), new SimulatedBondedDevice(BondedDeviceCategory.RemoteMicrophone, 0))));
					addItem(new StreamingMicAccessoryViewModel(_simulatedRemoveAccessoryCommand,
						new Pair<IBondedDevice>(new SimulatedBondedDevice(BondedDeviceCategory.MicrophonePod, 1), new SimulatedBondedDevice(BondedDeviceCategory.MicrophonePod, 1))));
				}
			}
			else
			{
				// Starts true and is ANDed inside the accessor lambda for each instrument. Any
				// instrument without a service, or whose service cannot remove bonded devices,
				// turns it false. GetBondedDevicesPerSide returns a finished list before the loop
				// body runs, so the flag is final before any command is built.
				var supportsRemovingBondedDevices = true;
				foreach (var devicesPerSide in GetBondedDevicesPerSide(
							 fi =>
							 {
								 var deviceService = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
								 supportsRemovingBondedDevices &= deviceService?.SupportsRemovingBondedDevices ?? false;
								 return deviceService?.BondedDevices;
							 },
							 dev => dev.DeviceCategory == BondedDeviceCategory.RemoteMicrophone || dev.DeviceCategory == BondedDeviceCategory.MicrophonePod))
				{
					// Without removal support the item gets a null command and so offers no unpair
					// action. Otherwise the command unpairs this pair on both sides, subject to
					// CanPerformAccessoryPairingAndUnpairing.
					addItem(new StreamingMicAccessoryViewModel(supportsRemovingBondedDevices
						? new AsyncDelegateCommand(_ => UnpairBondedDevices(devicesPerSide), _ => CanPerformAccessoryPairingAndUnpairing)
						: null,
						devicesPerSide));
				}
			}

			// Trailing slot covering all supported sides; its command runs the base pairing flow
			// for the microphone type.
			addItem(new EmptyAccessoryItemViewModel(SupportedSide,
				MicrophoneAccessory,
				new AsyncDelegateCommand(AttemptToPairAccessory, _ => CanPerformAccessoryPairingAndUnpairing)));
		}
		#endregion Microphones (streaming)

		#region Broadcast Accessories
		/// <summary>
		/// A collection of LE Audio broadcast accessories
		/// </summary>
		public IEnumerable<LEAudioAccessoryItemViewModel> BroadcastAccessories => _broadcastAccessoryViewModels;

		/// <summary>
		/// Does the same by-UniqueId left/right merge as GetBondedDevicesPerSide, but keeps only
		/// broadcast devices whose DeviceIdentifier equals the requested identifier.
		/// </summary>
		private IReadOnlyList<IReadOnlyPair<IBroadcastDevice>> GetBroadcastDevicesPerSide(Func<IFittingInstrument, IReadOnlyList<IBroadcastDevice>> getAccessories, BroadcastDeviceIdentifier deviceIdentifier)
		{
			var uniqueDevices = new Dictionary<uint, IPair<IBroadcastDevice>>();
			foreach (var fi in FeatureSupportedInstruments)
			{
				foreach (var dev in (getAccessories(fi) ?? Array.Empty<IBroadcastDevice>()).ToList())
				{
					if (dev.DeviceIdentifier == deviceIdentifier)
					{
						if (!uniqueDevices.TryGetValue(dev.UniqueId, out var bondedPair))
						{
							bondedPair = new Pair<IBroadcastDevice>();
							uniqueDevices[dev.UniqueId] = bondedPair;
						}

						bondedPair[fi.Side] = dev;
					}
				}
			}

			return uniqueDevices.Values.ToList();
		}

		/// <summary>
		/// Builds TV streamer items the same way as the microphones. Every real item gets an unpair
		/// command here, with no removal-support check, followed by the empty pairing slot.
		/// </summary>
		private void GetBroadcastAccessories(Action<LEAudioAccessoryItemViewModel> addItem)
		{
			if (IsFittingSimulated)
			{
				if (IsAvailable)
				{
					addItem(new TvStreamerAccessoryViewModel(_simulatedRemoveAccessoryCommand,
						new Pair<IBroadcastDevice>(new SimulatedTvStreamerDevice(), new SimulatedTvStreamerDevice())));
				}
			}
			else
			{
				foreach (var devicesPerSide in GetBroadcastDevicesPerSide(
							 fi => fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>()?.BroadcastDevices,
							 BroadcastDeviceIdentifier.ZenrovioTVStreamer))
				{
					addItem(new TvStreamerAccessoryViewModel(new AsyncDelegateCommand(_ => UnpairBroadcastDevices(devicesPerSide), obj => CanPerformAccessoryPairingAndUnpairing),
						devicesPerSide));
				}
			}

			// The slot's accessory type is the identifier's ToString text, which the pairing-mode
			// overrides compare without regard to case.
			addItem(new EmptyAccessoryItemViewModel(SupportedSide, BroadcastDeviceIdentifier.ZenrovioTVStreamer.ToString(),
				new AsyncDelegateCommand(AttemptToPairAccessory, obj => CanPerformAccessoryPairingAndUnpairing)));
		}
		#endregion Broadcast Accessories

		#region Unpairing a Bonded Device
		/// <summary>
		/// Asks for confirmation, then removes the broadcast device from each side's device service
		/// at the same time. The busy cursor stays on for the whole method, dialog included, and is
		/// reset when the using scope ends.
		/// </summary>
		private async Task UnpairBroadcastDevices(IReadOnlyPair<IBroadcastDevice> bondedDevices)
		{
			using var _ = ApplicationCursorManager.SetDisposableCursor(CursorType.Busy);

			try
			{
				if (SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.Common_UnpairDeviceAreYouSure),
					    UITranslator.GetString(ProFitStringKeys.Common_UnpairDeviceTitle), MessageBoxButtons.OKCancel,
						CustomMessageBoxIcon.Question, string.Empty, null)
					.Equals(CustomMessageBoxResult.OK))
				{
					var tasks = new List<Task>();
					foreach (var fi in FeatureSupportedInstruments)
					{
						// Picks this instrument's half of the pair. Sides without a device or
						// without a service are skipped, so a one-sided device is removed only
						// where it exists.
						var dev = fi.Side == Side.Left ? bondedDevices.Left : bondedDevices.Right;
						var deviceService = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
						if (deviceService != null && dev != null)
						{
							tasks.Add(deviceService.RemoveBroadcastDeviceAsync(dev));
						}
					}

					// Waits for all removals. If any removal fails, the exception comes out here
					// and the catch below logs it, so the command never faults.
					await Task.WhenAll(tasks).ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				_log.Info("Error attempting to remove broadcast device", e);
			}
		}
		#endregion Broadcast Accessories

		#region Remote Controls
		/// <summary>
		/// A collection of LE Audio remote accessories
		/// </summary>
		public IEnumerable<LEAudioAccessoryItemViewModel> RemoteControls => _remoteControlViewModels;

		/// <summary>Determines whether [is remote control paired].</summary>
		/// <returns><c>true</c> if paired; <c>false</c> otherwise.</returns>
		public override bool IsRemoteControlPaired => RemoteControls.Any(r => r.IsPairedSlot);

		/// <summary>
		/// Builds remote control items from bonded devices in the RemoteControl category, with the
		/// same removal-support rule and trailing empty slot as the microphones.
		/// </summary>
		private void GetRemoteControls(Action<LEAudioAccessoryItemViewModel> addItem)
		{
			if (IsFittingSimulated)
			{
				if (IsAvailable)
				{
					addItem(new RemoteControlAccessoryItemViewModel(_simulatedRemoveAccessoryCommand,
						new Pair<IBondedDevice>(new SimulatedBondedDevice(BondedDeviceCategory.RemoteControl, 0), new SimulatedBondedDevice(BondedDeviceCategory.RemoteControl, 0))));
				}
			}
			else
			{
				var supportsRemovingBondedDevices = true;
				foreach (var devicesPerSide in GetBondedDevicesPerSide(
							 fi =>
							 {
								 var deviceService = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
								 supportsRemovingBondedDevices &= deviceService?.SupportsRemovingBondedDevices ?? false;
								 return deviceService?.BondedDevices;
							 },
							 d => d.DeviceCategory == BondedDeviceCategory.RemoteControl))
				{
					addItem(new RemoteControlAccessoryItemViewModel(supportsRemovingBondedDevices
							? new AsyncDelegateCommand(_ =>
									UnpairBondedDevices(devicesPerSide), _ => CanPerformAccessoryPairingAndUnpairing)
							: null, devicesPerSide));
				}
			}

			addItem(new EmptyAccessoryItemViewModel(SupportedSide, BondedDeviceCategory.RemoteControl.ToString(),
				new AsyncDelegateCommand(AttemptToPairAccessory, _ => CanPerformAccessoryPairingAndUnpairing)));
		}
		#endregion Remote Controls

		#region Unpairing a Bonded Device
		/// <summary>
		/// Same confirm-and-remove flow as UnpairBroadcastDevices, but bonded devices are removed
		/// through the service by their ListIndex, not by the device object.
		/// </summary>
		private async Task UnpairBondedDevices(IReadOnlyPair<IBondedDevice> bondedDevices)
		{
			using var _ = ApplicationCursorManager.SetDisposableCursor(CursorType.Busy);

			try
			{
				if (SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.Common_UnpairDeviceAreYouSure),
					    UITranslator.GetString(ProFitStringKeys.Common_UnpairDeviceTitle), MessageBoxButtons.OKCancel,
						CustomMessageBoxIcon.Question, string.Empty, null)
					.Equals(CustomMessageBoxResult.OK))
				{
					var tasks = new List<Task>();
					foreach (var fi in FeatureSupportedInstruments)
					{
						var accessory = fi.Side == Side.Left ? bondedDevices.Left : bondedDevices.Right;
						var deviceService = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
						if (deviceService != null && accessory != null)
						{
							tasks.Add(deviceService.RemoveBondedDeviceAsync(accessory.ListIndex));
						}
					}

					await Task.WhenAll(tasks).ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				_log.Info("Error attempting to remove broadcast device", e);
			}
		}
		#endregion Remote Controls

		#region Tracking Device List Changes
		/// <summary>
		/// Compares one list before and after a rebuild. Items that left are tracked as deleted;
		/// items that are new set the pairing status and are tracked as paired. Membership uses
		/// Contains on the item view models. The empty slot is in both lists, so it is never
		/// reported unless the item view models' equality treats the rebuilt slot as different.
		/// </summary>
		private void TrackDeviceListChanges(IEnumerable<LEAudioAccessoryItemViewModel> oldList, IEnumerable<LEAudioAccessoryItemViewModel> newList, DateTimeOffset notificationTime)
		{
			foreach (var oldDevice in oldList)
			{
				if (!newList.Contains(oldDevice))
				{
					TrackData.TrackLEAudioAccessoryDeleted(oldDevice.Side.ToString(), oldDevice.AccessoryTypeForDataTracking);
				}
			}

			//Also handles pairing of devices that are already bonded to the hearing instruments
			using (_pairingStatusLock.Lock())
			{
				foreach (var newDevice in newList)
				{
					if (!oldList.Contains(newDevice))
					{
						// A side is marked paired when the new item is paired there, or when that
						// side is not part of the fitting. A one-sided fitting can therefore
						// succeed on its single side. The time is the one captured when the
						// rebuild started.
						if (newDevice.IsLeftPaired || !SupportedSide.IsSideIncluded(FittingSide.Left))
						{
							_pairingStatusUpdated[Side.Left] = new PairingStatus(true, notificationTime);
						}
						if (newDevice.IsRightPaired || !SupportedSide.IsSideIncluded(FittingSide.Right))
						{
							_pairingStatusUpdated[Side.Right] = new PairingStatus(true, notificationTime);
						}

						TrackData.TrackLEAudioAccessoryPaired(newDevice.Side.ToString(), newDevice.AccessoryTypeForDataTracking);
					}
				}
			}
		}
		#endregion Tracking Device List Changes
		#endregion Accessory Display

		#region Initialization
		/// <summary>
		/// Bonded list changed: rebuild the microphone and remote control lists and record pairing
		/// changes.
		/// </summary>
		private void DeviceServiceOnBLEBondedDevicesChanged(object sender, EventArgs e)
		{
			PopulateDeviceLists(true, false, true);
		}

		/// <summary>
		/// Broadcast list changed: rebuild only the TV streamer list.
		/// </summary>
		private void DeviceServiceOnBroadcastDevicesChanged(object sender, EventArgs e)
		{
			PopulateDeviceLists(false, true, true);
		}

		/// <summary>
		/// For each requested group it copies the old items, then clears and refills the collection
		/// while holding the pairing lock and then the collection lock, with notifications
		/// suppressed. Every block takes the locks in the same order. The diff runs after both
		/// locks are released, because TrackDeviceListChanges takes the pairing lock itself.
		/// Initial loads pass false, so devices already bonded when the page opens are neither
		/// tracked nor counted as new pairings.
		/// </summary>
		private void PopulateDeviceLists(bool bondedDevices, bool broadcastDevices, bool isEventNotification)
		{
			// One timestamp for every list rebuilt in this call, so all sides paired by one event
			// share the same pairing time.
			var notificationTime = DateTimeOffset.Now;

			if (bondedDevices)
			{
				var oldStreamingMicrophoneAccessories = new List<LEAudioAccessoryItemViewModel>();
				using (_pairingStatusLock.Lock())
				{
					_streamingMicAccessoryViewModels.SupressNotification = true;
					lock (_collectionsLock)
					{
						oldStreamingMicrophoneAccessories.AddRange(_streamingMicAccessoryViewModels);
						_streamingMicAccessoryViewModels.Clear();
						GetStreamingMicAccessories(_streamingMicAccessoryViewModels.Add);
					}
				}

				_streamingMicAccessoryViewModels.SupressNotification = false;
				if (isEventNotification)
				{
					TrackDeviceListChanges(oldStreamingMicrophoneAccessories, StreamingMicAccessories, notificationTime);
				}

				var oldRemoteControls = new List<LEAudioAccessoryItemViewModel>();
				using (_pairingStatusLock.Lock())
				{
					_remoteControlViewModels.SupressNotification = true;
					lock (_collectionsLock)
					{
						oldRemoteControls.AddRange(_remoteControlViewModels);
						_remoteControlViewModels.Clear();
						GetRemoteControls(_remoteControlViewModels.Add);
					}
				}

				_remoteControlViewModels.SupressNotification = false;
				if (isEventNotification)
				{
					TrackDeviceListChanges(oldRemoteControls, RemoteControls, notificationTime);
				}
			}

			if (broadcastDevices)
			{
				var oldBroadcastAccessories = new List<LEAudioAccessoryItemViewModel>();
				using (_pairingStatusLock.Lock())
				{
					_broadcastAccessoryViewModels.SupressNotification = true;
					lock (_collectionsLock)
					{
						oldBroadcastAccessories.AddRange(_broadcastAccessoryViewModels);
						_broadcastAccessoryViewModels.Clear();
						GetBroadcastAccessories(_broadcastAccessoryViewModels.Add);
					}
				}

				_broadcastAccessoryViewModels.SupressNotification = false;
				if (isEventNotification)
				{
					TrackDeviceListChanges(oldBroadcastAccessories, BroadcastAccessories, notificationTime);
				}
			}
		}

		/// <inheritdoc />
		protected override void  InitializeAccessoriesAndSubscribeToEvents()
		{
			// In a live fitting, stores each instrument's device service and hooks its list events
			// and connection status. In a simulated fitting it only fills the simulated lists.
			foreach (var fi in FeatureSupportedInstruments)
			{
				if (!IsFittingSimulated)
				{
					var deviceService = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
					if (deviceService != null)
					{
						_deviceServices[fi.Side] = deviceService;
						deviceService.BondedDevicesChanged += DeviceServiceOnBLEBondedDevicesChanged;
						deviceService.BroadcastDevicesChanged += DeviceServiceOnBroadcastDevicesChanged;

						fi.InstrumentConnectionStatusChanged += FittingInstrumentOnInstrumentConnectionStatusChanged;
					}
				}

				// Sits inside the loop, so the lists are rebuilt once per feature-supported
				// instrument. The last pass sees every instrument hooked so far.
				PopulateDeviceLists(true, true, false);
			}
		}

		/// <summary>
		/// async void event handler: any exception escaping it would go to the synchronization
		/// context, which is why the reinitialization awaits are wrapped in try/catch.
		/// </summary>
		private async void FittingInstrumentOnInstrumentConnectionStatusChanged(object sender, InstrumentConnectionStatusEventArgs e)
		{
			if (sender is IFittingInstrument fi)
			{
				var deviceService = _deviceServices[fi.Side];
				//in the event of a disconnect (outside of RP process), the device service won't reinitialize when the session is reinitialized
				//the event handlers are removed, so the registry won't update after initial querying, which is the behavior we're trying to mitigate here
				if (e.OldStatus == InstrumentConnectionStatus.Connected && e.NewStatus != InstrumentConnectionStatus.Connected && deviceService != null)
				{
					deviceService.BondedDevicesChanged -= DeviceServiceOnBLEBondedDevicesChanged;
					deviceService.BroadcastDevicesChanged -= DeviceServiceOnBroadcastDevicesChanged;
					_deviceServices[fi.Side] = null;
				}
				else if (e.OldStatus != InstrumentConnectionStatus.Connected && e.NewStatus == InstrumentConnectionStatus.Connected)
				{
					// After reconnecting, the service is looked up again because the instrument
					// may hand back a different instance. Its lists are reloaded and list-change
					// events are subscribed again, so the rebuild handlers fire once more.
					deviceService = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
					if (deviceService != null)
					{
						_deviceServices[fi.Side] = deviceService;
						deviceService.BondedDevicesChanged += DeviceServiceOnBLEBondedDevicesChanged;
						deviceService.BroadcastDevicesChanged += DeviceServiceOnBroadcastDevicesChanged;

						try
						{
							await deviceService.InitializeDeviceListsAsync(true, true).ConfigureAwait(false);
							await deviceService.SubscribeToListChangedEventsAsync().ConfigureAwait(false);
						}
						catch (Exception ex)
						{
							_log.Error("Error reinitializing LE Audio device service", ex);
						}
					}
				}
			}
		}
		#endregion Initialization

		#region Listening
		/// <inheritdoc />
		protected override void UnsubscribeFromAccessoriesEvents()
		{
			// Looks each service up again rather than using _deviceServices, then removes both
			// list handlers and the connection-status handler. Instruments without a service keep
			// no handlers here.
			foreach (var fi in FeatureSupportedInstruments)
			{
				if (!IsFittingSimulated)
				{
					var deviceService = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
					if (deviceService != null)
					{
						deviceService.BondedDevicesChanged -= DeviceServiceOnBLEBondedDevicesChanged;
						deviceService.BroadcastDevicesChanged -= DeviceServiceOnBroadcastDevicesChanged;
						fi.InstrumentConnectionStatusChanged -=
							FittingInstrumentOnInstrumentConnectionStatusChanged;
					}
				}
			}
		}
		#endregion Listening

		#region Adjustments
		/// <inheritdoc />
		protected override void OnUndoStackChanged()
		{
			// After undo or redo the adjustment view models are rebuilt, so they show the restored
			// values.
			RefreshAdjustmentViewModels();
		}

		#region Pairing
		private async Task ResetPairingStatusAsync()
		{
			// Waits for the lock asynchronously so it can run while an event-driven rebuild holds
			// it.
			using var _ = await _pairingStatusLock.LockAsync();
			_pairingStatusUpdated[Side.Left] = PairingStatus.UnPaired;
			_pairingStatusUpdated[Side.Right] = PairingStatus.UnPaired;
		}

		/// <inheritdoc />
		protected override async Task EnterPairingModeAsync(string accessoryType)
		{
			// The status reset is started together with the device tasks, not before them, and all
			// of them are awaited together at the end.
			var tasks = new List<Task> { ResetPairingStatusAsync() };

			// Only the TV streamer lifts broadcast inhibit while pairing; the accessory type is
			// matched case-insensitively against the identifier's text.
			if (string.Equals(accessoryType, BroadcastDeviceIdentifier.ZenrovioTVStreamer.ToString(), StringComparison.InvariantCultureIgnoreCase))
			{
				foreach (var fi in FeatureSupportedInstruments)
				{
					tasks.Add(fi.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(new TaskSetInhibitBroadcastState(fi.Side, false)));
				}
			}

			foreach (var fi in FeatureSupportedInstruments)
			{
				// Each instrument's scatternet is enabled for the pairing session.
				tasks.Add(fi.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(new TaskSetScatternetState(fi.Side, PRINOZO.FCP.Programmers.Connection.Gatt.ScatternetState.Enabled)));
			}

			await Task.WhenAll(tasks).ConfigureAwait(false);
		}

		/// <inheritdoc />
		protected override async Task ExitPairingModeAsync(string accessoryType)
		{
			var tasks = new List<Task>();
			foreach (var fi in FeatureSupportedInstruments)
			{
				tasks.Add(fi.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(new TaskSetScatternetState(fi.Side, PRINOZO.FCP.Programmers.Connection.Gatt.ScatternetState.Disabled)));
			}

			if (string.Equals(accessoryType, BroadcastDeviceIdentifier.ZenrovioTVStreamer.ToString(), StringComparison.InvariantCultureIgnoreCase))
			{
				foreach (var fi in FeatureSupportedInstruments)
				{
					tasks.Add(fi.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(new TaskSetInhibitBroadcastState(fi.Side, true)));
				}
			}

			await Task.WhenAll(tasks).ConfigureAwait(false);
		}

		/// <inheritdoc />
		protected override async Task DoPostPairingModeDelayAsync(DateTimeOffset? lastPairedAccessoryTimestamp, CancellationToken cancellationToken)
		{
			// Runs the same wait for each instrument in parallel. A side already marked paired
			// waits out what is left of the settling window. A side not yet paired waits up to 5 s
			// for its bonded list to change, and if it does, waits the full window afterwards.
			await FeatureSupportedInstruments.ConvertInParallelAsync(async (fi, side) =>
			{
				// If the side is disconnected this is null, so no change event can arrive and the
				// unpaired branch simply waits out its 5 s timeout.
				var deviceService = _deviceServices[fi.Side];
				// A local event per instrument, set by the handler below when that instrument's
				// bonded list changes.
				var bondedDeviceListChangedEvent = new AsyncManualResetEvent();

				void DeviceService_BondedDevicesChanged(object sender, EventArgs e)
				{
					bondedDeviceListChangedEvent.Set();
				}

				try
				{
					if (deviceService != null)
					{
						deviceService.BondedDevicesChanged += DeviceService_BondedDevicesChanged;
					}

					var pairingData = PairingStatus.UnPaired;

					// Reads the status for the side that ConvertInParallelAsync passes in; a
					// caller cancellation while waiting for the lock ends the delay.
					using (await _pairingStatusLock.LockAsync(cancellationToken).ConfigureAwait(false))
					{
						pairingData = _pairingStatusUpdated[side];
					}

					// An unpaired side, or a status without a time, goes to the else branch.
					if (pairingData.IsPaired && pairingData.PairingTime != null)
					{
						// Both values are DateTimeOffset, so the subtraction compares absolute
						// instants even though the stored time came from DateTimeOffset.Now.
						var timeSincePairing = DateTimeOffset.UtcNow - pairingData.PairingTime.Value;
						// A negative gap (a clock step) or a gap of 10 s or more skips the wait
						// entirely.
						if (timeSincePairing.TotalSeconds >= 0 && timeSincePairing.TotalSeconds < PostPairingDelayInSeconds)
						{
							await fi.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(
								new TaskSetScatternetState(fi.Side, PRINOZO.FCP.Programmers.Connection.Gatt.ScatternetState.ConnectionAttempts)).ConfigureAwait(false);
							//Adding a delay here to allow the hearing instruments time to connect to the accessory and download the bonded device list
							await Task.Delay(TimeSpan.FromSeconds(PostPairingDelayInSeconds) - timeSincePairing, cancellationToken).ConfigureAwait(false);
						}
					}
					else
					{
						// Connection attempts are switched on before waiting, so the instrument
						// can reach the new accessory.
						await fi.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(new TaskSetScatternetState(fi.Side, PRINOZO.FCP.Programmers.Connection.Gatt.ScatternetState.ConnectionAttempts)).ConfigureAwait(false);
						using var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
						// The wait and the 5 s delay share a linked token, so whichever loses is
						// cancelled at 621. A caller cancellation also stops both.
						var bondedDevicesEvent = bondedDeviceListChangedEvent.WaitAsync(linkedToken.Token);
						var admissionTask = await Task.WhenAny(Task.Delay(TimeSpan.FromSeconds(5), linkedToken.Token), bondedDevicesEvent).ConfigureAwait(false);
						linkedToken.Cancel();
						if (admissionTask == bondedDevicesEvent)
						{
							//Give instruments time to exchange list data with LE Audio accessory
							await Task.Delay(TimeSpan.FromSeconds(PostPairingDelayInSeconds), cancellationToken).ConfigureAwait(false);
						}
					}
				}
				finally
				{
					// Removes the local handler in every case, cancellation included, so later
					// list changes do not set a finished event.
					if (deviceService != null)
					{
						deviceService.BondedDevicesChanged -= DeviceService_BondedDevicesChanged;
					}
				}

				// The value is discarded; ConvertInParallelAsync needs the lambda to return one.
				return true;
			});
		}

		/// <inheritdoc />
		protected override async Task<DateTimeOffset?> CheckForPairingResultsAsync(string accessoryTypeString, CancellationTokenSource cancellationTokenSource)
		{
			// Polls every 500 ms for up to 60 s, so at most about 120 checks.
			const double maxWaitTimeMs = 60000;

			var currentTime = DateTime.Now;
			var maxTime = currentTime + TimeSpan.FromMilliseconds(maxWaitTimeMs);

			DateTimeOffset? lastSuccessfulPairingTime = null;

			do
			{
				_log.Debug("Waiting for " + accessoryTypeString + " pairing...");

				using (await _pairingStatusLock.LockAsync().ConfigureAwait(false))
				{
					DateTimeOffset? lastPairedTime = null;
					var pairingSuccessful = true;
					// If SupportedSide has no sides, pairingSuccessful stays true and the method
					// returns null on the first check.
					foreach (var side in SupportedSide.GetSingleSideIterator())
					{
						var statusUpdate = _pairingStatusUpdated[side];
						pairingSuccessful &= statusUpdate.IsPaired;
						if (statusUpdate.IsPaired)
						{
							// Keeps the latest pairing time among the paired sides. Example: left
							// paired 2 s in and right 5 s in gives right's time. A nullable
							// comparison with null is false, so a null time never replaces a set
							// one.
							if (lastPairedTime == null)
							{
								lastPairedTime = statusUpdate.PairingTime;
							}
							else if(lastPairedTime < statusUpdate.PairingTime)
							{
								lastPairedTime = statusUpdate.PairingTime;
							}
						}
					}
					
					// Cancelling the shared source tells the caller's other waits that pairing
					// finished, and it also ends the loop condition.
					if (pairingSuccessful)
					{
						//Pairing was successful on all instruments
						cancellationTokenSource.Cancel();

						return lastPairedTime;
					}
				}

				// If the caller cancels during this wait, Task.Delay throws TaskCanceledException
				// instead of leaving the loop.
				await Task.Delay(500, cancellationTokenSource.Token).ConfigureAwait(false);
			} while (DateTime.Now < maxTime && !cancellationTokenSource.IsCancellationRequested);

			// Reached after the 60 s timeout, or after cancellation between polls. Only the
			// timeout case builds a failure message.
			if (!cancellationTokenSource.IsCancellationRequested)
			{
				var failedSide = FittingSide.None;

				using (await _pairingStatusLock.LockAsync().ConfigureAwait(false))
				{
					foreach (var side in SupportedSide.GetSingleSideIterator())
					{
						if (!_pairingStatusUpdated[side].IsPaired)
						{
							//Pairing was unsuccessful on at least one instrument
							failedSide = failedSide.AddSide(side);
						}
						else
						{
							// Ends with the time of the last paired side in iteration order, so a
							// partial success still returns a timestamp; it is null when no side
							// paired.
							lastSuccessfulPairingTime = _pairingStatusUpdated[side].PairingTime;
						}
					}
				}

				_log.Info($"{failedSide} {accessoryTypeString} pairing failed.");
				// The failed-side mask holds every side that did not pair, so the message can name
				// one or both sides.
				DisplayMessageOnPairingFailure(failedSide, accessoryTypeString);
			}

			return lastSuccessfulPairingTime;
		}

		/// <summary>
		/// Immutable per-side record of whether a new device appeared and when. Stored in a Pair
		/// and replaced, never changed in place.
		/// </summary>
		private readonly struct PairingStatus
		{
			public PairingStatus(bool isPaired, DateTimeOffset? pairingTime)
			{
				IsPaired = isPaired;
				PairingTime = pairingTime;
			}

			public bool IsPaired { get; }
			public DateTimeOffset? PairingTime { get; }

			/// <summary>
			/// The value used when tracking is reset: not paired, no time.
			/// </summary>
			public static readonly PairingStatus UnPaired = new PairingStatus(false, null);
		}

		/// <summary>
		/// Fixed device for simulated fittings. UniqueId is never set, and these items bypass the
		/// by-id merge.
		/// </summary>
		private class SimulatedBondedDevice : IBondedDevice
		{
			public SimulatedBondedDevice(BondedDeviceCategory category, int listIndex)
			{
				DeviceCategory = category;
				ListIndex = listIndex;
			}

			public uint UniqueId { get; }
			public int ListIndex { get; }
			public BondedDeviceCategory DeviceCategory { get; }
		}

		/// <summary>
		/// Simulated TV streamer that reports only the TV streamer identifier; every other property
		/// keeps its default.
		/// </summary>
		private class SimulatedTvStreamerDevice : IBroadcastDevice
		{
			public SimulatedTvStreamerDevice()
			{
				DeviceIdentifier = BroadcastDeviceIdentifier.ZenrovioTVStreamer;
			}

			public uint UniqueId { get; }
			public int BroadcastListIndex { get; }
			public BroadcastDeviceIdentifier DeviceIdentifier { get; }
			public int VendorId { get; }
			public int ProductId { get; }
			public int ProductVersion { get; }
		}
		#endregion Pairing

		/// <inheritdoc />
		protected override void RefreshAdjustmentViewModels()
		{
			// Base adjustments are refreshed first. Each line below then hands the current
			// composite, a factory and a per-instrument info getter to RefreshAdjustmentViewModel
			// and stores the result in the bound property.
			base.RefreshAdjustmentViewModels();

			FavoriteButtonViewModel = RefreshAdjustmentViewModel(FavoriteButtonViewModel,
			    new VisibilityEnabledOptionAdjustmentViewModelFactory<FavoriteButtonAction> { AreBinauralDifferencesSupported = true },
			    GetFavoriteButtonAdjustment);

			ApplePhoneCallStreamingEqualizerViewModel = RefreshAdjustmentViewModel(ApplePhoneCallStreamingEqualizerViewModel,
				new VisibilityEnabledOptionAdjustmentViewModelFactory<AccessoryEqualizerPosition> { AreBinauralDifferencesSupported = true },
				GetPhoneCallStreamingEqualizerAdjustment);

			BroadcastAccessoriesMicReduction = RefreshAdjustmentViewModel(BroadcastAccessoriesMicReduction,
			    new VisibilityEnabledOptionAdjustmentViewModelFactory<MicrophoneLevel> { AreBinauralDifferencesSupported = true },
			    GetBroadcastAccessoriesMicReductionAdjustment);

			TvStreamerEqualizer = RefreshAdjustmentViewModel(TvStreamerEqualizer,
			    new VisibilityEnabledOptionAdjustmentViewModelFactory<AccessoryEqualizerPosition> { AreBinauralDifferencesSupported = true },
			    GetTvStreamerEqualizerAdjustment);

			// The boolean factory is used here because GetBroadcastAccessoriesAutoStartAdjustment
			// wraps the enum adjustment as a boolean.
			BroadcastAccessoriesAutoStartViewModel = RefreshAdjustmentViewModel(BroadcastAccessoriesAutoStartViewModel,
			    new BooleanAdjustmentViewModelFactory(), GetBroadcastAccessoriesAutoStartAdjustment);

			MicAccessoriesMicReduction = RefreshAdjustmentViewModel(MicAccessoriesMicReduction,
			    new VisibilityEnabledOptionAdjustmentViewModelFactory<MicrophoneLevel> { AreBinauralDifferencesSupported = true },
			    GetMicAccessoriesMicReductionAdjustment);

			MicAccessoriesEqualizer = RefreshAdjustmentViewModel(MicAccessoriesEqualizer,
			    new VisibilityEnabledOptionAdjustmentViewModelFactory<AccessoryEqualizerPosition> { AreBinauralDifferencesSupported = true },
			    GetMicAccessoriesEqualizerAdjustment);

			OtherAccessoriesMicReduction = RefreshAdjustmentViewModel(OtherAccessoriesMicReduction,
				new VisibilityEnabledOptionAdjustmentViewModelFactory<MicrophoneLevel> { AreBinauralDifferencesSupported = true },
				GetOtherAccessoriesMicReductionAdjustment);

			OtherAccessoriesEqualizer = RefreshAdjustmentViewModel(OtherAccessoriesEqualizer,
				new VisibilityEnabledOptionAdjustmentViewModelFactory<AccessoryEqualizerPosition> { AreBinauralDifferencesSupported = true },
				GetOtherAccessoriesEqualizerAdjustment);
		}

		private AdjustmentInfo<PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction> GetFavoriteButtonAdjustment(IFittingInstrument fi)
		{
			// If the instrument has no virtual hearing aid or no LE Audio feature, the adjustment
			// passed here is null. The undo text uses the base text, and the session-notes label
			// joins two string keys.
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				fi.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>()
					?.FavoriteButtonActionAdjustment,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Common_Adjustment), false,
					UndoTextTypeOption.UseBaseText),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
					SessionNotesAdjustment.FavoriteButtonAction,
					CreateAdjustmentString(ProFitStringKeys.Fitting_AccessoriesConfigFavoriteButtonAction_Label, ProFitStringKeys.Fitting_FrequencyGainDialog_AccessoriesPowerupFrequency_ColumnHeader_BasicTarget)));
		}

		private AdjustmentInfo<PRINOZO.VirtualFitting.Features.Accessories.AccessoryEqualizerPosition>
			GetPhoneCallStreamingEqualizerAdjustment(IFittingInstrument fi)
		{
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				fi.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>()?
					.PhoneStreamingEqualizerAdjustment,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Common_Adjustment), false,
					UndoTextTypeOption.UseBaseText),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
					SessionNotesAdjustment.AccessoryEqualizerPosition,
					CreateAdjustmentString(ProFitStringKeys.Fitting_AccessoriesPhoneCallStreaming_Title, ProFitStringKeys.Fitting_FrequencyGainDialog_EqualizationAudioStreaming_Chart_Header)));
		}

		private AdjustmentInfo<PRINOZO.VirtualFitting.Features.Accessories.MicrophoneLevel>
			GetBroadcastAccessoriesMicReductionAdjustment(IFittingInstrument fi)
		{
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				fi.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>()?
					.BroadcastMicrophoneAttenuationLevelAdjustment,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Common_Adjustment), false,
					UndoTextTypeOption.UseBaseText),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
					SessionNotesAdjustment.AccessoryEqualizerPosition,
					CreateAdjustmentString(ProFitStringKeys.Fitting_AccessoriesConfigSectionBroadcast_Title, ProFitStringKeys.Fitting_FrequencyGainDialog_AccessoriesMicReduction_ColumnHeader_BasicTarget)));
		}

		private AdjustmentInfo<PRINOZO.VirtualFitting.Features.Accessories.AccessoryEqualizerPosition>
			GetTvStreamerEqualizerAdjustment(IFittingInstrument fi)
		{
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				fi.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>()?
					.TVStreamerEqualizerAdjustment,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Common_Adjustment), false,
					UndoTextTypeOption.UseBaseText),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
					SessionNotesAdjustment.AccessoryEqualizerPosition,
					CreateAdjustmentString(ProFitStringKeys.Fitting_AccessoriesConfigSectionBroadcast_Title, ProFitStringKeys.Fitting_AccessoriesConfigSectionBroadcast_Equalizer_ColumnHeader)));
		}

		private AdjustmentInfo<bool> GetBroadcastAccessoriesAutoStartAdjustment(IFittingInstrument fi)
		{
			// The previous wrapper for this side is disposed before a new one is built, so each
			// refresh leaves one live wrapper per side.
			_broadcastAutoStartStopBoolAdjustments[fi.Side]?.Dispose();

			var adjustment = fi.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>()
				?.BroadcastAutoStartStopAdjustment;

			WrappedBooleanFittingAdjustment<BroadcastAutoStartStopPosition> wrappedBroadcastAutoStartStopAdjustment = null;
			if (adjustment != null)
			{
				// Presents the two positions AutoStartOn and AutoStartOff as an on/off choice
				// labelled with the On and Off strings.
				wrappedBroadcastAutoStartStopAdjustment =
					new WrappedBooleanFittingAdjustment<BroadcastAutoStartStopPosition>(adjustment,
						BroadcastAutoStartStopPosition.AutoStartOn, ProFitStringKeys.Common_On,
						BroadcastAutoStartStopPosition.AutoStartOff, ProFitStringKeys.Common_Off);
			}

			// Stored even when null, so SetInactive and the next refresh see the current state for
			// this side.
			_broadcastAutoStartStopBoolAdjustments[fi.Side] = wrappedBroadcastAutoStartStopAdjustment;

			return AdjustmentFittingViewModel.CreateAdjustmentInfo(wrappedBroadcastAutoStartStopAdjustment,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Common_Adjustment), false,
					UndoTextTypeOption.UseBaseText),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
					SessionNotesAdjustment.FavoriteButtonAction,
					CreateAdjustmentString(ProFitStringKeys.Fitting_AccessoriesConfigSectionBroadcast_Title, ProFitStringKeys.Fitting_AccessoriesConfigSectionBroadcast_AutoStartCondition_ColumnHeader)));
		}

		private AdjustmentInfo<PRINOZO.VirtualFitting.Features.Accessories.MicrophoneLevel>
			GetMicAccessoriesMicReductionAdjustment(IFittingInstrument fi)
		{
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				fi.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>()?
					.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Common_Adjustment), false,
					UndoTextTypeOption.UseBaseText),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
					SessionNotesAdjustment.AccessoryEqualizerPosition,
					CreateAdjustmentString(ProFitStringKeys.Fitting_AccessoriesConfigSectionBroadcastAccessories_MicReductionTitle_ColumnHeader, ProFitStringKeys.Fitting_FrequencyGainDialog_AccessoriesMicReduction_ColumnHeader_BasicTarget)));
		}

		private AdjustmentInfo<PRINOZO.VirtualFitting.Features.Accessories.AccessoryEqualizerPosition>
			GetMicAccessoriesEqualizerAdjustment(IFittingInstrument fi)
		{
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				fi.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>()?
					.ZenrovioUnicastEqualizerAdjustment,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Common_Adjustment), false,
					UndoTextTypeOption.UseBaseText),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
					SessionNotesAdjustment.AccessoryEqualizerPosition,
					CreateAdjustmentString(ProFitStringKeys.Fitting_AccessoriesConfigSectionBroadcastAccessories_MicReductionTitle_ColumnHeader, ProFitStringKeys.Fitting_FrequencyGainDialog_AccessoriesEqualizer_ColumnHeader_BasicTarget)));
		}

		private AdjustmentInfo<PRINOZO.VirtualFitting.Features.Accessories.MicrophoneLevel>
			GetOtherAccessoriesMicReductionAdjustment(IFittingInstrument fi)
		{
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				fi.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>()?
					.OtherMicrophoneAttenuationLevelAdjustment,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Common_Adjustment), false,
					UndoTextTypeOption.UseBaseText),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
					SessionNotesAdjustment.AccessoryEqualizerPosition,
					CreateAdjustmentString(ProFitStringKeys.Fitting_AccessoriesPhoneCallStreaming_Title, ProFitStringKeys.Fitting_FrequencyGainDialog_AccessoriesMicReduction_ColumnHeader_BasicTarget)));
		}

		private AdjustmentInfo<PRINOZO.VirtualFitting.Features.Accessories.AccessoryEqualizerPosition>
			GetOtherAccessoriesEqualizerAdjustment(IFittingInstrument fi)
		{
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				fi.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>()?
					.OtherEqualizerAdjustment,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Common_Adjustment), false,
					UndoTextTypeOption.UseBaseText),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
					SessionNotesAdjustment.AccessoryEqualizerPosition,
					CreateAdjustmentString(ProFitStringKeys.Fitting_AccessoriesPhoneCallStreaming_Title, ProFitStringKeys.Fitting_FrequencyGainDialog_AccessoriesEqualizer_ColumnHeader_BasicTarget)));
		}

		#region Page Lifecycle
		/// <summary>Called when all views are being set inactive</summary>
		protected override void SetInactive()
		{
			// Disposes both auto start/stop wrappers and empties the pair, so a later refresh does
			// not dispose them a second time.
			foreach (var fi in _broadcastAutoStartStopBoolAdjustments)
			{
				fi?.Dispose();
			}

			_broadcastAutoStartStopBoolAdjustments.SetValues(null, null);

			// Only the connection-status handler is removed here; list-change handlers are left to
			// UnsubscribeFromAccessoriesEvents.
			foreach (var fi in FeatureSupportedInstruments)
			{
				fi.InstrumentConnectionStatusChanged -=
					FittingInstrumentOnInstrumentConnectionStatusChanged;
			}

			base.SetInactive();
		}
		#endregion Page Lifecycle

		/// <summary>
		/// Builds a session-notes label from several string keys joined by spaces. The first
		/// element uses GetString and the second GetNormalizedString, so two keys give "A B" in
		/// each form.
		/// </summary>
		private (string englishString, string translateString) CreateAdjustmentString(
			params ProFitStringKeys[] stringKeys)
		{
			var englishStrings = stringKeys.Select(key => UITranslator.GetString(key));
			var translatedStrings = stringKeys.Select(key => UITranslator.GetNormalizedString(key));

			return (string.Join(" ", englishStrings), string.Join(" ", translatedStrings));
		}
		#endregion Adjustments

		#region Properties
		#region Commands
		/// <summary>
		/// The instruction to navigate to the LE Audio streaming configuration screen.
		/// </summary>
		public ICommand NavigateToAudioStreamingCommand { get; }

		/// <summary>
		/// The command to navigate to the Bluetooth Communication dialog
		/// </summary>
		public ICommand NavigateToBluetoothCommunicationCommand { get; }

		/// <summary>
		/// The command to navigate to the Bluetooth pairing instructions.
		/// </summary>
		public ICommand ShowPairingInstructionsCommand { get; }
		#endregion Commands

		#region Viewmodels
		/// <summary>
		/// Gets the viewmodel for the 'Apple phone streaming frequency equalizer' property.
		/// </summary>
		public BinauralOptionAdjustmentCompositeViewModel ApplePhoneCallStreamingEqualizerViewModel
		{
			get => _phoneCallStreamingAttenuationViewModel;
			// Private setter: within this class only RefreshAdjustmentViewModels assigns it,
			// through SetProperty.
			private set => SetProperty(ref _phoneCallStreamingAttenuationViewModel, value);
		}

		/// <summary>
		/// Gets the viewmodel for the 'Favorite button' property.
		/// </summary>
		public BinauralOptionAdjustmentCompositeViewModel FavoriteButtonViewModel
		{
			get => _favoriteButtonViewModel;
			private set => SetProperty(ref _favoriteButtonViewModel, value);
		}

		/// <summary>
		/// Gets the viewmodel for the 'Broadcast accessories microphone reduction' property.
		/// </summary>
		public BinauralOptionAdjustmentCompositeViewModel BroadcastAccessoriesMicReduction
		{
			get => _broadcastAccessoriesMicReduction;
			private set => SetProperty(ref _broadcastAccessoriesMicReduction,  value);
		}

		/// <summary>
		/// Gets the viewmodel for the 'TV streamer equalizer' property.
		/// </summary>
		public BinauralOptionAdjustmentCompositeViewModel TvStreamerEqualizer
		{
			get => _tvStreamerEqualizer;
			private set => SetProperty(ref _tvStreamerEqualizer,  value);
		}

		/// <summary>
		/// Gets the viewmodel for the 'Broadcast accessories auto-start' property.
		/// </summary>
		public BinauralBooleanAdjustmentCompositeViewModel BroadcastAccessoriesAutoStartViewModel
		{
			get => _broadcastAccessoriesAutoStartViewModel;
			// Like the option composites, it is replaced on each refresh; the wrappers behind it
			// are disposed in GetBroadcastAccessoriesAutoStartAdjustment and SetInactive.
			private set => SetProperty(ref _broadcastAccessoriesAutoStartViewModel, value);
		}

		/// <summary>
		/// Gets the viewmodel for the 'Zenrovio unicast accessories microphone reduction' property.
		/// </summary>
		public BinauralOptionAdjustmentCompositeViewModel MicAccessoriesMicReduction
		{
			get => _micAccessoriesMicReduction;
			private set => SetProperty(ref _micAccessoriesMicReduction, value);
		}

		/// <summary>
		/// Gets the viewmodel for the 'Zenrovio unicast accessories frequency equalizer' property.
		/// </summary>
		public BinauralOptionAdjustmentCompositeViewModel MicAccessoriesEqualizer
		{
			get => _micAccessoriesEqualizer;
			private set => SetProperty(ref _micAccessoriesEqualizer,  value);
		}

		/// <summary>
		/// Gets the viewmodel for the 'Non-Zenrovio unicast accessories microphone reduction' property.
		/// </summary>
		public BinauralOptionAdjustmentCompositeViewModel OtherAccessoriesMicReduction
		{
			get => _otherAccessoriesMicReduction;
			private set => SetProperty(ref _otherAccessoriesMicReduction, value);
		}

		/// <summary>
		/// Gets the viewmodel for the 'Non-Zenrovio unicast accessories frequency equalizer' property.
		/// </summary>
		public BinauralOptionAdjustmentCompositeViewModel OtherAccessoriesEqualizer
		{
			get => _otherAccessoriesEqualizer;
			private set => SetProperty(ref _otherAccessoriesEqualizer, value);
		}
		#endregion Viewmodels
		#endregion Properties
	}
}
