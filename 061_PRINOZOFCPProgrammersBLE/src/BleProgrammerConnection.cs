using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.Programmers.UserInterface;
using Nito.AsyncEx;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.Programmers.BLE
{
	/// <summary>
	/// Typed abstract class for BLE programmer connections.
	/// </summary>
	/// <remarks>
	/// Update this constructor in consumng applications as necessary
	/// Be sure to call base method
	/// </remarks>
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	public abstract class BleProgrammerConnection : ProgrammerConnection, IGetProgrammerFirmwareVersionCommand, IInternalBleProgrammerConnection, IApplicationAddedDeviceIdentity, IBleLogger
	{
		/// <summary>
		/// Event thrown with a new <see cref="IBleDeviceIdentity"/> been added to the <see cref="BleDeviceIdentityStore"/>.
		/// </summary>
		public event EventHandler<IBleDeviceIdentity> ApplicationAddedDeviceIdentity
		{
			// Subscriptions are forwarded to the identity store, so handlers fire when the store
			// adds an identity, not when this object does.
			add => IdentityStoreDictionary.ApplicationAddedDeviceIdentity += value;
			remove => IdentityStoreDictionary.ApplicationAddedDeviceIdentity -= value;
		}

		/// <inheritdoc/>
		[YAXSerializableField]
		[YAXSerializeAs("TransceiverInfo")]
		protected BleTransceiverInfo _info;
		protected const int DefaultDiscoveryDurationMs = 2000;
		private DependencyResolvingContainer _components;
		private readonly object _openStatusLock = new object();
		private bool _isOpen;

		/// <summary>Disposed</summary>
		private bool _disposed;
		private readonly AsyncLock _connectionAttemptLock = new();

		/// <summary>
		/// Default constructor required for XML serialization.
		/// </summary>
		protected BleProgrammerConnection() : base()
		{
			// Sized for two entries. The dictionary still grows past two, but each extra entry
			// costs a resize.
			Connections = new ConcurrentDictionary<DeviceAddress, BLEAidConnection>(
				concurrencyLevel: 2,
				capacity: 2
			);

			// This serialization path passes no resolving-list callback, so identity changes made
			// here never reach ModifyOrClearResolvingListCallbackAsync. Logger and UserInterface
			// also stay unset on this path.
			IdentityStoreDictionary = new BleProgrammerIdentityDictionary(
				2048,
				128,
				null,
				null
			);

			_components = new DependencyResolvingContainer(GetInitialComponentsSet());
		}

		/// <summary>
		/// Constructor requiring <see cref="BleTransceiverInfo"/> object 
		/// </summary>
		/// <param name="info"><see cref="BleTransceiverInfo"/> valid object</param>
		/// <param name="logger"> logger</param>
		/// <param name="programmerUserInterface">object to update programmer dialog</param>
		/// <exception cref="ArgumentNullException"></exception>
		protected BleProgrammerConnection(BleTransceiverInfo info, ICategorizedLogger logger = null, IProgrammerUserInterface programmerUserInterface = null)
		{
			_ = info.ThrowIfNull(nameof(info));

			_info = info;

			Connections = new ConcurrentDictionary<DeviceAddress, BLEAidConnection>(
				concurrencyLevel: 2,
				capacity: 2
			);

			// Store changes are routed to ModifyOrClearResolvingListCallbackAsync. The base
			// version of that method does nothing, so only derived classes that override it react
			// to these changes.
			IdentityStoreDictionary = new BleProgrammerIdentityDictionary(
				2048,
				128,
				null,
				ModifyOrClearResolvingListCallbackAsync
			);

			// Without an injected logger, log entries fall under a category named after
			// ProgrammerType.
			Logger = logger ?? PRINOZO.Common.Logging.Logger.Common().BindCategory($"{ProgrammerType}");

			UserInterface = programmerUserInterface;

			// This must run after UserInterface is assigned so the dialog is registered as a
			// component. OpenAsync rebuilds the container later, this time with the logger.
			_components = new DependencyResolvingContainer(GetInitialComponentsSet());
		}

		/// <summary>
		/// Object used to update the programmer dialog
		/// </summary>
		protected IProgrammerUserInterface UserInterface { get; }

		private List<object> GetInitialComponentsSet()
		{
			// The connection itself is always the first component, so commands can resolve it. The
			// dialog is added only when one was supplied.
			var components = new List<object>() { this };

			if (UserInterface is not null)
			{
				components.Add(UserInterface);
			}

			return components;
		}

		/// <inheritdoc/>
		public async Task OpenAsync(CancellationToken cancellationToken = default)
		{
			// Opening twice throws instead of being ignored. A second open only becomes possible
			// after dispose sets IsOpen back to false.
			if (IsOpen)
			{
				throw new InvalidOperationException("Cannot open simultaneous connections to a BLE programmer.");
			}

			try
			{
				await OpenImplementationAsync(cancellationToken).ConfigureAwait(false);

				// IsOpen is set before the dialog update. If that update throws, the catch clears
				// it again, so a failed dialog update also counts as a failed open.
				IsOpen = true;

				if (UserInterface is not null)
				{
					await UserInterface.UpdateUserInterfaceStateAsync(ProgrammerUiState.Searching, ProgrammerUiState.Searching).ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				IsOpen = false;

				// Every failure, including cancellation, surfaces as a ProgrammerException with
				// the cause kept as the inner exception.
				throw new ProgrammerException("Unable to open BLE transceiver", e);
			}

			// The container is rebuilt only after a successful open, now with the logger, and
			// ReinitializeCommandSet picks it up through CreateCommandSet.
			_components = new DependencyResolvingContainer(GetInitialComponentsSet(), logger: Logger);

			ReinitializeCommandSet();
		}

		/// <summary>
		/// Implementation details for opening a connection to a BLE programmer
		/// </summary>
		/// <param name="cancellationToken">Cancellation token</param>
		protected abstract Task OpenImplementationAsync(CancellationToken cancellationToken = default);

		/// <inheritdoc/>
		public Task StartDiscoveringDevicesAsync(CancellationToken cancellationToken, IProgress<IProgrammableDevice> deviceReporter, bool onlyReportNewDevices, BleDeviceDiscoverySettings deviceDiscoverySettings = null)
		{
			// The onlyReportNewDevices flag is written onto the settings object itself. That
			// object is either the caller's instance or the one returned by
			// DefaultBleDeviceDiscoverySettings.
			deviceDiscoverySettings ??= DefaultBleDeviceDiscoverySettings;
			deviceDiscoverySettings.OnlyReportUniqueDevicesOnce = onlyReportNewDevices;

			return StartDiscoveringDevicesAsync(cancellationToken, deviceReporter, deviceDiscoverySettings);
		}

		/// <summary>
		/// Get the default BLE connection parameters
		/// </summary>
		public abstract IBleConnectionParameters DefaultBleConnectionParameters { get; }

		/// <summary>
		/// Get the default BLE device discover settings
		/// </summary>
		public abstract BleDeviceDiscoverySettings DefaultBleDeviceDiscoverySettings { get; }

		/// <inheritdoc/>
		public override async Task StartDiscoveringDevicesAsync(CancellationToken cancellationToken, IProgress<IProgrammableDevice> deviceReporter, IDeviceDiscoverySettings deviceDiscoverySettings = null)
		{
			_ = deviceReporter.ThrowIfNull(nameof(deviceReporter));

			// Discovery runs with an infinite duration, so the token is the only way to end it. A
			// token that can never be cancelled is rejected for that reason.
			if (!cancellationToken.CanBeCanceled)
			{
				throw new InvalidOperationException($"{nameof(StartDiscoveringDevicesAsync)} requires {nameof(cancellationToken)}.{nameof(cancellationToken.CanBeCanceled)} to be True.");
			}

			try
			{
				_ = await DiscoverDevicesAsync(deviceDiscoverySettings, deviceReporter, Timeout.InfiniteTimeSpan, cancellationToken).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				//ignore discovery token
			}
		}

		/// <inheritdoc/>
		public override async Task<IProgrammableDevice> DiscoverDeviceAsync(DeviceAddress deviceAddress, IDeviceDiscoverySettings deviceDiscoverySettings = null, CancellationToken cancellationToken = default)
		{
			ThrowIfConnectionIsClosed();

			// The caller's settings object is modified in place to stop on the first hit and to
			// filter on this one address.
			if (deviceDiscoverySettings is BleDeviceDiscoverySettings scanSettings)
			{
				scanSettings.EndDiscoveryOnFirstResult = true;
				scanSettings.FilterByDeviceIdentifierOption = BleIdentifierFilterOption.DiscoverWhitelistedDeviceAddresses;
				scanSettings.DeviceAddressFilterSet = new HashSet<DeviceAddress>() { deviceAddress };
			}
			else
			{
				// Without BLE settings, a fresh 2000 ms address-filtered scan is built that
				// borrows only the RSSI threshold and company id from the defaults.
				deviceDiscoverySettings = new BleDeviceDiscoverySettings(TimeSpan.FromMilliseconds(DefaultDiscoveryDurationMs),
					passiveDiscovery: false,
					endOnFirstResult: true,
					signalStrengthFilterThreshold: DefaultBleDeviceDiscoverySettings.SignalStrengthFilteringThreshold,
					manufacturerSpecificAdvertisementDataCompanyId: DefaultBleDeviceDiscoverySettings.ManufacturerSpecificAdvertisementDataCompanyId,
					excludePreviouslyBondedDevicesFromCompanyIdFilter: DefaultBleDeviceDiscoverySettings.ExcludePreviouslyBondedDevicesFromCompanyIdFilter,
					identifierFilterMode: BleIdentifierFilterOption.DiscoverWhitelistedDeviceAddresses,
					deviceAddressFilterSet: new HashSet<DeviceAddress>() { deviceAddress }
				);
			}

			// The cast holds because both branches above leave a BleDeviceDiscoverySettings in
			// deviceDiscoverySettings.
			var discoveredDevices = await DiscoverDevicesAsync(deviceDiscoverySettings, discoveryDuration: ((BleDeviceDiscoverySettings)deviceDiscoverySettings).DiscoveryDuration, cancellationToken: cancellationToken).ConfigureAwait(false);

			if (discoveredDevices is not null && discoveredDevices.Count < 1)
			{
				return null;
			}

			if (discoveredDevices.Count > 1)
			{
				Logger.Warn($"Transceiver serial: {SerialNumber ?? "Unknown"} of type: {ProgrammerType ?? "Unknown"} found more than one device with desired address: {deviceAddress}.");
			}

			// Newest device should be most accurate and most contain latest RSSI measurement. 
			return discoveredDevices.Last();
		}

		/// <inheritdoc/>
		/// <exception cref="InvalidOperationException">wwhen transceiver is closed</exception>
		public override async Task<ICollection<IProgrammableDevice>> DiscoverDevicesAsync(IDeviceDiscoverySettings deviceDiscoverySettings = null,
			IProgress<IProgrammableDevice> deviceReporter = null,
			TimeSpan? discoveryDuration = null,
			CancellationToken cancellationToken = default)
		{
			ThrowIfConnectionIsClosed();

			// An explicit discoveryDuration overwrites the duration stored on the settings object,
			// so the new value stays on that object for later scans.
			var scanSettings = deviceDiscoverySettings as BleDeviceDiscoverySettings ?? DefaultBleDeviceDiscoverySettings;
			scanSettings.DiscoveryDuration = discoveryDuration ?? scanSettings.DiscoveryDuration;

			if (this.UserInterface is not null)
			{
				await this.UserInterface.UpdateUserInterfaceStateAsync(ProgrammerUiState.Searching, ProgrammerUiState.Searching).ConfigureAwait(false);
			}

			// The finally block returns the dialog to Idle after success, failure or cancellation
			// alike.
			try
			{
				var devicesFound = await ScanForDevicesAsync(scanSettings, deviceReporter, cancellationToken).ConfigureAwait(false);

				return devicesFound.ToList();
			}
			finally
			{
				if (this.UserInterface is not null)
				{
					await this.UserInterface.UpdateUserInterfaceStateAsync(ProgrammerUiState.Idle, ProgrammerUiState.Idle).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Implementation to start a device discovery
		/// </summary>
		/// <returns>Collection of devices found</returns>
		protected abstract Task<IReadOnlyCollection<IProgrammableDevice>> ScanForDevicesAsync(BleDeviceDiscoverySettings bleScanSettingsOverride = null,
			IProgress<IProgrammableDevice> deviceReporter = null,
			CancellationToken cancellationToken = default);

		/// <summary>
		/// Try to retreive the <see cref="IBleDeviceIdentity"/> <see cref="ResolvableBleDeviceAddress"/>(es) of the programmer
		/// </summary>
		/// <param name="programmerBleDeviceIdentity">The programmer's <see cref="IBleDeviceIdentity"/></param>
		/// <returns><see langword="true"/> if getting the <see cref="IBleDeviceIdentity"/> is successful; otherwise, <see langword="false"/></returns>
		public abstract bool TryGetProgrammerBleDeviceIdentity(out IBleDeviceIdentity programmerBleDeviceIdentity);

		/// <summary>
		/// Create discovery filter set for scan settings. Consumer must dispose the <see cref="IBleAdvertisementFilter"/> upon completion to restore the transceiver state.
		/// </summary>
		/// <param name="scanSettings">Desired search settings</param>
		/// <param name="discoveryTokenSource">Cancellation token</param>
		/// <param name="deviceReporter">Reporter for discovered devices</param>
		/// <param name="useBleDeviceIdentityStore"><see langword="false"/> to disable using the <see cref="BleDeviceIdentityStore"/> when reporting; otherwise <see langword="true"/>.</param>
		/// <param name="programmerHasLimitedBondKeyAccess">Setting to signal if the transceiver has limited security access or can return the <see cref="Nibelung.ATT.LongTermKey"/> </param>
		/// <returns>Session settings tuple</returns>
		protected virtual (IBleDiscoverySessionResults DiscoverySessionResults, IBleAdvertisementFilter AdvertisementFilter) GetDiscoverySessionAndAdFilter(BleDeviceDiscoverySettings scanSettings, CancellationTokenSource discoveryTokenSource, IProgress<IProgrammableDevice> deviceReporter, bool useBleDeviceIdentityStore = true, bool programmerHasLimitedBondKeyAccess = false)
		{
			// The long-term key is handed to the application only when the programmer has full
			// bond-key access.
			var sessionResults = new BleDiscoverySessionResults(deviceReporter,
				discoverySettings: scanSettings,
				sessionTokenSource: discoveryTokenSource,
				bleProgrammerConnection: this,
				log: Logger,
				doesProgrammerHaveAccessToBondKeys: !programmerHasLimitedBondKeyAccess,
				programmerUserInterface: UserInterface
			);

			// A null lookup makes the filter ignore known identities when reporting.
			var ltkLookup = useBleDeviceIdentityStore
				? BleDeviceIdentityStore
				: null;

			var adFilter = new BleDiscoveryAdvertisementFilter(scanSettings, ltkLookup, programmerHasLimitedBondKeyAccess);

			return (sessionResults, adFilter);
		}

		/// <inheritdoc/>
		public override bool Ping()
		{
			//Use async version to ensure dialog can be updated correctly
			return PingAsync().AwaitSynchronously();
		}

		/// <inheritdoc/>
		public override async Task<bool> PingAsync()
		{
			// A closed transceiver reports false without sending any command.
			if (!IsOpen)
			{
				return false;
			}

			var result = false;
			try
			{
				//Can retrieve firmware version also acts as a ping functionality
				//But do not want to cache result
				_ = await GetProgrammerFirmwareVersionAsync().ConfigureAwait(false);

				result = true;
			}
			catch (Exception e)
			{
				// Any exception from the firmware query turns into a false result; nothing is
				// rethrown.
				Logger.Error("BLE programmer ping failed. Transceiver connection is open, but command failed.", e);
			}

			return result;
		}

		/// <inheritdoc/>
		[YAXDontSerialize]
		protected ConcurrentDictionary<DeviceAddress, BLEAidConnection> Connections { get; } = new ConcurrentDictionary<DeviceAddress, BLEAidConnection>();

		/// <inheritdoc/>
		public override string SerialNumber => _info.SerialNumber;

		protected ICategorizedLogger Logger { get; }

		/// <inheritdoc/>
		protected bool IsOpen
		{
			get
			{
				// Reads and writes share one lock, so OpenAsync, dispose and the guards see a
				// consistent flag across threads.
				lock (_openStatusLock)
				{
					return _isOpen;
				}
			}
			set
			{
				lock (_openStatusLock)
				{
					_isOpen = value;
				}
			}
		}

		/// <inheritdoc/>
		protected override DependencyResolvingContainer CreateCommandSet()
		{
			return _components;
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			// _disposed is set inside DisposeAsyncCore, so repeated Dispose calls, or Dispose
			// after DisposeAsync, do nothing.
			if (!_disposed)
			{
				DisposeAsyncCore().AwaitSynchronously();
			}
		}

		/// <summary>
		/// Synchronously get the programmer's firmware API version.
		/// </summary>
		/// <remarks>
		/// see <see cref="GetProgrammerFirmwareVersionAsync"/> for asynchronous version
		/// </remarks>
		public Version ProgrammerFirmwareVersion => GetProgrammerFirmwareVersionAsync().AwaitSynchronously();

		/// <inheritdoc/>
		public abstract Task<Version> GetProgrammerFirmwareVersionAsync();

		/// <summary>
		/// Identities added to the programmer's connection
		/// </summary>
		[YAXDontSerialize]
		protected BleProgrammerIdentityDictionary IdentityStoreDictionary { get; }

		/// <summary>
		/// Read-only <seealso cref="IBleDeviceIdentityStore"/> of known device identities. 
		/// </summary>
		public IBleDeviceIdentityStore BleDeviceIdentityStore => IdentityStoreDictionary;

		private void ThrowIfConnectionIsClosed()
		{
			if (!IsOpen)
			{
				throw new InvalidOperationException("A connection to the BLE programmer must be opened before this operation can be performed.");
			}
		}

		public async Task<IExtendedBleDeviceConnection> ConnectToBleDeviceAsync(DeviceAddress addressToConnect, bool isPublicDeviceAddress, IBleConnectionParameters connectionSettings = null)
		{
			// Serialize BLE connection requests.
			var lockHandle = await _connectionAttemptLock.LockAsync().ConfigureAwait(false);
			try
			{
				return await ConnectToBleDeviceByAddressImplementationAsync(addressToConnect, isPublicDeviceAddress, connectionSettings).ConfigureAwait(false);
			}
			finally
			{
				lockHandle?.Dispose();
			}
		}

		/// <summary>
		/// Attempt to connect to a BLE device by its ten-bit device "Address", and an indicator of whether or not that address is a Public Address
		/// </summary>
		/// <param name="addressToConnect">Ten bit device address of the form <see cref="DeviceAddress"/></param>
		/// <param name="isPublicDeviceAddress"><see langword="true"/> if the desired <paramref name="addressToConnect"/> is a Public Address; otherwise <see langword="false"/></param>
		/// <param name="connectionSettings">Desired connection settings</param>
		/// <returns></returns>
		protected abstract Task<IExtendedBleDeviceConnection> ConnectToBleDeviceByAddressImplementationAsync(DeviceAddress addressToConnect, bool isPublicDeviceAddress, IBleConnectionParameters connectionSettings = null);

		/// <inheritdoc/>
		public async Task<IBleProgrammableDevice> DiscoverBleDeviceAsync(IReadOnlyCollection<byte> identityResolvingKey, BleDeviceDiscoverySettings deviceDiscoverySettings = null, CancellationToken cancellationToken = default)
		{
			_ = identityResolvingKey.ThrowIfNull(nameof(identityResolvingKey));

			// An identity resolving key must be exactly 16 bytes. Any other length is rejected
			// before scanning.
			identityResolvingKey.Count.ThrowIfOutOfBounds(nameof(identityResolvingKey), 16, 16);

			// The caller's settings, or the object returned by DefaultBleDeviceDiscoverySettings,
			// are changed in place to run a passive scan that stops on the first device matching
			// this one key.
			deviceDiscoverySettings ??= DefaultBleDeviceDiscoverySettings;
			deviceDiscoverySettings.FilterByDeviceIdentifierOption = BleIdentifierFilterOption.DiscoverWhitelistedDevicesByIdentityResolvingKey;
			deviceDiscoverySettings.PassiveDiscovery = true;
			deviceDiscoverySettings.EndDiscoveryOnFirstResult = true;
			deviceDiscoverySettings.IdentityResolvingKeyFilterSet = new HashSet<IReadOnlyCollection<byte>>() { identityResolvingKey };

			var discoveredDevices = await DiscoverDevicesAsync(deviceDiscoverySettings, discoveryDuration: deviceDiscoverySettings.DiscoveryDuration, cancellationToken: cancellationToken).ConfigureAwait(false);

			// An empty result, or a first result that is not a BLE device, yields null.
			if (discoveredDevices?.FirstOrDefault() is not IBleProgrammableDevice foundBleDevice)
			{
				return null;
			}

			// Extra matches are only logged as a warning; the first device found is returned.
			if (discoveredDevices.Count() > 1)
			{
				Logger.Warn($"Transceiver serial: {SerialNumber ?? "Unknown"} of type: {ProgrammerType ?? "Unknown"} found more than one device with desired IRK.");
			}

			return foundBleDevice;
		}

		public virtual async Task<bool> GetIsFirmwareSupportedAsync()
		{
			// Version comparison treats null as lower than any version, so when
			// MinimumSupportedFirmwareVersion is not set, every firmware version counts as
			// supported.
			if (await GetProgrammerFirmwareVersionAsync().ConfigureAwait(false) < MinimumSupportedFirmwareVersion)
			{
				return false;
			}

			return true;
		}

		protected virtual Task ModifyOrClearResolvingListCallbackAsync(IBleDeviceIdentity bleDeviceIdentity)
		{
			return Task.CompletedTask;
		}

		public void RemoveDisconnectedConnectionFromActiveConnectionSet(DeviceAddress deviceAddress)
		{
			_ = Connections?.TryRemove(deviceAddress, out _);
		}

		public virtual Task<IBleDeviceIdentity> GetDeviceIdentityByAddressAsync(DeviceAddress address, bool isIdentityAddress)
		{
			// The second argument is the inverse of isIdentityAddress, so the store is told
			// whether the address is a resolvable one. If nothing is found, the result is null.
			IdentityStoreDictionary.TryGetValue(address, !isIdentityAddress, out var identity);
			return Task.FromResult(identity);
		}

		public virtual Task<IExtendedBleDeviceConnection> ConnectToBleDeviceAsync(IBleDeviceIdentityAddress deviceIdentity, IBleConnectionParameters connectionSettings = null)
		{
			// Connecting by identity address requires the bond keys to be in the store already.
			// Without them the call throws before any radio activity.
			if (!IdentityStoreDictionary.TryGetValue(deviceIdentity.IdentityAddress.Value, false, out _))
			{
				throw new InvalidOperationException($"Bond keys must be added to programmer {SerialNumber} of type {ProgrammerType}'s {nameof(IdentityStoreDictionary)} to connect directly by identity address.");
			}

			// The identity address is passed with isPublicDeviceAddress set to true.
			return ConnectToBleDeviceAsync(deviceIdentity.IdentityAddress.Value, isPublicDeviceAddress: true, connectionSettings);
		}

		public virtual Task<IBleProgrammableDevice> DiscoverBleDeviceAsync(IBleDeviceIdentityAddress deviceIdentityInformation, BleDeviceDiscoverySettings deviceDiscoverySettings = null, CancellationToken cancellationToken = default)
		{
			// Delegates to the key-based discovery, so the 16-byte rule applies to the identity's
			// resolving key.
			return DiscoverBleDeviceAsync(deviceIdentityInformation.IdentityResolvingKey, deviceDiscoverySettings, cancellationToken);
		}

		public virtual Version MinimumSupportedFirmwareVersion { get; }

		public BleTransceiverInfo BleTransceiverInformation => _info;

		public string Log(string log, [CallerMemberName] string method = "")
		{
			return BLELogging.LogString($"{GetType().Name}.{method} : {log} (SerialNumber={SerialNumber ?? "unknown"})", true);
		}

		public ValueTask DisposeAsync()
		{
			return DisposeAsyncCore();
		}

		/// <summary>
		/// Core asynchronous disposal method.
		/// <note type="important">Override from Dispose async to be called by Dispose Synchronously derived class can override Dispose to be syncrhonous version of Async model</note>
		/// </summary>
		protected virtual ValueTask DisposeAsyncCore()
		{

			if (!_disposed)
			{
				// The flag is set first, so a re-entrant or repeated call skips the whole body.
				_disposed = true;
				try
				{
					if (UserInterface is not null)
					{
						UserInterface.Dispose();
					}

					IdentityStoreDictionary?.Dispose();
				}
				finally
				{
					// The connection is marked closed even if disposing the dialog or the store
					// throws.
					IsOpen = false;
				}
			}

			return new ValueTask(Task.CompletedTask);
		}
	}
}
