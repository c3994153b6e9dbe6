#region

using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;

#endregion

namespace ProFit.Framework.Communications.Connection
{
	/// <summary>
	/// This abstract base encapsulates common behavior for connections to wireless aids.
	/// Certain specialized behavior is delegated to the subclasses, such as how to:
	/// * Check for a connection refusal.
	/// * Check if a connection is still valid.
	/// * Ensure the connection is restored if the link is degraded and restored.
	/// * Stop a connection.
	/// * Force a connection.
	/// * Notify external logic about those events.
	/// </summary>
	public abstract class ProFitWirelessDeviceConnectionBase : IProFitDeviceConnection
	{
		private bool _reinitializeDeviceOnWirelessDisconnectionTimeout;
		private bool _exitProgrammingModeOnWirelessInactivityTimeout;
		private readonly IFirmwareProtocolFactory _firmwareProtocolFactory;
		protected IGattCharacteristicFactory GattCharacteristicFactoryOverride;

		#region Constructors

		/// <summary>
		/// The BLE connection must not be null. Its Disconnected event is subscribed here and
		/// removed only in Dispose.
		/// </summary>
		protected ProFitWirelessDeviceConnectionBase(
			IBleDeviceConnection bleDeviceConnection,
			bool reinitializeDeviceOnWirelessDisconnectionTimeout = true,
			bool exitProgrammingModeOnWirelessInactivityTimeout = false,
			bool disableScatternetPriorToProtocolCreation = false,
			IFirmwareProtocolFactory firmwareProtocolFactoryOverride = null, 
			IGattCharacteristicFactory gattCharacteristicFactoryOverride=null)
		{
			BleDeviceConnection = bleDeviceConnection.ThrowIfNull(nameof(bleDeviceConnection));
			BleDeviceConnection.Disconnected += BleDeviceConnection_Disconnected;
			_reinitializeDeviceOnWirelessDisconnectionTimeout = reinitializeDeviceOnWirelessDisconnectionTimeout;
			_exitProgrammingModeOnWirelessInactivityTimeout = exitProgrammingModeOnWirelessInactivityTimeout;
			DisableScatternet = disableScatternetPriorToProtocolCreation;
			// With no override, the shared common factory is used.
			_firmwareProtocolFactory = firmwareProtocolFactoryOverride ?? FirmwareProtocolFactory.Common;
			this.GattCharacteristicFactoryOverride = gattCharacteristicFactoryOverride;
		}

		#endregion Constructors

		#region Events

		/// <summary>
		/// Subscribe to this event and if we drop connection, inform the subscriber
		/// what happened. Pass the connection to this event
		/// </summary>
		public event EventHandler ConnectionDropped;

		/// <summary>
		/// Used to inform that a connection was recreated after a wireless disconnection.
		/// </summary>
		public event EventHandler ConnectionRestored;

		#endregion Events

		#region IDeviceConnection Abstract Methods

		/// <summary>
		/// When this connection occurred (DateTimeOffset.MinValue when not connected)
		/// </summary>
		public DateTimeOffset ConnectionStartTime => !IsClosed ? BleDeviceConnection.ConnectionStartTime : DateTimeOffset.MinValue;

		public Side Side => !IsClosed ? BleDeviceConnection.Side : default(Side);

		public bool IsWireless => true;

		public DeviceAddress DeviceAddress => !IsClosed ? BleDeviceConnection.DeviceAddress : DeviceAddress.None;

		/// <summary>
		/// IsConnected tests a device connection to see if it's still connected.
		/// </summary>
		/// <returns>True if connected; otherwise false</returns>
		public bool IsConnected()
		{
			// After close this is false even if the BLE link is still up, because the BLE
			// connection is not disposed here.
			return !IsClosed && BleDeviceConnection.IsConnected();
		}

		/// <summary>
		/// IsConnected Async tests a device connection to see if it's still connected.
		/// </summary>
		/// <returns>True if connected; otherwise false</returns>
		public Task<bool> IsConnectedAsync()
		{
			return !IsClosed ? BleDeviceConnection.IsConnectedAsync() : Task.FromResult(false);
		}

		/// <summary>
		/// Determine if the aid at the end of the connection is a Zenrovio aid
		/// </summary>
		/// <returns>True if the aid is a Zenrovio aid; otherwise false</returns>
		public Task<bool> IsZenrovioAidAsync()
		{
			return !IsClosed ? BleDeviceConnection.IsZenrovioAidAsync() : Task.FromResult(false);
		}

		/// <summary>
		/// For wireless connections, this method will perform a check with the
		/// aid to ensure the connection is still open. For physical connections,
		/// this calls the base.IsConnectedAsync() method and simply checks the
		/// physical connection.
		/// </summary>
		/// <returns></returns>
		public abstract Task<bool> IsVerifiedConnectedAsync();

		public abstract double SignalStrength { get; }

		/// <summary>
		/// Return the application ID for the device connection.
		/// </summary>
		public int ApplicationId { get; private set; }

