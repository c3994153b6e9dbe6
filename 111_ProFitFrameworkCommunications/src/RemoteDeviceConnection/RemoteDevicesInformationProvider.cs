/*
 * Returns information about the remote devices, starting a remote session when none is available
 * yet. A TaskCompletionSource is completed by whichever happens first: the device-initialized
 * event (true), one of three session-ending events (false), or cancellation. The handlers are
 * removed again in a finally block, and the information is returned only when the
 * device-initialized event won.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Framework.Communications.RemoteDeviceConnection
{
	public class RemoteDevicesInformationProvider : IRemoteDevicesInformationProvider
	{
		private readonly ICloudRemoteSessionManager _remoteSessionManager;
		private ICloudRemoteSessionConnectionManager RemoteSessionConnectionManager => _remoteSessionManager.RemoteSessionConnectionManager;
		private ICloudRemoteDeviceConnectionManager RemoteDeviceConnectionManager => RemoteSessionConnectionManager.RemoteDeviceConnectionManager;

		public RemoteDevicesInformationProvider(ICloudRemoteSessionManager cloudRemoteSessionManager)
		{
			_remoteSessionManager = cloudRemoteSessionManager.ThrowIfNull(nameof(cloudRemoteSessionManager));
		}

		public async Task<IRemoteDevicesInformation> GetRemoteDevicesInformationAsync(CancellationToken cancellationToken)
		{
			// Information that is already there is returned straight away, with no session start
			// and no event wiring.
			if (RemoteDeviceConnectionManager.RemoteDevicesInformation != null)
			{
				return RemoteDeviceConnectionManager.RemoteDevicesInformation;
			}

			// Continuations run asynchronously so the awaiting code does not run inline on the
			// thread that raises the event.
			var taskCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			using (cancellationToken.Register(() => taskCompletionSource.TrySetCanceled()))
			{
				// Only the first TrySet takes effect, so a later disconnect cannot overwrite an
				// earlier successful initialization.
				EventHandler deviceInitialized = (s, e) => taskCompletionSource.TrySetResult(true);
				EventHandler remoteClosed = (s, e) => taskCompletionSource.TrySetResult(false);

				try
				{
					RemoteDeviceConnectionManager.RemoteDeviceInitialized += deviceInitialized;
					RemoteSessionConnectionManager.RemoteClientDisconnected += remoteClosed;
					RemoteSessionConnectionManager.RemoteSessionError += remoteClosed;
					RemoteSessionConnectionManager.EndRemoteSessionRequested += remoteClosed;

					// If the session does not start, nothing waits. The source stays incomplete
					// and the final check returns null.
					if (await _remoteSessionManager.StartRemoteSessionAsync(cancellationToken).ConfigureAwait(false))
					{
						try
						{
							await taskCompletionSource.Task.ConfigureAwait(false);
						}
						catch (TaskCanceledException)
						{
							// On cancellation the method returns null, and the finally block still
							// unsubscribes every handler.
							return null;
						}
					}
				}
				finally
				{
					RemoteDeviceConnectionManager.RemoteDeviceInitialized -= deviceInitialized;
					RemoteSessionConnectionManager.RemoteClientDisconnected -= remoteClosed;
					RemoteSessionConnectionManager.RemoteSessionError -= remoteClosed;
					RemoteSessionConnectionManager.EndRemoteSessionRequested -= remoteClosed;
				}
			}

			// For example, an initialized device gives true and returns the information. A
			// disconnect gives false and returns null. A session that never started leaves the
			// task incomplete and returns null.
			return !taskCompletionSource.Task.IsCanceled && taskCompletionSource.Task.IsCompleted && taskCompletionSource.Task.Result
					? RemoteDeviceConnectionManager.RemoteDevicesInformation
					: null;
		}

		public void HandleRemoteDevicesInvalidInformation()
		{
			_remoteSessionManager.ShowRemoteSessionInitiationErrorMessage();
		}
	}
}
