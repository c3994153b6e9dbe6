#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.DataTracking.DataTrackingObjects;
using Nito.AsyncEx;

#endregion

namespace ProFit.Framework.Communications.Connection
{
	/// <summary>
	/// Implements IDeviceConnection for a physical (wired) device.
	/// </summary>
	public class ProFitWiredConnection : IProFitWiredDeviceConnection
	{
		private readonly IWiredDeviceConnection _wiredDeviceConnection;
		private CancellationTokenSource _cancellationTokenSource;
		private readonly TimeSpan _pingFrequency;
		private readonly BatteryVoltageTracker _voltageMonitor;
		private bool? _isBadCableDetected;
		private readonly AsyncLock _connectionLock = new AsyncLock();
		private bool _batteryStatusPollingEnabled;
		private IProtocol _protocol;

		/// <summary>
		/// Cancel any pending actions.
		/// </summary>
		public void CancelPendingActions()
		{
			// Cancelling under the lock means no poll that holds the lock sees polling still
			// enabled after this returns, so no further battery command is sent once the caller
			// has cancelled.
			using (_connectionLock.Lock())
			{
				_cancellationTokenSource?.Cancel();
				_batteryStatusPollingEnabled = false;
			}
		}

		/// <summary>
		/// Cancellation Token which signals when things should be stopped.
		/// </summary>
		public CancellationToken CancellationToken { get; }

		/// <summary>
		///     Constructor for a wired connection.
		/// </summary>
		/// <param name="wiredDeviceConnection">
		///     A physically wired connection to an aid that has been setup and is ready to run FCP
		///     across.
		/// </param>
		/// <param name="pingFrequency">How often to assume aid might be disconnected via checks in milliseconds</param>
		public ProFitWiredConnection(IWiredDeviceConnection wiredDeviceConnection, int pingFrequency = 0)
		{
			// A null wired connection fails here rather than later, when every property that
			// forwards to it would throw.
			_wiredDeviceConnection = wiredDeviceConnection.ThrowIfNull(nameof(wiredDeviceConnection));
			// Zero, the default, leaves the check loop off, because StartConnectionCheckLoop only
			// starts it when this span is above zero.
			_pingFrequency = TimeSpan.FromMilliseconds(pingFrequency);
			_cancellationTokenSource = new CancellationTokenSource();
			CancellationToken = _cancellationTokenSource.Token;
			// TimeSpan.Milliseconds is only the milliseconds part of the span, from 0 to 999, not
			// the whole length. A frequency of 2500 ms gives the tracker 500.
			_voltageMonitor = new BatteryVoltageTracker(_pingFrequency.Milliseconds);
		}

		/// <summary>
		/// Indicates that the properties of the object have changed.
		/// </summary>
		public event EventHandler ConnectionChanged;