		/// <summary>
		/// A plain monitor lock is enough here because nothing awaits while holding it.
		/// </summary>
		private object _protocolLock = new object();
		private IProtocol _protocol;

		/// <summary>
		/// The protocol for this connection.
		/// </summary>
		public IProtocol Protocol
		{
			get
			{
				lock (_protocolLock)
				{
					return _protocol;
				}
			}

			private set
			{
				lock (_protocolLock)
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
		public IHearingAidExceptionLog HearingAidExceptionLog { get; protected set; }

		/// <summary>
		/// Determine if the connection is dropped.
		/// </summary>
		public bool IsClosed { get; protected set; }
		#endregion

		#region IDeviceConnection Non-Abstract Overridable Methods

		public IDeviceConnection InnerConnection => BleDeviceConnection;

		#endregion IDeviceConnection Non-Abstract Overridable Methods

		#region IPhysicalDeviceConnection Implementation

		/// <summary>
		/// Event handler for Device Connection Health Indicators. The double value ranges from 0.0 to 1.0
		/// representing percentage of connection health. NaN means not specified.
		/// </summary>
		public event EventHandler<double> SignalStrengthChanged;

		/// <summary>
		/// The true programmer serial number for a physical device connection.
		/// </summary>
		public IHasSerialNumber ProgrammerId => BleDeviceConnection.ProgrammerId;

		#endregion IPhysicalDeviceConnection Implementation

		#region IDisposable Implementation
		/// <summary>
		/// Dispose of this connection.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Dispose of the remote connection. This method is virtual so that derived classes can override it to
		/// chain dispose and perform proper cleanup, using try-catches of course, further down the chain of dispose.
		/// </summary>
		/// <param name="disposing">True is this was called via the public Dispose method.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// IsClosed is set first so the forwarding properties return their "not connected"
				// values while the rest of cleanup runs.
				IsClosed = true;
				// Removing the handler stops a late BLE disconnect from raising ConnectionDropped
				// on a connection that is already disposed.
				BleDeviceConnection.Disconnected -= BleDeviceConnection_Disconnected;
				// Note: DO NOT dispose of the device connection. An external contructor sets up this connection and is responsible for disposing.
				ClearConnectionReferences();
				Protocol?.Dispose();
				Protocol = null;
			}
		}
		#endregion

		#region IDeviceConnection Implementation

		private void BleDeviceConnection_Disconnected(object sender, BluetoothDeviceDisconnectedEventArgs e)
		{
			OnBleDeviceConnectionDisconnected();
		}

		#endregion IDeviceConnection Implementation

		#region IRemoteConnection Implementation

		/// <summary>
		/// Createst the Piccolo Protocol, using the FirmwareProtocolFactory and the FCPPiccoloDeviceConnection passed into
		/// the constructor.
		/// </summary>
		/// <param name="getExceptionsFromWirelessAid">If true, gets the exceptions from the wireless aid on connection.</param>
		/// <returns></returns>
		public virtual async Task CreateProtocolAsync(bool getExceptionsFromWirelessAid)
		{
			// Get Application ID
			var versionsGattCharacteristic = await BleDeviceConnection.GetGattCharacteristicAsync<IVersionsGattCharacteristic>(GattCharacteristicFactoryOverride).ConfigureAwait(false);

			// A missing versions characteristic is reported to callers as an aid that needs a
			// newer version of the fitting software.
			if(versionsGattCharacteristic != null)
			{
				var versions = await versionsGattCharacteristic.ReadVersionsAsync().ConfigureAwait(false); 
				ApplicationId = versions.ApplicationId;
				// As with the wired path, a non-Piccolo application ID returns with no protocol.
				// Here the versions have not been set either, because they are assigned after this
				// check.
				if (!PRINOZO.FCP.Protocols.Protocol.IsPiccoloProtocolApplicationId(ApplicationId))
				{
					return;
				}

				// Update versions
				FirmwareConfigurationVersion = versions.FirmwareConfigurationVersion;
				FirmwareVersion = versions.FirmwareVersion;

				// Scatternet is set before the protocol is created. The base class changes it only
				// when DisableScatternet is true.
				await ConfigureScatternetAsync().ConfigureAwait(false);

				// Create Protocol
				IPiccoloProtocol protocol;

				try
				{
					protocol = await _firmwareProtocolFactory.CreatePiccoloProtocolAsync(
						BleDeviceConnection,
						ApplicationId,
						PiccoloAccessPointGattCharacteristic,
						resetPiccoloServices: false).ConfigureAwait(false);
					Protocol = protocol;
				}
				// Guard against potential rare item where aid notifies Xamarin about an available characteristic which in JAVA tells android the same and the service is finally available, but iOS implementation has not heard back by time it needs it, thus causing PiccoloServiceUnavailableException.
				catch (PiccoloServiceUnavailableException e)
				{
					// Retry only once if this error gets thrown.
					Logger.Common().Warn(nameof(ProFitWirelessDeviceConnectionBase), FormattableString.Invariant($"{DeviceAddress}: {e.Message} - will retry once after a short delay."), e);
					// The retry happens once, after 1.5 s. If the second attempt throws, the
					// exception goes to the caller.
					await Task.Delay(TimeSpan.FromSeconds(1.5)).ConfigureAwait(false);
					protocol = await _firmwareProtocolFactory.CreatePiccoloProtocolAsync(
						BleDeviceConnection,
						ApplicationId,
						PiccoloAccessPointGattCharacteristic,
						resetPiccoloServices: false).ConfigureAwait(false);
					Protocol = protocol;
				}

				// Do basic queries
				await ExecuteInitiationCommandsAsync(getExceptionsFromWirelessAid).ConfigureAwait(false);
			}
			else
			{
				throw new ProFit.Framework.Communications.Exceptions.AidNeedsNewVersionOfProFitException($"Versions GATT Characteristic not found on the {Side} device.");
			}
		}

