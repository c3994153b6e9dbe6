/*
 * Connects the application message channel to the remote fitting flow. StartListeningToMessages
 * registers an ApplicationMessageHandler that calls back into this class. Incoming protocol
 * strings are parsed and passed to RemoteFittingInitiationHelper only when cloud remote
 * programming is enabled. Exceptions from listening, stopping and sending are logged through the
 * bootstrapper and swallowed; this class does not catch errors from the initiation itself.
 */
using System;
using System.Threading.Tasks;
using ProFit.Framework.Components;
using ProFit.Host.Common.ApplicationMessaging;
using ProFit.Host.Common.Interfaces;
using ProFit.RemoteProgramming.Interfaces;
using Zenrovio.Shared.Controls.WPF;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;
using static PRINOZO.Common.Extensions.System.TaskExtensions;
using static ProFit.Application.MVC.AppController;

namespace ProFit.Host.Common.RemoteFitting
{
	public class RemoteFittingMessageManager : IRemoteFittingMessageManager
	{
		private readonly RemoteFittingInitiationHelper _remoteFittingInitiationHelper;
		private readonly ProFitBootstrapper _bootstrapper;
		private readonly ApplicationMessageManager _applicationMessageManager;

		public RemoteFittingMessageManager(ProFitBootstrapper bootstrapper)
		{
			_bootstrapper = bootstrapper.ThrowIfNull(nameof(bootstrapper));
			_remoteFittingInitiationHelper = new RemoteFittingInitiationHelper();
			_applicationMessageManager = new ApplicationMessageManager();
		}

		public void StartListeningToMessages()
		{
			ExecuteWithinTryCatch(() =>
			{
				var applicationMessageHandler = new ApplicationMessageHandler(this);
				_applicationMessageManager.StartListeningToMessages(applicationMessageHandler);
			});
		}

		public Task StopListeningToMessagesAsync()
		{
			return ExecuteWithinTryCatchAsync(_applicationMessageManager.StopListeningToMessagesAsync);
		}

		public Task SendRemoteFittingInitiationMessageAsync(string message)
		{
			// The single message is wrapped in an array because SendStartupMessageAsync takes a
			// sequence of strings.
			return ExecuteWithinTryCatchAsync(() => _applicationMessageManager.SendStartupMessageAsync(new[] { message }));
		}

		public void HandleRemoteFittingInitiationMessage(string message, bool isStartup)
		{
			// A non-protocol string yields null here, and the overload below then passes null to
			// ThrowIfNull.
			var remoteFittingInitiationData = RemoteFittingInitiationDataFactory.GetRemoteFittingInitiationData(message);
			HandleRemoteFittingInitiationMessage(remoteFittingInitiationData, isStartup);
		}

		public void HandleRemoteFittingInitiationMessage(RemoteFittingInitiationData remoteFittingInitiationData, bool isStartup)
		{
			remoteFittingInitiationData.ThrowIfNull(nameof(remoteFittingInitiationData));

			var cloudFeatureAvailabilityProvider = Instance.CloudFeatureAvailabilityProvider;
			// When the feature is off, the request is logged together with whether it is
			// supported, and then dropped.
			if (!cloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabled)
			{
				BasicLogManager.GetLogger<RemoteFittingMessageManager>().Info($"Ignoring remote fitting initiation message. Remote programming not enabled for the active application instance (Supported: {cloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported}).");
				return;
			}

			// The asynchronous initiation is run to completion from this synchronous method
			// through AsyncHelper.RunSyncWithoutBlockingDispatcher.
			AsyncHelper.RunSyncWithoutBlockingDispatcher(() => _remoteFittingInitiationHelper.InitiateRemoteFittingAsync(remoteFittingInitiationData, isStartup));
		}

		public void InitiateAutomaticTelehearLogin()
		{
			AsyncHelper.RunSync(_remoteFittingInitiationHelper.InitiateTelehearLoginWithAuthenticationToken);
		}

		/// <summary>
		/// Wraps a synchronous action as a completed task so it shares the asynchronous
		/// catch-and-log path, then waits for it synchronously.
		/// </summary>
		private void ExecuteWithinTryCatch(Action action)
		{
			ExecuteWithinTryCatchAsync(() =>
			{
				action();
				return Task.CompletedTask;
			}).AwaitSynchronously();
		}

		private async Task ExecuteWithinTryCatchAsync(Func<Task> action)
		{
			try
			{
				await action().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		private void LogException(Exception exception)
		{
			_bootstrapper.LogError(exception);
		}
	}
}
