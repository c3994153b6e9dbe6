/*
 * Keeps the instrument's lists of bonded and broadcast LE audio devices, refreshes them from
 * firmware parameter values, and removes entries through RF delete commands. Once
 * SubscribeToListChangedEventsAsync has attached handlers, each list-changed notification re-reads
 * the parameters, rebuilds the matching list and raises BondedDevicesChanged or
 * BroadcastDevicesChanged. InitializeDeviceListsAsync runs the same refreshes on demand. A BLE
 * disconnect clears the subscription flag and detaches those handlers, so subscribing must be
 * repeated after reconnecting. Pairing mode is switched through the scatternet GATT
 * characteristic, and both lists can be saved and restored through LEAudioDeviceServiceEntityV1.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;

namespace PRINOZO.Fitting.Services.LEAudioDevice.Implementation
{
	public class LEAudioDeviceService : ILEAudioDeviceService, IFittingService, PRINOZO.VirtualFitting.ComponentFramework.Data.ISerializable, IDependencyResolutionListener, IDisposable
	{
		private readonly ILEAudioDeviceServiceAccess _accessoriesLEAudioServiceAccess;
		private readonly IRfEventsManager _rfEventsManager;
		private readonly ICategorizedLogger _logger;
		private readonly IRfDeleteBroadcastDeviceV1Command _deleteBroadcastDeviceV1Command;
		private readonly IRfDeleteBondedDeviceV1Command _deleteBondedDeviceV1Command;
		/// <summary>
		/// Optional. When null, list refreshes leave both lists as they are but still raise the
		/// changed events.
		/// </summary>
		[NeedsDependency(Required = false)] private readonly IDigitalParameterAccess _digitalParameterAccess;
		/// <summary>
		/// Optional. When null, the pairing mode calls do nothing and no disconnect handling is
		/// attached.
		/// </summary>
		[NeedsDependency(Required = false)] private readonly IBleDeviceConnection _bleDeviceConnection;
		[NeedsDependency] protected readonly IApplicationCache _applicationCache;
		/// <summary>
		/// Types handed to the serializer in place of the entity type. Null means only
		/// LEAudioDeviceServiceEntityV1 is used.
		/// </summary>
		protected readonly IEnumerable<Type> _serializableTypesOverride;

		/// <summary>
		/// Guarded by _subscriptionStatusLock. It is true only after SubscribeManyAsync has
		/// succeeded, and it stays true until a disconnect clears it.
		/// </summary>
		private bool _isSubscribedToEventNotifications;
		private readonly AsyncLock _subscriptionStatusLock = new AsyncLock();

		/// <summary>
		/// Used together with ZenrovioTvStreamerProductId when identifying a broadcast device.
		/// </summary>
		public const int ZenrovioVendorId = 186;
		public const int ZenrovioTvStreamerProductId = 32773;

		private static readonly ParameterIdentifier PairedDeviceCategoryParameterIdentifier = new ParameterIdentifier("Monitor", "PairedDeviceCategory");
		private static readonly ParameterIdentifier PairedDeviceUniqueIdParameterIdentifier = new ParameterIdentifier("Monitor", "PairedDeviceUniqueId");

		private static readonly ParameterIdentifier BroadcastDeviceProductIDParameterIdentifier = new ParameterIdentifier("Monitor", "BroadcastDeviceProductId");
		private static readonly ParameterIdentifier BroadcastDeviceProductVersionParameterIdentifier = new ParameterIdentifier("Monitor", "BroadcastDeviceProductVersionNumber");
		private static readonly ParameterIdentifier BroadcastDeviceUniqueIdParameterIdentifier = new ParameterIdentifier("Monitor", "BroadcastDeviceUniqueId");
		private static readonly ParameterIdentifier BroadcastDeviceVendorIdParameterIdentifier = new ParameterIdentifier("Monitor", "BroadcastDeviceVendorId");
		private IReadOnlyList<IBondedDevice> _devices;
		private IReadOnlyList<IBroadcastDevice> _broadcastDevices;
		private static readonly ParameterIdentifier BroadcastDeviceDescriptorValidParameterIdentifier = new ParameterIdentifier("Monitor", "BroadcastDeviceDescriptorValid");

		public LEAudioDeviceService(
			ILEAudioDeviceServiceAccess accessoriesLEAudioServiceAccess,
			IRfEventsManager rfEventsManager,
			IRfDeleteBroadcastDeviceV1Command deleteBroadcastDeviceCommand,
			IRfDeleteBondedDeviceV1Command deleteBondedDeviceCommand,
			ICategorizedLogger logger,
			IEnumerable<Type> serializableTypesOverride = null
		)
		{
			_accessoriesLEAudioServiceAccess = accessoriesLEAudioServiceAccess;
			_rfEventsManager = rfEventsManager;
			_logger = logger.ThrowIfNull(nameof(logger));
			_deleteBroadcastDeviceV1Command = deleteBroadcastDeviceCommand;
			_deleteBondedDeviceV1Command = deleteBondedDeviceCommand;
			_serializableTypesOverride = serializableTypesOverride;

			// Both lists start empty rather than null, so the Count checks in the remove methods
			// work before any refresh.
			BroadcastDevices = new List<IBroadcastDevice>();
			BondedDevices = new List<IBondedDevice>();
		}

		#region IDisposable Implementation

		public void Dispose() => Dispose(true);

		protected virtual void Dispose(bool disposing)
		{
			// Detaches the handlers attached in OnDependenciesResolved and
			// SubscribeToListChangedEventsAsync.
			if (_bleDeviceConnection != null) _bleDeviceConnection.Disconnected -= BleDeviceConnectionOnDisconnected;
			if (_rfEventsManager != null)
			{
				_rfEventsManager.BlePairedDeviceListChanged.BlePairedDeviceListChangedReceived -= BlePairedDeviceOnPiccoloEventReceived;
				_rfEventsManager.BroadcastDeviceListChanged.BroadcastDeviceListChangedReceived -= BroadcastOnPiccoloEventReceived;
			}
		}

		#endregion IDisposable Implementation

		public event EventHandler BondedDevicesChanged;

		public event EventHandler BroadcastDevicesChanged;

		/// <summary>
		/// This is async void because it is an event handler. The catch keeps a failed refresh from
		/// escaping the method, where no caller could observe it.
		/// </summary>
		private async void BlePairedDeviceOnPiccoloEventReceived(object sender, IRfBlePairedDeviceListChangedV1Notification e)
		{
			try
			{
				await UpdateBondedDeviceListAsync().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				_logger.Error($"Caught {ex.Message} attempting to update the bonded device list.", ex);
			}
		}

		private async void BroadcastOnPiccoloEventReceived(object sender, IRfBroadcastDeviceListChangedV1Notification e)
		{
			try
			{
				await UpdateBroadcastDeviceListAsync().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				_logger.Error($"Caught {ex.Message} attempting to update the broadcast device list.", ex);
			}
		}

		public async Task SubscribeToListChangedEventsAsync()
		{
			// The async lock serializes concurrent calls, so a second caller sees the flag already
			// set and does nothing.
			using (await _subscriptionStatusLock.LockAsync().ConfigureAwait(false))
			{
				if (!_isSubscribedToEventNotifications && _rfEventsManager != null)
				{
					try
					{
						// Handlers are attached before SubscribeManyAsync so that a notification
						// arriving right after subscribing is not missed.
						_rfEventsManager.BlePairedDeviceListChanged.BlePairedDeviceListChangedReceived += BlePairedDeviceOnPiccoloEventReceived;
						_rfEventsManager.BroadcastDeviceListChanged.BroadcastDeviceListChangedReceived += BroadcastOnPiccoloEventReceived;

						await _rfEventsManager.SubscribeManyAsync(false, false, false, false, true, true, false, false).ConfigureAwait(false);
						// The flag is set only after the subscribe call returns, so a failure
						// leaves the service marked as unsubscribed.
						_isSubscribedToEventNotifications = true;
					}
					catch (Exception e)
					{
						_logger.Error($"Caught {e.Message} attempting to subscribe to Paired Device and Broadcast Device list changed ENS events.", e);

						// Rolling back the handlers lets a later retry attach them once rather
						// than twice; the exception then goes on to the caller.
						_isSubscribedToEventNotifications = false;
						_rfEventsManager.BlePairedDeviceListChanged.BlePairedDeviceListChangedReceived -= BlePairedDeviceOnPiccoloEventReceived;
						_rfEventsManager.BroadcastDeviceListChanged.BroadcastDeviceListChangedReceived -= BroadcastOnPiccoloEventReceived;
						throw;
					}
				}
			}
		}

		public IReadOnlyList<IBondedDevice> BondedDevices
		{
			get => _devices;
			private set => _devices = value;
		}

		public IReadOnlyList<IBroadcastDevice> BroadcastDevices
		{
			get => _broadcastDevices;
			private set => _broadcastDevices = value;
		}

		public async Task EnterPairingModeAsync()
		{
			// Without a BLE connection this completes without doing anything.
			if (_bleDeviceConnection != null)
				await (await _bleDeviceConnection.GetGattCharacteristicAsync<IScatternetEnabledGattCharacteristic>().ConfigureAwait(false))
					.SetScatternetStateAsync(ScatternetState.EnabledAndDiscoverable).ConfigureAwait(false);
		}

		public async Task ExitPairingModeAsync()
		{
			if (_bleDeviceConnection != null)
				await (await _bleDeviceConnection.GetGattCharacteristicAsync<IScatternetEnabledGattCharacteristic>().ConfigureAwait(false))
					.SetScatternetStateAsync(ScatternetState.Disabled).ConfigureAwait(false);
		}

		/// <summary>
		/// The bonded list refreshes first. If that refresh throws, the broadcast refresh is
		/// skipped.
		/// </summary>
		public async Task InitializeDeviceListsAsync(bool includeBondedList = true, bool includeBroadcastList = true)
		{
			if (includeBondedList) await UpdateBondedDeviceListAsync().ConfigureAwait(false);
			if (includeBroadcastList) await UpdateBroadcastDeviceListAsync().ConfigureAwait(false);
		}

		private async Task UpdateBondedDeviceListAsync()
		{
			if (_digitalParameterAccess != null)
			{
				var deviceValues = await _digitalParameterAccess.RefreshCachedValuesAsync(_accessoriesLEAudioServiceAccess.BondedDeviceParameterIdentifiers, true, true).ConfigureAwait(false);
				var deviceList = new List<IBondedDevice>();
				var categories = new List<PairedDeviceCategories>();
				// Fallback unique ids are the slot positions themselves. For example, with
				// BondedDeviceListSize 3 they are 0, 1 and 2; they are used when the values read
				// lack PairedDeviceUniqueId.
				var uniqueIds = Enumerable.Range(0, _accessoriesLEAudioServiceAccess.BondedDeviceListSize)
					.Select(i => (uint)i)
					.ToArray();

				if (deviceValues.Contains(PairedDeviceUniqueIdParameterIdentifier))
					uniqueIds = ((IEnumerable<uint>)deviceValues[PairedDeviceUniqueIdParameterIdentifier])
						.ToArray();

				// Names are parsed ignoring case, and any name that is not a
				// PairedDeviceCategories member becomes Unclassified. This keeps one category per
				// value read.
				foreach (var category in deviceValues[PairedDeviceCategoryParameterIdentifier] as IEnumerable<string>)
					if (Enum.TryParse(category, true, out PairedDeviceCategories value))
						categories.Add(value);
					else
						categories.Add(PairedDeviceCategories.Unclassified);

				// Each device keeps its slot position i, which is the index the delete command
				// later takes.
				for (var i = 0; i < _accessoriesLEAudioServiceAccess.BondedDeviceListSize; i++)
					deviceList.Add(new BondedDevice(
						GetBondedDeviceCategoryFromPiccoloPairedDeviceCategories(categories[i]),
						uniqueIds[i],
						i));

				BondedDevices = deviceList;
			}

			// Raised even when there is no parameter access and the list was left unchanged.
			BondedDevicesChanged?.Invoke(this, EventArgs.Empty);
		}

		private async Task UpdateBroadcastDeviceListAsync()
		{
			if (_digitalParameterAccess != null)
			{
				var deviceValuesLocal = (InstrumentValues)(await _digitalParameterAccess.RefreshCachedValuesAsync(_accessoriesLEAudioServiceAccess.BroadcastDeviceParameterIdentifiers, true, true).ConfigureAwait(false));
				var deviceList = new List<IBroadcastDevice>();

				// The five value arrays are parallel: element i of each one describes the device
				// in slot i.
				var uniqueIds = ((IEnumerable<uint>)deviceValuesLocal[BroadcastDeviceUniqueIdParameterIdentifier]).ToArray();
				var productIDs = ((IEnumerable<int>)deviceValuesLocal[BroadcastDeviceProductIDParameterIdentifier]).ToArray();
				var productVersions = ((IEnumerable<int>)deviceValuesLocal[BroadcastDeviceProductVersionParameterIdentifier]).ToArray();
				var vendorIds = ((IEnumerable<int>)deviceValuesLocal[BroadcastDeviceVendorIdParameterIdentifier]).ToArray();
				var descriptorValids = ((IEnumerable<bool>)deviceValuesLocal[BroadcastDeviceDescriptorValidParameterIdentifier]).ToArray();

				for (var i = 0; i < _accessoriesLEAudioServiceAccess.BroadcastDeviceListSize; i++)
				{
					var deviceId = GetBroadcastDeviceIdentifierFromValues(vendorIds[i], productIDs[i], productVersions[i], descriptorValids[i]);
					deviceList.Add(new BroadcastDevice(deviceId, i, uniqueIds[i], vendorIds[i], productIDs[i], productVersions[i]));
				}

				BroadcastDevices = deviceList;
			}

			BroadcastDevicesChanged?.Invoke(this, EventArgs.Empty);
		}

		public async Task<bool> RemoveBroadcastDeviceAsync(int index)
		{
			// With no delete command, nothing can be removed, and this is reported as false rather
			// than thrown.
			if (_deleteBroadcastDeviceV1Command == null) return false;

			try
			{
				// For example, with 4 entries an index of 4 throws with the range 0-3. With an
				// empty list the message still reads 0-0, because of Math.Max.
				if (index < 0 || index >= BroadcastDevices.Count)
					throw new ArgumentOutOfRangeException(
						nameof(index),
						$"The value {index} is out of range (0-{Math.Max(0, BroadcastDevices.Count - 1)}) of the {nameof(BroadcastDevices)} collection. The index is invalid or the collection has not yet been initialized.");
				// The unique id and the matching bonded entry are found before deleting, while the
				// index still refers to the cached entry.
				var uniqueId = BroadcastDevices[index].UniqueId;
				var bondedDevice = BondedDevices.FirstOrDefault(d => d.UniqueId == uniqueId);

				// Convert.ToByte throws OverflowException for indexes above 255. A result of 0
				// counts as success, and any other value is logged as an error code.
				var result = await _deleteBroadcastDeviceV1Command.DeleteBroadcastDeviceAsync(Convert.ToByte(index)).ConfigureAwait(false);
				var returnResult = result == 0;

				if (!returnResult)
				{
					_logger.Error($"Error code {result} when attempting to delete broadcast device at index {index}.");
				}
				else if (bondedDevice != null)
				{
					// if we remove a device from the broadcast list, remove it from the bonded list if present.
					return await RemoveBondedDeviceAsync(bondedDevice).ConfigureAwait(false);
				}

				// Neither cached list is changed here. They change only through the two update
				// methods or Deserialize.
				return returnResult;
			}
			catch (Exception e)
			{
				_logger.Error($"Caught {e.Message} attempting to remove a device from the broadcast list with index {index}", e);
				throw;
			}
		}

		public async Task<bool> RemoveBroadcastDeviceAsync(IBroadcastDevice device)
		{
			if (device == null) return false;

			try
			{
				// Takes the first position whose entry equals the device. If none matches, First
				// throws, and that exception is logged and rethrown.
				var index = BroadcastDevices.IndexesWhere(d => d.Equals(device)).First();

				return await RemoveBroadcastDeviceAsync(index).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				_logger.Error($"Caught {e.Message} attempting to remove a device from the broadcast list.", e);
				throw;
			}
		}

		/// <summary>
		/// False when the factory passed no bonded delete command.
		/// </summary>
		public bool SupportsRemovingBondedDevices => _deleteBondedDeviceV1Command?.IsSupported ?? false;

		// The Piccolo protocol here addresses one aid per connection.
		public bool IsAddressableDevice => false;

		public async Task<bool> RemoveBondedDeviceAsync(int index)
		{
			if (_deleteBondedDeviceV1Command == null) return false;

			try
			{
				// Same range check as for broadcast devices, but against the bonded list.
				if (index < 0 || index >= BondedDevices.Count)
					throw new ArgumentOutOfRangeException(
						nameof(index),
						$"The value {index} is out of range (0-{Math.Max(0, BondedDevices.Count - 1)}) of the {nameof(BondedDevices)} collection. The index is invalid or the collection has not yet been initialized.");
				var result = await _deleteBondedDeviceV1Command.DeleteBondedDeviceAsync(Convert.ToByte(index)).ConfigureAwait(false);
				var returnResult = (result == 0);

				if (result != 0)
				{
					_logger.Error($"Error code {result} when attempting to delete bonded device at index {index}.");
				}

				return returnResult;
			}
			catch (Exception e)
			{
				_logger.Error($"Caught {e.Message} attempting to remove a device from the bonded device list with index {index}", e);
				throw;
			}
		}

		public async Task<bool> RemoveBondedDeviceAsync(IBondedDevice device)
		{
			if (device == null) return false;

			try
			{
				// If the device is not in the cached list, First throws, and the exception is
				// logged and rethrown.
				var index = BondedDevices.IndexesWhere(d => d.Equals(device)).First();

				return await RemoveBondedDeviceAsync(index).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				_logger.Error($"Caught {e.Message} attempting to remove a device from the bonded device list.", e);
				throw;
			}
		}

		/// <summary>
		/// Values without a case here fall back to Unclassified, the same category an unparsable
		/// name gets.
		/// </summary>
		private static BondedDeviceCategory GetBondedDeviceCategoryFromPiccoloPairedDeviceCategories(PairedDeviceCategories category)
		{
			switch (category)
			{
				case PairedDeviceCategories.Empty:
					return BondedDeviceCategory.Empty;

				case PairedDeviceCategories.Unclassified:
					return BondedDeviceCategory.Unclassified;

				case PairedDeviceCategories.HearingAid:
					return BondedDeviceCategory.HearingAid;

				case PairedDeviceCategories.AndroidDevice:
					return BondedDeviceCategory.Android;

				case PairedDeviceCategories.IosDevice:
					return BondedDeviceCategory.Ios;

				case PairedDeviceCategories.Programmer:
					return BondedDeviceCategory.Programmer;

				case PairedDeviceCategories.RemoteControl:
					return BondedDeviceCategory.RemoteControl;

				case PairedDeviceCategories.TvStreamer:
					return BondedDeviceCategory.TvStreamer;

				case PairedDeviceCategories.RemoteMic:
					return BondedDeviceCategory.RemoteMicrophone;

				case PairedDeviceCategories.MicPod:
					return BondedDeviceCategory.MicrophonePod;

				default:
					return BondedDeviceCategory.Unclassified;
			}
		}

		/// <summary>
		/// For example, a valid descriptor with vendor 186 and product 32773 gives
		/// ZenrovioTVStreamer. Vendor 186 with any other product, or any other vendor, gives
		/// Unknown. An invalid descriptor gives Empty whatever the ids are.
		/// </summary>
		private static BroadcastDeviceIdentifier GetBroadcastDeviceIdentifierFromValues(int vendorId, int productId, int productVersion, bool valid)
		{
			if (!valid)
				return BroadcastDeviceIdentifier.Empty;

			if (vendorId == ZenrovioVendorId)
				if (productId == ZenrovioTvStreamerProductId)
					return BroadcastDeviceIdentifier.ZenrovioTVStreamer;

			return BroadcastDeviceIdentifier.Unknown;
		}

		/// <summary>
		/// Runs after the dependency framework has filled the NeedsDependency fields, which are not
		/// yet set in the constructor, so the disconnect handler is attached here.
		/// </summary>
		public void OnDependenciesResolved()
		{
			if (_bleDeviceConnection != null) _bleDeviceConnection.Disconnected += BleDeviceConnectionOnDisconnected;
		}

		private void BleDeviceConnectionOnDisconnected(object sender, EventArgs e)
		{
			// Uses the blocking Lock because this handler is synchronous. Clearing the flag lets
			// the next SubscribeToListChangedEventsAsync attach the handlers and subscribe again.
			using (_subscriptionStatusLock.Lock()) _isSubscribedToEventNotifications = false;

			if (_rfEventsManager != null)
			{
				// Detaching here keeps a later resubscribe from adding a second copy of each
				// handler.
				_rfEventsManager.BlePairedDeviceListChanged.BlePairedDeviceListChangedReceived -= BlePairedDeviceOnPiccoloEventReceived;
				_rfEventsManager.BroadcastDeviceListChanged.BroadcastDeviceListChangedReceived -= BroadcastOnPiccoloEventReceived;
			}
		}

		public void Serialize(Stream target, ISerializationStrategy serializationStrategy)
		{
			// Entries that are not BondedDevice or BroadcastDevice instances become null in the
			// arrays, since the as cast yields null for them.
			var bondedCastedDevices = BondedDevices.Select(device => device as BondedDevice);
			var broadcastCastedDevices = BroadcastDevices.Select(device => device as BroadcastDevice);
			var entity = new LEAudioDeviceServiceEntityV1
			{
				BondedDevices = bondedCastedDevices.AsArray(),
				BroadcastDevices = broadcastCastedDevices.AsArray()
			};
			GetSerializer(serializationStrategy).Serialize(entity, target);
		}

		public void Deserialize(Stream source, ISerializationStrategy serializationStrategy)
		{
			var entityData = GetSerializer(serializationStrategy).Deserialize(source);

			// Replaces both lists wholesale, and neither changed event is raised.
			BondedDevices = new List<IBondedDevice>(entityData.BondedDevices);
			BroadcastDevices = new List<IBroadcastDevice>(entityData.BroadcastDevices);
		}

		private ISerializer<LEAudioDeviceServiceEntityV1> GetSerializer(ISerializationStrategy serializationStrategy)
		{
			// One serializer is created per strategy type on first use and then reused from the
			// shared cache. Without an override list, only the entity type is handed to the
			// strategy.
			return _applicationCache.GetCache<Type, ISerializer<LEAudioDeviceServiceEntityV1>>("LEAudioDeviceServiceSerializers", 1)
				.AddOrGetExisting(serializationStrategy.GetType(),
					() => serializationStrategy.GetSerializer<LEAudioDeviceServiceEntityV1>(_serializableTypesOverride ??
						new[] { typeof(LEAudioDeviceServiceEntityV1) }));
		}
	}
}