		/// <summary>
		/// Indicates that the battery is failing and the cable needs to be replaced.
		/// </summary>
		public bool? IsBadCableDetected
		{
			get
			{
				using (_connectionLock.Lock())
				{
					return _isBadCableDetected;
				}
			}

			private set
			{
				// The event is raised after the lock is released, so a handler that reads
				// IsBadCableDetected or calls back into this connection does not try to take a
				// lock already held on this path.
				var changed = false;

				using (_connectionLock.Lock())
				{
					// The event is raised only on a real change, so writing the same value on
					// every poll stays silent.
					if(_isBadCableDetected != value)
					{
						_isBadCableDetected = value;
						changed = true;
					}
				}

				if(changed)
				{
					ConnectionChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Enable checking for low battery status when doing a ping in the event loop.
		/// </summary>
		/// <param name="enable">Whether to enable or disable pinging for low battery status.</param>
		public void EnableBatteryStatusPolling(bool enable = true)
		{
			using (_connectionLock.Lock())
			{
				_batteryStatusPollingEnabled = enable;
			}
		}

		/// <summary>
		/// Get a pre-formatted string describing the battery voltage and duration.
		/// </summary>
		/// <returns></returns>
		public string GetBatterySummary()
		{
			return _voltageMonitor.GetSummary();
		}

		/// <summary>
		/// Create the Piccolo protocol including a logical device connection to the aid on
		/// access point 5.
		/// </summary>
		/// <param name="identifyCommandFactory">
		///     If non-null, the factory to use for creating a command to identify the
		///     application.
		/// </param>
		public async Task CreateProtocolAsync(IIdentifyCommandFactory identifyCommandFactory = null)
		{
			var logger = Logger.Common().BindCategory();
			logger.Info(FormattableString.Invariant($"Getting Application ID for {_wiredDeviceConnection.Side}."));
			// The application ID is read before any protocol is built. An aid whose ID is not a
			// Piccolo one returns early with no protocol, no programming mode and no versions set.
			ApplicationId = await _wiredDeviceConnection.IdentifyApplicationIdAsync(Logger.Common().BindCategory(this), identifyCommandFactory).ConfigureAwait(false);
			if (!PRINOZO.FCP.Protocols.Protocol.IsPiccoloProtocolApplicationId(ApplicationId))
			{
				return;
			}

			logger.Info(FormattableString.Invariant($"Creating protocol for {_wiredDeviceConnection.Side}."));
			var piccoloProtocol = await FirmwareProtocolFactory.Common.CreatePiccoloProtocolAsync(_wiredDeviceConnection, ApplicationId, logger: null).ConfigureAwait(false);
			Protocol = piccoloProtocol;

			var enteredProgrammingMode = false;
			try
			{
				// A throw here is logged and treated like a refusal, so every failure to enter
				// programming mode ends in the InvalidOperationException below.
				enteredProgrammingMode = await Protocol.AsPiccoloProtocol().Services.Programming.Device.EnterProgrammingModeAsync(forceReinitOnWirelessReconnectionTimeout: true, forceExitProgrammingModeOnWirelessInactivityTimeout: false, cancellationToken: CancellationToken).ConfigureAwait(false);
			}
			catch(Exception e)
			{

				logger.Error(FormattableString.Invariant($"Error entering programming mode for {_wiredDeviceConnection.Side}."), e);
			}

			if(!enteredProgrammingMode)
			{
				throw new InvalidOperationException("The aid cannot be programmed because it is already being programmed via another connection.");
			}

			var commandProcessor = Protocol.GetComponent<IPiccoloCommandProcessor>();
			var piccolo = Protocol.AsPiccoloProtocol();
			var getFirmwareVersionCommand = piccolo.Services.Programming.Device.GetFirmwareVersionV1.CreateCommand();
			var getFittingCompatibilityCommand = piccolo.Services.Programming.Device.GetFittingCompatibilityV1.CreateCommand();
			var getUptimeCommand = piccolo.Services.Programming.Device.System.GetUpTimeV1.CreateCommand();
			// The numbers 203 and 5 are passed to the command factory as they stand. Their result
			// is logged and used as the boot count.
			var getBootCountCommand = piccolo.Services.Programming.Lpi.GetParameterById.CreateGetParameterByIdAsIntCommand(203, 5);
			var getHearingAidExceptionLogCommand = piccolo.Services.Programming.Afs.ReadExceptionLogV1.CreateCommand(0, 0);
			var getHearingAidExceptionTraceCommand = piccolo.Services.Programming.Afs.ReadExceptionTraceV1.CreateCommand(0, 0);

			// One timestamp is used for the log line and for the exception log parsing, so the
			// boot time they report agrees.
			DateTimeOffset now = DateTimeOffset.Now;

			try
			{
				// All six commands run as one batch. If any of them fails, the catch below logs
				// the error and rethrows, and the versions stay unset.
				var (firmwareVersion, fittingCompatibility, timeWentOutOfProgrammingMode, bootCount, exceptionLogResponse,
					exceptionTraceResponse) = await commandProcessor.ExecuteCommandsAsync(getFirmwareVersionCommand,
						getFittingCompatibilityCommand,
						getUptimeCommand, getBootCountCommand, getHearingAidExceptionLogCommand,
						getHearingAidExceptionTraceCommand, CancellationToken).ConfigureAwait(false);
				// The uptime is rounded to whole seconds for the log line only. Subtracting it
				// from now gives the time the aid booted.
				logger.Info(FormattableString.Invariant($"{Side} aid: Current boot count {bootCount}, booted {Math.Round(timeWentOutOfProgrammingMode.TotalSeconds, 0, MidpointRounding.AwayFromZero)} seconds ago at {now.Subtract(timeWentOutOfProgrammingMode)}."));
				HearingAidExceptionLog =
					await piccolo.GetComponent<IHearingAidExceptionService>().ParseHearingAidExceptionLogAsync(exceptionLogResponse, null, now, bootCount, timeWentOutOfProgrammingMode, true, exceptionTraceResponse, CancellationToken).ConfigureAwait(false);

				// A log with no frames and no BLE fault data is stored as null, so callers can
				// test for null rather than for an empty log.
				if(HearingAidExceptionLog.ExceptionLog.Frames.Count == 0 &&
				   string.IsNullOrEmpty(HearingAidExceptionLog.BleFaultLogAsABase64String))
				{
					HearingAidExceptionLog = null;
				}

				// This call is not awaited, so the versions below are assigned without waiting for
				// the logging to finish.
				ProFitConnectionFactory.LogHearingAidExceptionsAsync($"{Side} aid", HearingAidExceptionLog, null, logger);
				FirmwareVersion = firmwareVersion;
				FirmwareConfigurationVersion = fittingCompatibility;
			}
			catch (Exception ex)
			{
				logger.Error(FormattableString.Invariant($"Error executing batched connection commands for {_wiredDeviceConnection.Side}."), ex);
				throw;
			}
		}

		/// <summary>
		/// Setter for the protocol.
		/// </summary>
		/// <param name="protocol">The new protocol.</param>
		public void UpdateProtocol(IProtocol protocol)
		{
			Protocol = protocol;
		}

		/// <summary>
		/// Create the Piccolo protocol including a logical device connection to the aid on access point 5.
		/// </summary>
		/// <returns></returns>
		public async Task ReCreateProtocolAsync()
		{
			// This always passes no identify command factory, even if the first creation used one.
			await CreateProtocolAsync();
		}


		/// <summary>
		/// Starts the async loop that checks device connections.
		/// </summary>
		public void StartConnectionCheckLoop()
		{
			if(_pingFrequency.TotalMilliseconds > 0)
			{
				// The loop runs on the thread pool and is not awaited. It ends when the token is
				// cancelled or a check finds the link gone.
				Task.Run(async() => await RunConnectionCheckLoop(), CancellationToken);
			}
		}

		/// <summary>
		///     When this connection occurred (DateTimeOffset.MinValue when not connected)
		/// </summary>
		public DateTimeOffset ConnectionStartTime => !IsClosed ? _wiredDeviceConnection.ConnectionStartTime : DateTimeOffset.MinValue;

		public PRINOZO.Common.ComponentFramework.Data.Side Side => !IsClosed ? _wiredDeviceConnection.Side : default(PRINOZO.Common.ComponentFramework.Data.Side);

		public bool IsWireless => false;

		public DeviceAddress DeviceAddress => !IsClosed ? _wiredDeviceConnection.DeviceAddress : DeviceAddress.None;

		/// <summary>
		///     Subscribe to this event and if we drop connection, inform the subscriber
		///     what happened. Pass the connection to this event
		/// </summary>
		public event EventHandler ConnectionDropped;

		/// <summary>
		/// Used to inform that a connection was recreated after a wireless disconnection.
		/// </summary>
		public event EventHandler ConnectionRestored;

		/// <summary>
		///     IsConnected tests a device connection to see if it's still connected.
		/// </summary>
		/// <returns>True if connected; otherwise false</returns>
		public bool IsConnected()
		{
			return !IsClosed && _wiredDeviceConnection.IsConnected();
		}

		/// <summary>
		///     IsConnected Async tests a device connection to see if it's still connected.
		/// </summary>
		/// <returns>True if connected; otherwise false</returns>
		public async Task<bool> IsConnectedAsync()
		{
			// Once closed or cancelled, this returns false without touching the device, and
			// ConnectionDropped is not raised again.
			if(IsClosed || CancellationToken.IsCancellationRequested)
			{
				return false;
			}

			var isStillConnected = false;

			try
			{
				bool? isBadCableDetected = null;

				// Waiting for the lock honours the token. If cancellation arrives while waiting,
				// the catch below counts it as a dropped link.
				using(await _connectionLock.LockAsync(CancellationToken).ConfigureAwait(false))
				{
					isBadCableDetected = _isBadCableDetected;

					// With battery polling on and a Piccolo protocol present, a successful battery
					// read counts as proof of connection, and the physical check is skipped.
					if(_batteryStatusPollingEnabled && _protocol is IPiccoloProtocol protocol && !CancellationToken.IsCancellationRequested)
					{
						var batteryStatus = await protocol.Services.Programming.Device.System.GetBatteryStatusV1.GetBatteryStatusAsync().ConfigureAwait(false);
						var isOnBatteryPower = batteryStatus.IsOnBatteryPower();

						// A cable flagged bad stays flagged: once the stored value is true it is
						// never replaced. Until then a new reading is kept only when it differs
						// from the stored value.
						if(isOnBatteryPower != _isBadCableDetected && !_isBadCableDetected.GetValueOrDefault())
						{
							isBadCableDetected = isOnBatteryPower;
						}

						_voltageMonitor.AppendMeasurement(batteryStatus.Voltage);
						isStillConnected = true;
					}
					else
					{
						isStillConnected = await _wiredDeviceConnection.IsConnectedAsync().ConfigureAwait(false);
					}
				}

				// This is set outside the lock because the setter takes the same lock itself and
				// may raise ConnectionChanged.
				IsBadCableDetected = isBadCableDetected;
			}
			catch(Exception)
			{
				isStillConnected = false;
			}

			if(!isStillConnected)
			{
				// The token is cancelled before IsClosed is set and before the event, so work
				// still in progress stops before subscribers run.
				_cancellationTokenSource?.Cancel();
				IsClosed = true;
				// Call external code in a Task.Run().
				Task.Run(() => ConnectionDropped?.Invoke(this, EventArgs.Empty));
			}

			return isStillConnected;
		}

		/// <summary>
		///     Determine if the aid at the end of the connection is a Zenrovio aid
		/// </summary>
		/// <returns>True if the aid is a Zenrovio aid; otherwise false</returns>
		public Task<bool> IsZenrovioAidAsync()
		{
			return !IsClosed ? _wiredDeviceConnection.IsZenrovioAidAsync() : Task.FromResult(false);
		}

		/// <summary>
		///     For wireless connections, this method will perform a check with the
		///     aid to ensure the connection is still open. For physical connections,
		///     this calls the base.IsConnectedAsync() method and simply checks the
		///     physical connection.
		/// </summary>
		/// <returns></returns>
		public Task<bool> IsVerifiedConnectedAsync()
		{
			return IsConnectedAsync();
		}

		/// <summary>
		///     Return the application ID for the device connection.
		/// </summary>
		public int ApplicationId { get; private set; }

		/// <summary>
		/// The protocol for this connection.
		/// </summary>
		public IProtocol Protocol
		{
			get
			{
				using(_connectionLock.Lock())
				{
					return _protocol;
				}
			}

			private set
			{
				using(_connectionLock.Lock())
				{
					_protocol = value;
				}
			}
		}

		/// <summary>
		/// The Firmware Version of the firmware aboard the aid
		/// </summary>
		public FirmwareVersion FirmwareVersion { get; private set; }

		/// <summary>
		/// The Firmware Configuration Version of the firmware aboard the aid.
		/// </summary>
		public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; private set; }

		/// <summary>
		/// The hearing aid exception log for the given hearing aid.
		/// </summary>
		public IHearingAidExceptionLog HearingAidExceptionLog { get; private set; }

		/// <summary>
		/// Determine if the connection is dropped.
		/// </summary>
		public bool IsClosed { get; private set; }

		/// <summary>
		///     The async loop to periodically assess if a connection is still valid.
		///     Raise event to tell the connectionmanager we're no more.
		/// </summary>
		private async Task RunConnectionCheckLoop()
		{
			// The loop ends in three ways: the token is cancelled, a check fails, or a failed
			// check inside IsConnectedAsync has already raised ConnectionDropped.
			while    (!CancellationToken.IsCancellationRequested)
			{
				if(!await IsConnectedAsync().ConfigureAwait(false))
				{
					return;
				}

				if(CancellationToken.IsCancellationRequested)
				{
					break;
				}

				try
				{
					// A cancelled delay is expected on shutdown. The while condition then ends the
					// loop.
					await Task.Delay(_pingFrequency, CancellationToken).ConfigureAwait(false);
				}
				catch(OperationCanceledException)
				{
					// Do not log, as cancelling is the expected behavior.
				}
				catch (ProgrammerException)
				{
					// Cancel before notifying because external code is called, which would block cancelling, which may cause deadlocks.
					_cancellationTokenSource?.Cancel();
					IsClosed = true;
					Task.Run(() => ConnectionDropped?.Invoke(this, EventArgs.Empty));
				}
				catch (Exception)
				{
					// Cancel before notifying because external code is called, which would block cancelling, which may cause deadlocks.
					_cancellationTokenSource?.Cancel();
					IsClosed = true;
					Task.Run(() => ConnectionDropped?.Invoke(this, EventArgs.Empty));
				}
			}
		}

		#region IPhysicalDeviceConnection

		/// <summary>
		/// Event handler for Device Connection Health Indicators. The double value ranges from 0.0 to 1.0
		/// representing percentage of connection health. NaN means not specified.
		/// </summary>
		public event EventHandler<double> SignalStrengthChanged;

		/// <summary>
		/// Signal strength expressed as a value from 0.0 to 1.0 and represents a percentage of signal strength.
		/// Not specified if value is NaN
		/// </summary>
		public double SignalStrength { get { return double.NaN; } }

		/// <summary>
		/// The true programmer serial number for a physical device connection.
		/// </summary>
		public IHasSerialNumber ProgrammerId => _wiredDeviceConnection.ProgrammerId;

		/// <summary>
		/// The wired connection created through Piccolo by the Programmer's SDK.
		/// </summary>
		public IDeviceConnection InnerConnection => _wiredDeviceConnection;

		#endregion

		#region IDisposable Implementation
		/// <summary>
		/// Dispose of this connection.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Dispose of this connection.
		/// </summary>
		/// <param name="disposing">Dispose-specific</param>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Cancelling before taking the lock lets a poll that is waiting on the token give
				// the lock up.
				_cancellationTokenSource?.Cancel();

				var raiseEvent = false;

				using (_connectionLock.Lock())
				{
					// ConnectionDropped is raised only if the connection was not already closed,
					// so a drop that was already reported is not reported twice.
					raiseEvent = !IsClosed;
					IsClosed = true;

					_cancellationTokenSource?.Dispose();
					_cancellationTokenSource = null;

					_protocol?.Dispose();

					// This class owns the wired connection and disposes of it, unlike the wireless
					// base, which leaves its BLE connection to the code that created it.
					_wiredDeviceConnection.Dispose();
				}

				if(raiseEvent)
				{
					// Call external code in a Task.Run().
					Task.Run(() => ConnectionDropped?.Invoke(this, EventArgs.Empty));
				}
			}
		}
		#endregion
	}
}