		/// <summary>
		/// Subclasses should override this method to ensure the scatternet enabled characteristic is properly set prior
		/// to creating a protocol from a wireless connection.
		/// </summary>
		/// <returns></returns>
		protected virtual async Task ConfigureScatternetAsync()
		{
			if (DisableScatternet)
			{
				var gattCharacteristic = await BleDeviceConnection.GetGattCharacteristicAsync<IScatternetEnabledGattCharacteristic>(GattCharacteristicFactoryOverride).ConfigureAwait(false);
				// The characteristic is used without a null check. If the aid lacks it, this
				// throws and protocol creation stops.
				await gattCharacteristic.SetScatternetStateAsync(ScatternetState.Disabled).ConfigureAwait(false);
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
			// A recreate always skips fetching exceptions from the aid.
			await CreateProtocolAsync(getExceptionsFromWirelessAid: false);
		}

		protected abstract void ClearConnectionReferences();

		/// <summary>
		/// Execute a batch of protocol commands on this FCP Connection.
		/// </summary>
		/// <param name="getExceptionsFromAid">True to get the exception from the wireless aid, false otherwise</param>
		/// <returns></returns>
		protected virtual async Task ExecuteInitiationCommandsAsync(bool getExceptionsFromAid)
		{
			// This guards subclasses or overrides that call in before CreateProtocolAsync has set
			// a protocol.
			if(Protocol == null)
			{
				throw new ProFit.Framework.Communications.Exceptions.AidNeedsNewVersionOfProFitException($"Protocol has not been created for the {Side} device.");
			}

			var logger = Logger.Common().BindCategory();

			// Set remote control flag
			var enteredProgrammingMode = false;

			try
			{
				// Whether a ping error triggers an auto fault follows the constructor flag, which
				// defaults to true.
				enteredProgrammingMode = await Protocol.AsPiccoloProtocol().Services.Programming.Device.EnterProgrammingModeAsync(forceReinitOnWirelessReconnectionTimeout: _reinitializeDeviceOnWirelessDisconnectionTimeout, forceExitProgrammingModeOnWirelessInactivityTimeout: false).ConfigureAwait(false);
			}
			catch(Exception e)
			{
				logger.Error("Error entering programming mode", e);
			}

			if (!enteredProgrammingMode)
			{
				throw new ProFit.Framework.Communications.Exceptions.AidNotReadyToBeFitException("The aid cannot be programmed because it is already being programmed via another connection.");
			}

			// Batch the queries.
			try
			{
				var commandProcessor = Protocol.GetComponent<IPiccoloCommandProcessor>();
				await ExecuteBatchedProtocolCommandsAsync(commandProcessor, getExceptionsFromAid).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				logger.Error("Error executing batched connection commands", ex);
				throw;
			}
		}

		protected abstract Task ExecuteBatchedProtocolCommandsAsync(IPiccoloCommandProcessor commandProcessor, bool getExceptionsFromAid);

		protected virtual void OnBleDeviceConnectionDisconnected()
		{
			IsClosed = true;
			// The event is raised on the calling thread, which is the BLE event's thread, unlike
			// the wired connection, which raises it through Task.Run.
			ConnectionDropped?.Invoke(this, EventArgs.Empty);
		}

		protected abstract Uuid PiccoloAccessPointGattCharacteristic { get; }

		protected virtual Task OnBleDeviceConnectionRestoredAsync()
		{
			return Task.CompletedTask;
		}

		protected IBleDeviceConnection BleDeviceConnection { get; }

		protected bool DisableScatternet { get; }

		protected void OnSignalStrengthChanged(double signalStrength)
		{
			SignalStrengthChanged?.Invoke(this, signalStrength);
		}
		protected void OnConnectionRestored()
		{
			ConnectionRestored?.Invoke(this, EventArgs.Empty);
		}
		#endregion IRemoteConnection Implementation
	}
	#region Event Args Classes

	/// <summary>
	/// Event args class to indicate a connection is restored.
	/// </summary>
	public class RemoteConnectionRestoredEventArgs : EventArgs
	{
		public bool Handled { get; set; }
	}
	#endregion
}
