#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.ComPort;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

using Nito.AsyncEx;

using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

#endregion

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga
{
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
	public class BluegigaProgrammerConnection : BleProgrammerConnection
	{
		#region Constants and Fields

		private class DiscoveryState
		{
			public DateTimeOffset DiscoveryStartTimestamp { get; set; }

			public BleDeviceDiscoverySettings DiscoverySettings { get; set; }
		}

		private const int DefaultRSSIThreshold = -80;

		/// <summary>
		/// Enables bond key management in the connection. Setting this to `false` is useful for testing or when using a different kind of security
		/// management system implementation to manage bond keys.
		/// </summary>
		public static bool EnableBondKeyManagement {
			get {
				Thread.MemoryBarrier();
				return _enableBondKeyManagementFlag == 1;
			}
			set
			{
				int original, current;
				do
				{
					original = _enableBondKeyManagementFlag;
					current = value ? 1 : 0;
				} while (Interlocked.CompareExchange(ref _enableBondKeyManagementFlag, current, original) != current);
			}
		}

		private static int _enableBondKeyManagementFlag = 1;

		private readonly CancellationTokenSource _disposalTokenSource = new();
		private readonly ConcurrentDictionary<BleAddress, BluegigaDeviceConnection> _currentConnectionInstances = new();
		private readonly AsyncLock _bondKeyInitializationLock = new();
		private readonly AsyncLock _singleConnectionAttemptLock = new();
		private readonly AsyncLock _discoveryLock = new();
		private readonly AsyncMonitor _discoveryPauseMonitor = new();
		private readonly AsyncManualResetEvent _pauseConnectIfScanningEvent = new(true);
		private readonly AsyncManualResetEvent _allowDiscoveryToResumeEvent = new(true);
		
		private bool _bondKeyManagementInitializationPerformed = false;
		private IVirtualComPort _comPort;
		private IBluegigaMessageApi _messageApi;
		private IBluegigaCommandTransactionAgent _commandTransactionAgent;
		private IBluegigaBondKeyPersistentStore _bondKeyPersistentStore;
		private IBleDeviceIdentity _programmerIdentity;
		
		private readonly BleTransceiverInfo _bleTransceiverInfo;
		private readonly IBluegigaVirtualComPortFactory _comPortFactory;
		private readonly IComPortConfiguration _comPortConfiguration;

		#endregion

		#region Constructor and Factory Methods

		public BluegigaProgrammerConnection(BleTransceiverInfo transceiverInfo, IBluegigaVirtualComPortFactory virtualComPortFactory, ICategorizedLogger logger, IComPortConfiguration optionalConfiguration = null)
			: base(transceiverInfo, logger) {
			_bleTransceiverInfo = transceiverInfo.ThrowIfNull(nameof(transceiverInfo));
			_comPortFactory = virtualComPortFactory.ThrowIfNull(nameof(virtualComPortFactory));
			_comPortConfiguration = optionalConfiguration;
		}

		#endregion

		#region IAsyncClosable and IAsyncDisposable Implementations

		/// <summary>
		/// Holds the bond-key lock throughout so no initialisation can reopen the port while it is
		/// being torn down. Cancelling the disposal token after the close aborts waits that are
		/// keyed to it.
		/// </summary>
		protected override async ValueTask DisposeAsyncCore()
		{
			var bondInitializationLockhandle = await _bondKeyInitializationLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false);
			try
			{
				await CloseImplementationAsync().ConfigureAwait(continueOnCapturedContext: false);

				_disposalTokenSource.Cancel();

				try
				{
					_comPort?.Dispose();
				}
				catch
				{
					// do nothing
				}

				await base.DisposeAsyncCore().ConfigureAwait(continueOnCapturedContext: false);
			}
			finally
			{
				bondInitializationLockhandle?.Dispose();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Blocks the calling thread until the asynchronous dispose finishes.
				DisposeAsyncCore().AwaitSynchronously();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Disposes every device connection and the message API while holding the single-attempt
		/// lock, so no connect runs during close. The bond-key flag is always cleared, so the next
		/// scan or connect runs initialisation again.
		/// </summary>
		private async Task CloseImplementationAsync(bool initializingBondKeyManagement = false)
		{
			using var lockHandle = await _singleConnectionAttemptLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false);
			try
			{
				foreach (var connection in _currentConnectionInstances.Values)
				{
					await connection.DisposeAsync().ConfigureAwait(continueOnCapturedContext: false);
				}

				_currentConnectionInstances.Clear();
				
				if (_messageApi is not null)
				{
					try
					{
						await _messageApi.PauseResponseConsumerTaskAsync().ConfigureAwait(continueOnCapturedContext: false);
					}
					catch
					{
						// do nothing
					}
					
					await _messageApi.DisposeAsync().ConfigureAwait(continueOnCapturedContext: false);
					_messageApi = null;
				}
			}
			finally
			{
				if (initializingBondKeyManagement)
				{
					// IsOpen is cleared only on this path. An ordinary close leaves IsOpen as it
					// was.
					IsOpen = false;
				}

				_bondKeyManagementInitializationPerformed = false;
			}
		}

		#endregion

		#region BleDeviceConnection Implementations

		[YAXSerializableField]
		public override string SerialNumber => _bleTransceiverInfo.Port;

		public override ProgrammerType ProgrammerType => ProgrammerType.Bluegiga;

		public override async Task<Version> GetProgrammerFirmwareVersionAsync()
		{
			// Waits for any bond-key initialisation to finish, because that replaces the
			// transaction agent this command uses.
			using var lockHandle = await _bondKeyInitializationLock.LockAsync(_disposalTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false);
			var versionResponse = await ((IGetProgrammerInfoCommand)new GetInfoCommand(_commandTransactionAgent)).GetProgrammerInfoAsync().ConfigureAwait(continueOnCapturedContext: false);
			return new Version(versionResponse.MajorVersion, versionResponse.MinorVersion, versionResponse.PatchVersion, versionResponse.BuildVersion);
		}

		public override Task<bool> GetIsFirmwareSupportedAsync()
		{
			return Task.FromResult(true);
		}

		internal static BleTransceiverInfo CreateInfoFromPortName(string portName)
		{
			portName.ThrowIfNullOrEmpty(nameof(portName));

			return new BleTransceiverInfo(portName, (string)ProgrammerType.Bluegiga, portName, BleTransceiverType.Bluegiga);
		}

		protected override async Task<IReadOnlyCollection<IProgrammableDevice>> ScanForDevicesAsync(BleDeviceDiscoverySettings bleScanSettingsOverride = null, IProgress<IProgrammableDevice> deviceReporter = null, CancellationToken cancellationToken = default)
		{
			ThrowExceptionIfDisposed();

			await PerformBondKeyInitializationRoutineIfRequiredAsync().ConfigureAwait(continueOnCapturedContext: false);
			using var callerAndDisposalToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposalTokenSource.Token);
			using var discoveryLockHandle = await _discoveryLock.LockAsync(callerAndDisposalToken.Token).ConfigureAwait(continueOnCapturedContext: false);

			var scanDurationComplete = false;
			var startTime = DateTimeOffset.UtcNow;
			bleScanSettingsOverride ??= DefaultBleDeviceDiscoverySettings;
			// A negative duration other than Timeout.InfiniteTimeSpan skips the timer. The loop
			// then breaks on its first round because durationLeft is below zero.
			if (bleScanSettingsOverride.DiscoveryDuration >= TimeSpan.Zero)
			{
				callerAndDisposalToken.CancelAfter(bleScanSettingsOverride.DiscoveryDuration);
			}

			var currentScanState = new DiscoveryState()
			{
				DiscoverySettings = bleScanSettingsOverride,
				DiscoveryStartTimestamp = startTime,
			};

			IReadOnlyCollection<IProgrammableDevice> discoveredDevices = null;
			try
			{
				while (!scanDurationComplete)
				{
					// wait for our lock on device connection results, pause, then attempt to connect if there was a queued connection request or the discovery duration ended,
					// and then repeat until the discovery timer end timestamp ends again
					// this logic allows discovery to catch up with under heavy load, while still allowing devices to connect during discovery scans
					await _allowDiscoveryToResumeEvent.WaitAsync(callerAndDisposalToken.Token).ConfigureAwait(continueOnCapturedContext: false);
					using (await _discoveryPauseMonitor.EnterAsync(callerAndDisposalToken.Token).ConfigureAwait(continueOnCapturedContext: false))
					{
						// a connect request queued between rounds runs before the next round starts
						if (!_allowDiscoveryToResumeEvent.IsSet)
						{
							continue;
						}

						// Reset while holding the monitor so a connect attempt that pulses during
						// this round blocks until the scan has been ended with
						// EndGapProcedureCommand.
						_pauseConnectIfScanningEvent.Reset();

						var currentTime = DateTimeOffset.UtcNow;

						// we want to wait until the starttime time + the timeout - current time.
						// because the discovery duration is a TimeSpan and the start time is the UTC timestamp of discovery start, the current timestamp offsets the amount of time
						// we've burnt up waiting for discovery to start

						// an infinite discovery duration keeps the scan running until it is paused for a connection or cancelled
						var infiniteDiscovery = bleScanSettingsOverride.DiscoveryDuration == Timeout.InfiniteTimeSpan;
						// Example: a 3 s duration with 1.2 s already spent waiting for the lock
						// leaves 1.8 s for this round. Once the total passes 3 s the loop breaks.
						var durationLeft = infiniteDiscovery
							? Timeout.InfiniteTimeSpan
							: bleScanSettingsOverride.DiscoveryDuration - (currentTime - startTime);
						if (!infiniteDiscovery && durationLeft < TimeSpan.Zero)
						{
							break;
						}

						// if the monitor task completes, that means there is a schedule hit to connect a device and we should return
						// if the duration period ends, or the linked token is cancelled from outside sources, then that means we should end the discovery-and-connect loop entirely
						using var scanOrWaitForPauseToConnectToken = CancellationTokenSource.CreateLinkedTokenSource(callerAndDisposalToken.Token);
						// Task.Delay accepts Timeout.InfiniteTimeSpan, so an infinite scan waits
						// only on the monitor, the scan itself or cancellation.
						var rhsDelayTask = Task.Delay(durationLeft, scanOrWaitForPauseToConnectToken.Token);
						var monitorWaitTask = _discoveryPauseMonitor.WaitAsync(scanOrWaitForPauseToConnectToken.Token);
						var bluegigaScanTask = PerformDiscoveryScanAndProcessResultsAsync(scanOrWaitForPauseToConnectToken.Token, bleScanSettingsOverride, deviceReporter);

						var whenAnyCompletedTasks = await Task.WhenAny(rhsDelayTask, monitorWaitTask, bluegigaScanTask)
							.ConfigureAwait(continueOnCapturedContext: false);

						// cancel the other tasks that we don't care about, or did not complete yet
						scanOrWaitForPauseToConnectToken.Cancel();

						// Only a pulse from a connect request makes the round "paused". Ending by
						// the delay or by the scan leaves wasPaused false, so the loop does not
						// wait for a connect to finish.
						var wasPaused = ReferenceEquals(whenAnyCompletedTasks, monitorWaitTask);
						try
						{
							try
							{
								await monitorWaitTask.ConfigureAwait(continueOnCapturedContext: false);
							}
							catch (OperationCanceledException)
							{
								// if the caller's token was canceled, do not start the connection attempt flow after the finally blocks below,
								// because we should be returning to the user instead
								if (cancellationToken.IsCancellationRequested)
								{
									wasPaused = false;
									throw;
								}

								// Cancellation here comes from the round token, the duration timer
								// or disposal. Disposal ends the loop with
								// ObjectDisposedException; the other causes fall through to ending
								// the scan.
								ThrowExceptionIfDisposed();
							}
						}
						finally
						{
							try
							{
								// Each round replaces the result, so the value returned is what
								// the last completed round found, not a union of all rounds.
								discoveredDevices = await bluegigaScanTask.ConfigureAwait(continueOnCapturedContext: false);
							}
							catch (OperationCanceledException)
							{
								// if cancellation was requested before the scan completed, the result is somewhat meaningless,
								// so ignore it and return an empty result without throwing
							}

							// stop the async discovery command, then loop back around to the top of the while loop to see if we should keep scanning for devices
							var endGapProcedureCommand = new EndGapProcedureCommand();

							// there is a possible deadlock here because there is some amount of time that is needed for the programmer to
							// process a procedure end command, if when we pressed the cancellation button this is called pretty quickly after
							// the scan_complete event was invoked because we exceeded the discovery timer, then it is possible that the
							// util responds with the firmware error "prrocedure is ongoing" and dies, forcing us to cycle the Bluegiga dongle
							await _commandTransactionAgent.ExecuteSynchronousCommandAsync(endGapProcedureCommand, _disposalTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false);
						}

						// if a device was planning to conenct before we started, after we're done, we want to allow that synchronous operation
						// to run.
						_pauseConnectIfScanningEvent.Set();
						if (wasPaused)
						{
							// if a wait was happening, then there was a connection attempt. wait for that attempt to finish before resuming scheduling. when it
							// does finish (successfully or otherwise), we can resume finding devices periodically.
							await _allowDiscoveryToResumeEvent.WaitAsync(callerAndDisposalToken.Token).ConfigureAwait(continueOnCapturedContext: false);
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				// if the timeout occurred because the source token was cancelled, then throw OperationCanceledException to the caller
				cancellationToken.ThrowIfCancellationRequested();
			}
			finally
			{
				// always release any waiting connection attempt, however discovery ended
				_pauseConnectIfScanningEvent.Set();
			}

			// Returns an empty collection, never null, when no round finished or every round was
			// cancelled before returning results.
			return discoveredDevices ?? Array.Empty<IProgrammableDevice>();
		}

		public override IBleConnectionParameters DefaultBleConnectionParameters => new BleConnectionParameters(10, 3000, 0);

		public override BleDeviceDiscoverySettings DefaultBleDeviceDiscoverySettings => new()
		{
			DiscoveryDuration = TimeSpan.FromSeconds(3),
			ManufacturerSpecificAdvertisementDataCompanyId = 0xBA,
			ExcludePreviouslyBondedDevicesFromCompanyIdFilter = true,
			FilterByDeviceIdentifierOption = BleIdentifierFilterOption.NoIdentifierFiltering,
			EndDiscoveryOnFirstResult = false,
			OnlyReportUniqueDevicesOnce = false,
			PassiveDiscovery = true,
			SignalStrengthFilteringThreshold = DefaultRSSIThreshold,
		};

		protected override async Task<IExtendedBleDeviceConnection> ConnectToBleDeviceByAddressImplementationAsync(DeviceAddress addressToConnect, bool isPublicDeviceAddress, IBleConnectionParameters connectionSettings = null)
		{
			ThrowExceptionIfDisposed();

			await PerformBondKeyInitializationRoutineIfRequiredAsync().ConfigureAwait(continueOnCapturedContext: false);

			var addressWithType = new BleAddress(addressToConnect, isPublicDeviceAddress);
			// Only one connection per address and address type is allowed. The check and the later
			// add are not atomic, so two calls for the same address can both pass this check.
			if (_currentConnectionInstances.ContainsKey(new BleAddress(addressToConnect, isPublicDeviceAddress)))
			{
				throw new InvalidOperationException($"A connection already exists with device {addressToConnect}");
			}

			BluegigaDeviceConnection deviceConnection = null;

			try
			{
				deviceConnection = new BluegigaDeviceConnection(addressWithType, _commandTransactionAgent, this, connectionSettings ?? DefaultBleConnectionParameters, _bondKeyPersistentStore, IdentityStoreDictionary, Logger, !EnableBondKeyManagement);
				await InvokeConnectionLogicWhileDiscoveryIsPausedAsync(deviceConnection).ConfigureAwait(continueOnCapturedContext: false);

				return deviceConnection;
			}
			catch
			{
				deviceConnection?.Dispose();
				throw;
			}
		}

		public override bool TryGetProgrammerBleDeviceIdentity(out IBleDeviceIdentity programmerBleDeviceIdentity)
		{
			programmerBleDeviceIdentity = null;
			if (!IsOpen)
			{
				return false;
			}

			programmerBleDeviceIdentity = _programmerIdentity;
			return true;
		}

		/// <summary>
		/// Overriden to implement bond key IRK searching.
		/// </summary>
		/// <param name="address"></param>
		/// <param name="isIdentityAddress"></param>
		/// <returns></returns>
		public override async Task<IBleDeviceIdentity> GetDeviceIdentityByAddressAsync(DeviceAddress address, bool isIdentityAddress)
		{
			var identity = await base.GetDeviceIdentityByAddressAsync(address, isIdentityAddress).ConfigureAwait(continueOnCapturedContext: false);
			// The persistent store is searched only when the base lookup finds nothing and
			// bond-key initialisation has completed. Otherwise the result is null.
			if (identity is null)
			{
				using (await _bondKeyInitializationLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false))
				{
					if (!_bondKeyManagementInitializationPerformed)
					{
						return null;
					}

					// search the 8 persistent store slots of the programmer for the identity address
					for (var i = 0; i < 8; ++i)
					{
						var slotIdentity = await _bondKeyPersistentStore.ReadPersistentStoreSlotContentsForIndexAsync(i).ConfigureAwait(continueOnCapturedContext: false);
						// If no slot matches, the loop ends with the identity still null.
						if (slotIdentity?.IdentityAddress?.Equals(address) ?? false)
						{
							identity = slotIdentity;
							break;
						}
					}
				}
			}

			return identity;
		}

		#endregion

		internal void RemoveConnectionFromConnectionMap(BluegigaDeviceConnection connection)
		{
			_currentConnectionInstances.TryRemove(connection.AddressWithType, out var _);
		}

		/// <summary>
		/// This is the same lock that serialises connect attempts and CloseImplementationAsync, so
		/// holding it blocks both.
		/// </summary>
		internal Task<IDisposable> AcquireConnectAndRetryEncryptionLockUntilDisposedAsync()
		{
			return _singleConnectionAttemptLock.LockAsync();
		}

		/// <summary>
		/// The order matters. Take the single-attempt lock, mark discovery as not allowed to
		/// resume, then pulse the scan loop. Then wait until the loop releases the pause event, and
		/// only then connect. The device is added to the map only after the connect succeeds.
		/// </summary>
		internal async Task InvokeConnectionLogicWhileDiscoveryIsPausedAsync(BluegigaDeviceConnection deviceConnection)
		{
			using var singleAttemptLockHandle = await _singleConnectionAttemptLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false);

			try
			{
				using (await _discoveryPauseMonitor.EnterAsync(_disposalTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false))
				{
					// Reset inside the monitor so a scan round that wakes from the pulse sees this
					// flag before it starts another round.
					_allowDiscoveryToResumeEvent.Reset();

					// send a signal to any waiters that a connection request has been queued
					_discoveryPauseMonitor.PulseAll();
				}

				// wait for discovery to pause if a device discovery operation is in progress
				await _pauseConnectIfScanningEvent.WaitAsync(_disposalTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false);

				await deviceConnection.ConnectAsyncImplementation().ConfigureAwait(continueOnCapturedContext: false);
			}
			catch
			{
				deviceConnection.Dispose();
				throw;
			}
			finally
			{
				// let device discovery scanning resume whether or not the connection attempt succeeded
				_allowDiscoveryToResumeEvent.Set();
			}

			// Runs only after a successful connect. A failed attempt disposes the connection and
			// rethrows before reaching here.
			_currentConnectionInstances.TryAdd(deviceConnection.AddressWithType, deviceConnection);
		}

		private async Task<IReadOnlyCollection<IProgrammableDevice>> PerformDiscoveryScanAndProcessResultsAsync(CancellationToken cancellationToken, BleDeviceDiscoverySettings bleScanSettingsOverride, IProgress<IProgrammableDevice> deviceReporter)
		{
			// link the caller's token so the scan can be cancelled
			using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

			IBleDiscoverySessionResults discoveredDevices = null;
			IBleAdvertisementFilter adFilter = null;

			void ProcessDiscoveryEvent(object sender, PeripheralDiscoveredEvent evt)
			{
				try
				{
					if (linkedTokenSource.Token.IsCancellationRequested)
					{
						return;
					}

					// An address type of 0 is passed on unchanged. Any other type is treated as
					// random and its subtype is read from the address.
					var addressType = evt.AddressType == 0
						? BleDeviceAddressType.Public
						: evt.AdvertiserAddress.GetSubTypeOfRandomAddress();
					var deviceInfo = new BleDeviceAddress(evt.AdvertiserAddress, addressType);

					// early exit to avoid further processing if the signal strength check threshold is not met
					if (!adFilter.EagerlyCheckIfSignalStrengthThresholdFilterPasses(evt.Rssi))
					{
						return;
					}

					// early exit if the device doesn't meet the address filtering requirements
					if (!adFilter.EagerlyCheckIfDeviceAddressFilterPasses(ref deviceInfo))
					{
						return;
					}

					// parse the raw advertising payload into advertising data structures grouped by type
					Dictionary<AdvertisingDataType, List<IBleAdvertisingData>> adsGroupedByTypeValue = null;
					// Payloads of 3 bytes or fewer are not parsed and the dictionary stays null.
					if (evt.ScanResponseData.DataLength > 3)
					{
						try
						{
							adsGroupedByTypeValue = BleAdvertisingData.ParseRawAdvertisingDataPayloadAsAdvertisingDataStructures(
								evt.ScanResponseData.Data.ToArray(), false);
						}
						catch (Exception serializationEx)
						{
							Logger.Debug(
								$"Caught unhandled exception {serializationEx.Message} attempting to parse ad data with raw bytes {evt.ScanResponseData.Data.ToArray().ToHexString(" ")}");
							return;
						}
					}

					List<IBleAdvertisingData> scanResponseAds = null;
					adsGroupedByTypeValue?.TryGetValue(AdvertisingDataType.None, out scanResponseAds);

					if (!adFilter.EagerlyCheckExtendedAndOrLegacyAdFiltersAndRemoveUnwantedAds(scanResponseAds))
					{
						return;
					}

					Logger.Debug(() => evt.ToString());

					var isLegacyAdvertisement = evt.AdType == 0 ||
					                            evt.AdType == 4;

					var isAdvertisement = isLegacyAdvertisement || evt.AdType == 6;

					// Throws when the payload was not parsed. The outer catch then logs it at
					// debug level and drops the advertisement.
					var adDataGroupedByTypeValue = adsGroupedByTypeValue.ToDictionary(
						x => x.Key,
						x => x.Value.AsReadOnlyList());

					var bleAdvertisement = new BleAdvertisement(
						ref deviceInfo,
						evt.Rssi,
						adDataGroupedByTypeValue,
						isAdvertisement,
						isLegacyAdvertisement);

					// the ad is checked again against the full discovery settings after parsing it
					var discoveryInfo = adFilter.CreateDiscoveryInformationIfAdMeetsDiscoverySettings(ref bleAdvertisement);
					if (discoveryInfo is null)
					{
						return;
					}

					discoveredDevices.ProcessDiscoveryInformation(ref deviceInfo, discoveryInfo);
				}
				catch (Exception ex)
				{
					// prevent exceptions from being eaten in the parallel processing code by wrapping the entire block in exception handling
					// and report them as debug-level exceptions
					Logger.Debug($"Caught unhandled exception {ex.Message} in the Bluegiga advertisement data parsing and dispatching routine.", ex);
				}
			}

			// Interval and window are in 0.625 ms units: 32 × 0.625 = 20 ms. An equal window and
			// interval mean the radio scans continuously.
			var scanParametersCommand = new SetScanParametersCommand(
				32, // hardcoded to 20ms interval
				32, // hardcoded 20 ms window
				bleScanSettingsOverride.PassiveDiscovery);
			await _commandTransactionAgent.ExecuteSynchronousCommandAsync(scanParametersCommand, linkedTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false);

			// discovery mode 2 (observation) for passive discovery, 1 (generic) otherwise
			var discoveryCommand = new DiscoverPeripheralsCommand((byte)(bleScanSettingsOverride.PassiveDiscovery
				? 2
				: 1));

			// route incoming events into a local function - this will be unregistered later to avoid
			// holding a reference to this method's captured state
			(discoveredDevices, adFilter) = GetDiscoverySessionAndAdFilter(
				bleScanSettingsOverride,
				linkedTokenSource,
				deviceReporter,
				true);

			try
			{
				discoveryCommand.AdvertisementReceived += ProcessDiscoveryEvent;

				// any exceptions that are non-OperationCanceled exceptions will be bubbled out of this method so that the caller has the chance to know what the issue was
				await _commandTransactionAgent.ExecuteAsynchronousCommandAsync<PeripheralDiscoveredEvent>(discoveryCommand, linkedTokenSource.Token, Timeout.InfiniteTimeSpan).ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (OperationCanceledException)
			{
				// mask it here, we have a linked cancel token and a fixed timer to cancel it, so ignore it and return
				// the devices discovered so far as the result
			}
			finally
			{
				// Unsubscribed in every outcome so late events cannot reach this method's captured
				// filter and result set.
				discoveryCommand.AdvertisementReceived -= ProcessDiscoveryEvent;
			}

			return discoveredDevices.DiscoveredDevices.Values.AsReadOnlyCollection();
		}

		/// <summary>
		/// Runs before every scan and connect. Only the first call after open or close does the
		/// work, and a failure closes everything before rethrowing so the next call retries from
		/// scratch.
		/// </summary>
		private async Task PerformBondKeyInitializationRoutineIfRequiredAsync()
		{
			using var lockHandle = await _bondKeyInitializationLock.LockAsync(_disposalTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false);
			if (!_bondKeyManagementInitializationPerformed)
			{
				Logger.Info($"Bluegiga programmer {SerialNumber} has not had the required initialization logic performed to manage bond keys. Doing so now.");

				try
				{
					if (EnableBondKeyManagement)
					{
						// Closed first because the bond-management path resets the dongle and
						// builds new port and message objects.
						await CloseImplementationAsync().ConfigureAwait(continueOnCapturedContext: false);
					}

					await InitializeProgrammerConnectionAsync(initializeBondManagement: true).ConfigureAwait(continueOnCapturedContext: false);
				}
				catch
				{
					Logger.Error($"Failed to initialize bond key management on Bluegiga programmer {SerialNumber}.");
					await CloseImplementationAsync().ConfigureAwait(continueOnCapturedContext: false);
					throw;
				}
			}
		}

		private void ThrowExceptionIfDisposed()
		{
			if (_disposalTokenSource.IsCancellationRequested)
			{
				throw new ObjectDisposedException("The Bluegiga programmer connection is disposed.");
			}
		}

		/// <summary>
		/// Creates the objects required to talk to the device over USB. But does not open the communication channel.
		/// </summary>
		private async Task InitializeCommunicationDependenciesAsync()
		{
			// Every call builds a fresh port, message API and transaction agent, and drops the
			// identity and store tied to the old ones.
			if (_messageApi is not null)
			{
				await _messageApi.DisposeAsync().ConfigureAwait(continueOnCapturedContext: false);
			}

			_comPort?.Dispose();

			_comPort = _comPortFactory.CreateBluegigaVirtualComPort(_bleTransceiverInfo.Port, _comPortConfiguration);

			var packetApi = new BluegigaMessageApi(_comPort, Logger);

			_messageApi = packetApi;

			_commandTransactionAgent = new BluegigaCommandTransactionAgent(_messageApi, Logger);

			_programmerIdentity = null;
			_bondKeyPersistentStore = null;
		}

		protected override Task OpenImplementationAsync(CancellationToken cancellationToken = default)
		{
			return InitializeProgrammerConnectionAsync();
		}

		/// <summary>
		/// Initializes the bluegiga device com port object and message and transaction API objects, and runs the
		/// commands needed to make the basic device operation state work in this application. 
		/// </summary>
		/// <param name="initializeBondManagement">Whether the bond key management code, which is separate from initialization because it requires a device reset, should be invoked instead.</param>
		private async Task InitializeProgrammerConnectionAsync(bool initializeBondManagement = false)
		{
			// The bond-management path runs on a connection that is already open, so only a plain
			// open is refused when IsOpen is true.
			if (IsOpen && !initializeBondManagement)
			{
				throw new InvalidOperationException("Cannot open an already open programmer connection.");
			}

			await InitializeCommunicationDependenciesAsync().ConfigureAwait(continueOnCapturedContext: false);
			
			await _messageApi.OpenAsync().ConfigureAwait(continueOnCapturedContext: false);

			// Bluegiga docs say GAP procedure must be explicitly terminated before others can be issued
			var endGapProcedureCommand = new EndGapProcedureCommand();
			await _commandTransactionAgent.ExecuteSynchronousCommandAsync(endGapProcedureCommand, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);

			var deviceAddress = await ((IGetProgrammerDeviceAddressCommand)new GetProgrammerDeviceAddressCommand(_commandTransactionAgent)).ReadProgrammerDeviceAddressAsync()
				.ConfigureAwait(continueOnCapturedContext: false);

			_programmerIdentity = new BleDeviceIdentity(deviceAddress, new IdentityResolvingKeyCollection(
				Enumerable.Repeat(0, 16).Select(x => (byte) x).ToArray()));
			var getStatusCommand = new GetConnectionStatusCommand(_commandTransactionAgent);

			var readSlotCommand = new ReadPersistentStoreSlotContentsCommand(_commandTransactionAgent, new BleDeviceIdentityPersistentStoreFactory(), Logger,
				EnableBondKeyManagement
					? 0x0006
					: 0x0);

			var writeSlotCommand = new WritePersistentStoreSlotContents(_commandTransactionAgent, Logger);

			// A plain open stops here. With bond keys disabled, it also clears bonds, turns
			// bonding on and builds the store before it returns. With bond keys enabled the store
			// is left null until the first scan or connect triggers the reset path below.
			if (!initializeBondManagement || !EnableBondKeyManagement)
			{
				if (!EnableBondKeyManagement)
				{
					// erase the persisent store
					var eraseBondsCommand = new ClearBondKeysCommand();
					await _commandTransactionAgent.ExecuteSynchronousCommandAsync(eraseBondsCommand).ConfigureAwait(continueOnCapturedContext: false);

					// enable bonding
					var configureBondingCommand = new EnableBondingCommand(true);
					await _commandTransactionAgent.ExecuteSynchronousCommandAsync(configureBondingCommand).ConfigureAwait(continueOnCapturedContext: false);

					// configure the security manager
					var setSecurityManagerParametersCommand = new SetSecurityManagerParameters(false, IoCapabilities.NoInputNoOutput, 16);
					await _commandTransactionAgent.ExecuteSynchronousCommandAsync(setSecurityManagerParametersCommand).ConfigureAwait(continueOnCapturedContext: false);

					_bondKeyPersistentStore = await BluegigaBondKeyPersistentStore.CreateAsync(	_commandTransactionAgent, readSlotCommand, writeSlotCommand, getStatusCommand, Logger, !EnableBondKeyManagement)
						.ConfigureAwait(continueOnCapturedContext: false);
					_bondKeyManagementInitializationPerformed = true;

				}

				// delay needed for init routine to complete and persist its data
				await Task.Delay(TimeSpan.FromMilliseconds(250)).ConfigureAwait(continueOnCapturedContext: false);

				IsOpen = true;
				return;
			}

			// start connection part of bond key management initialization
			// reset the device for initialization since the IRK bonding commands are only allowed
			// firmware state-specific windows
			await OpenConnectionForBondKeyManagementAsync(clearPersistentStore: true).ConfigureAwait(continueOnCapturedContext: false);
			
			// disable bonding while the store is erased
			var disableBondingCommand = new EnableBondingCommand(false);
			await _commandTransactionAgent.ExecuteSynchronousCommandAsync(disableBondingCommand).ConfigureAwait(continueOnCapturedContext: false);

			// erase entire device identity store
			var eraseSlotCommand = new WritePersistentStoreSlotContents(_commandTransactionAgent, Logger);
			// Eight matches the slot count searched in GetDeviceIdentityByAddressAsync; both loops
			// must stay in step.
			for (var i = 0; i < 8; ++i)
			{
				await eraseSlotCommand.WritePersistentStoreSlotContentsAsync(FakeReferenceDeviceIdentity, i, toggleBonding: false).ConfigureAwait(continueOnCapturedContext: false);
			}

			// since there is no published documentation on programmatically erasing the store, use a hardcoded slot information blob
			// persist the key to the store
			var slot1StatusValue = 0x0007;
			var bondCountOffsetFromStartOfStore = 0;

			var bogusBlob = Enumerable.Repeat(0, 16).Select(x => (byte) x).ToArray();

			var eraseStatusBondSlotCommand = new PersistentStoreWriteKeyCommand((PersistentStoreKey)(ushort) slot1StatusValue, bondCountOffsetFromStartOfStore, bogusBlob);
			await _commandTransactionAgent.ExecuteSynchronousCommandAsync(eraseStatusBondSlotCommand).ConfigureAwait(continueOnCapturedContext: false);

			// same as above for erase, this are hardcoded useless bytes
			var slot2StatusValue = 0x0002;
			const int slot2BondCountOffsetFromStartOfStore = 0;
			var disabledSlot2Blob = new byte[] { 255 };
			var eraseSecondSlotCommand = new PersistentStoreWriteKeyCommand((PersistentStoreKey)(ushort) slot2StatusValue, slot2BondCountOffsetFromStartOfStore, disabledSlot2Blob);
			await _commandTransactionAgent.ExecuteSynchronousCommandAsync(eraseSecondSlotCommand).ConfigureAwait(continueOnCapturedContext: false);

			// allow devices to bond again
			disableBondingCommand = new EnableBondingCommand(true);
			await _commandTransactionAgent.ExecuteSynchronousCommandAsync(disableBondingCommand).ConfigureAwait(continueOnCapturedContext: false);
			
			var programmerResetStatusBondSlotCommandAfterBond = new PersistentStoreWriteKeyCommand((PersistentStoreKey)(ushort) slot1StatusValue, bondCountOffsetFromStartOfStore, bogusBlob);
			
			// re-open the connection so any subsequent commands work (and the module does not immediately halt reponding to them after being reset)
			await OpenConnectionForBondKeyManagementAsync(clearPersistentStore: false).ConfigureAwait(continueOnCapturedContext: false);

			await _commandTransactionAgent.ExecuteSynchronousCommandAsync(programmerResetStatusBondSlotCommandAfterBond).ConfigureAwait(continueOnCapturedContext: false);
			
			_bondKeyPersistentStore = await BluegigaBondKeyPersistentStore.CreateAsync(_commandTransactionAgent, readSlotCommand,
				writeSlotCommand, getStatusCommand, Logger, !EnableBondKeyManagement).ConfigureAwait(continueOnCapturedContext: false);

			var readAllBondStatusCommand = new ReadAllBondSlotAttributesCommand(_commandTransactionAgent);
			var bondStatuses = await ((IReadAllBondSlotAttributesCommand)readAllBondStatusCommand).ReadBondStatusesAsync().ConfigureAwait(continueOnCapturedContext: false);

			// At least one bond slot must report back after the rewrite, or initialisation throws
			// and the caller closes the connection.
			if (bondStatuses.Count < 1)
			{
				Logger.Error($"There was a problem initializing the persistent store on the Bluegiga programmer {SerialNumber}; the read bonds command did not return at least one bond.");
				throw new BleProgrammerCommunicationException($"Failed to initialize the persistent store for Bluegiga programmer {SerialNumber}");
			}

			// write the disabled value to the second key again
			var settingBondCountValue = 0x0002;
			const int settingBondCountOffsetFromStartOfStore = 0;
			var disabledBlob = new byte[] { 255 };
			var disableBondingCommand2 = new PersistentStoreWriteKeyCommand((PersistentStoreKey)(ushort) settingBondCountValue, settingBondCountOffsetFromStartOfStore, disabledBlob);
			await _commandTransactionAgent.ExecuteSynchronousCommandAsync(disableBondingCommand2).ConfigureAwait(continueOnCapturedContext: false);

			_bondKeyManagementInitializationPerformed = true;

			// delay needed for init routine to complete and persist its data
			await Task.Delay(TimeSpan.FromMilliseconds(250)).ConfigureAwait(continueOnCapturedContext: false);

			IsOpen = true;
		}

		private async Task OpenConnectionForBondKeyManagementAsync(bool clearPersistentStore = true)
		{
			// The message API is opened, then its consumer is paused so the reset response is read
			// directly, since the reset drops the serial port.
			await _messageApi.OpenAsync().ConfigureAwait(continueOnCapturedContext: false);
			await _messageApi.PauseResponseConsumerTaskAsync().ConfigureAwait(continueOnCapturedContext: false);
			
			// reset the programmer to allow the bonds to be manipulated
			var programmerResetCommand = new ResetProgrammerCommand();
			await _messageApi.SendMessageAndGetResponseAsync(programmerResetCommand.Request, false, null, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);

			// give the programmer a second to reset
			await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(continueOnCapturedContext: false);

			// retry opening the COM port a limited number of times after the reset
			var openAttemptsMax = 10;
			var delayBetweenAttempts = TimeSpan.FromSeconds(0.5);
			// After the initial 1 s wait there are up to 11 open attempts, 0.5 s apart: the first
			// plus 10 retries. The 11th failure rethrows. Disposal cancels the wait between
			// attempts.
			while (!_comPort.IsOpen)
			{
				try
				{
					_comPort.Open();
				}
				catch (Exception ex)
				{
					if (openAttemptsMax-- <= 0)
					{
						Logger.Error($"Failed to reopen COM port {_comPort.PortLabel} after resetting the Bluegiga programmer.", ex);
						throw;
					}

					await Task.Delay(delayBetweenAttempts, _disposalTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false);
				}
			}

			await _messageApi.OpenAsync().ConfigureAwait(continueOnCapturedContext: false);

			if (clearPersistentStore)
			{
				var clearPersisentStoreCommand = new ClearBondKeysCommand();
				await _commandTransactionAgent.ExecuteSynchronousCommandAsync(clearPersisentStoreCommand).ConfigureAwait(continueOnCapturedContext: false);

				var clearSlot0Command = new PersistentStoreEraseKeyCommand(PersistentStoreKey.BondHandleSlotIndexBitmap, 0);
				await _commandTransactionAgent.ExecuteSynchronousCommandAsync(clearSlot0Command).ConfigureAwait(continueOnCapturedContext: false);
			}

			var allowMultipleBondsCommand = new EnableBondingCommand(true);
			await _commandTransactionAgent.ExecuteSynchronousCommandAsync(allowMultipleBondsCommand).ConfigureAwait(continueOnCapturedContext: false);

			var securityManagerCommand = new SetSecurityManagerParameters(false, IoCapabilities.NoInputNoOutput, 16);
			await _commandTransactionAgent.ExecuteSynchronousCommandAsync(securityManagerCommand).ConfigureAwait(continueOnCapturedContext: false);
		}
		
		/// <summary>
		/// Zeroed identity used only to overwrite store slots during bond-management
		/// initialisation.
		/// </summary>
		private static readonly IBleDeviceIdentity FakeReferenceDeviceIdentity = new BleDeviceIdentity(
			DeviceAddress.Parse("000000000000"),
			new IdentityResolvingKeyCollection(Enumerable.Repeat(0, 16).Select(x => (byte) x)),
			new BleDeviceBondKeys(null, Enumerable.Repeat(0, 16).Select(x => (byte) x).ToArray(), 0, Enumerable.Repeat(0, 8).Select(x => (byte) x).ToArray(), false));
	}
}
