using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading.Tasks;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.RemoteProgramming;


namespace ProFit.RemoteProgramming
{
	/// <summary>
	///     Implement a manager of remote devices from the cloud. Check <see cref="ICloudRemoteDeviceConnectionManager"/> for more details.
	/// </summary>
	[ContractClass( typeof( RemoteProgramming.Contracts.CloudRemoteDeviceConnectionManagerContract ) )]
	public class CloudRemoteDeviceConnectionManager : ICloudRemoteDeviceConnectionManager
	{
		#region Fields

		/// <summary>
		///     Reference to remote programming session.
		/// </summary>
		private readonly IRemoteProgrammingSession _remoteProgrammingSession;

		#endregion Fields

		#region Construction, Finalization, Destruction

		/// <summary>
		///     Constructor of <see cref="CloudRemoteDeviceConnectionManager"/> class.
		/// </summary>
		/// <param name="remoteProgrammingSession">
		///     The remote programming session.
		/// </param>
		public CloudRemoteDeviceConnectionManager( IRemoteProgrammingSession remoteProgrammingSession )
		{
			// A null session is rejected here, so every RemoteProgrammer built later always gets a
			// session.
			_remoteProgrammingSession = remoteProgrammingSession.ThrowIfNull( nameof( remoteProgrammingSession ) );
		}
		#endregion Construction, Finalization, Destruction

		#region ICloudRemoteDeviceConnectionManager Members

		/// <summary>
		///     Event triggered, when device connection completes. Event is also triggered, when connection attempt fails. Check
		///     <see cref="IRemoteDevicesInformation"/> for connection state.
		/// </summary>
		public event EventHandler RemoteDeviceInitialized;

		/// <summary>
		///     Information about remote devices.
		/// </summary>
		public IRemoteDevicesInformation RemoteDevicesInformation { get; private set; }

		/// <summary>
		///     Open remote device connection.
		/// </summary>
		/// <returns>
		///     <see cref="System.Threading.Tasks.Task"/>
		/// </returns>
		[Pure]
		public async Task OpenAsync()
		{
			// Only one connection may be open at a time; Close must run first. After a failed open
			// the programmer field stays set, so a retry without Close also throws.
			if (_remoteProgrammer != null || RemoteDevicesInformation != null)
			{
				throw new InvalidOperationException( "Another connection to remote programmer is opened. Please, close it properly to continue." );
			}

			_remoteProgrammer = new RemoteProgrammer( _remoteProgrammingSession );

			try
			{
				// ConfigureAwait(false) means the rest of this method, including the
				// RemoteDeviceInitialized handlers, can run off the UI thread. WPF handlers must
				// dispatch to the UI thread themselves.
				IProgrammerConnection programmerConnection = await _remoteProgrammer.OpenAsync( null ).ConfigureAwait( false );

				RemoteDevicesInformation = await OpenRemoteDeviceConnectionAsync( programmerConnection ).ConfigureAwait( false );
			}
			catch (TimeoutException)
			{
				RemoteProgrammingHelper.LogInfo( "A request to open a remote connection timed out.", nameof(OpenAsync));
				RemoteDevicesInformation = null;
			}
			catch (Exception exception)
			{
				RemoteProgrammingHelper.LogError( "An error occurred when opening a remote connection.", exception, nameof(OpenAsync));
				RemoteDevicesInformation = null;
			}
			finally
			{
				// Raised on success and on failure alike; subscribers tell the two apart by
				// whether RemoteDevicesInformation is null.
				RemoteDeviceInitialized?.Invoke( this, EventArgs.Empty );
			}
		}

		/// <summary>
		///     Close remote device connection.
		/// </summary>
		public void Close()
		{
			// The information is cleared before the programmer is disposed, so OpenAsync can
			// succeed again afterwards. Calling Close twice does nothing extra.
			RemoteDevicesInformation = null;
			_remoteProgrammer?.Dispose();
			_remoteProgrammer = null;
		}
		#endregion ICloudRemoteDeviceConnectionManager Members

		#region Methods

		/// <summary>
		///     Open a remote device connection.
		/// </summary>
		/// <returns>
		///     Information about remote devices.
		/// </returns>
		[Pure]
		private async Task<IRemoteDevicesInformation> OpenRemoteDeviceConnectionAsync( IProgrammerConnection programmerConnection )
		{
			var deviceConnections = new Pair<IBleDeviceConnection>();

			// No devices found still gives an information object with both sides null.
			ICollection<IProgrammableDevice> remoteDevices = await programmerConnection.DiscoverDevicesAsync().ConfigureAwait( false );

			foreach (IProgrammableDevice remoteDevice in remoteDevices)
			{
				IDeviceConnection deviceConnection = await remoteDevice.OpenAsync().ConfigureAwait( false );

				// A connection that is not BLE is stored as null. A second device on the same side
				// overwrites the first one.
				deviceConnections[remoteDevice.Side] = deviceConnection as IBleDeviceConnection;
			}

			return new RemoteDevicesInformation( _remoteProgrammer, programmerConnection, deviceConnections.Left, deviceConnections.Right );
		}
		#endregion Methods

		#region Private Fields

		/// <summary>
		///     Remote programmer.
		/// </summary>
		private RemoteProgrammer _remoteProgrammer;

		#endregion Private Fields
	}
}
