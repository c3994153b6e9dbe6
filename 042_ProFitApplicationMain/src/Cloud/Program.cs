/*
 * Runs a cloud remote fitting session as a status state machine. Initiation shows the video chat
 * and sets Initiated. A start request from the chat moves to StartRemoteSessionRequested, and
 * connection events advance through ConnectedToServer and ConnectedToHearingAids. The public
 * setters then move to LoadingSession and Active. Video chat handlers are attached on initiation
 * and removed when the chat closes or fails to open. Connection handlers are attached on start and
 * removed during cleanup. The three ending paths (user request, remote end request, disconnection)
 * serialize on one async lock so their status checks and teardown cannot interleave. Dialogs are
 * marshalled to the WPF dispatcher.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using ProFit.Application.MVC;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Utils;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Cloud;

public class CloudRemoteSessionManager
	: BaseNotifyPropertyChanged
		, ICloudRemoteSessionManager
{
    #region Data

    private readonly CloudRemoteSessionVideoChatManager _videoChatManager;
    private readonly CloudVonageSessionConnectionManager _remoteSessionConnectionManager;
    private readonly CommunicationsController _communicationsController;
    private readonly ICloudRemoteSessionService _cloudRemoteSessionService;
    private readonly ICategorizedLogger _logger;
    /// <summary>
    /// Backing field for RemoteSessionStatus; it changes only through the property setter, so every
    /// transition raises a change notification.
    /// </summary>
    private CloudRemoteSessionStatus _remoteSessionStatus;
    private IRemoteSessionAccessKeys _accessKeys;
    /// <summary>
    /// Set by InitiateRemoteSessionAsync and read by GetAccessKeys when the session starts.
    /// </summary>
    private string _enrolledPatientId;
    private bool _isDisposed;
    /// <summary>
    /// Shared by TryEndRemoteSessionAsync, EndRemoteSessionRequestedEventHandler and
    /// TryForceEndRemoteSessionAsync, so only one of them inspects and tears down the session at a
    /// time.
    /// </summary>
    private readonly AsyncLock _lockEndSession = new AsyncLock();

    #endregion

    #region Constructors And Disposal

    public CloudRemoteSessionManager(CommunicationsController communicationsController
                                   , ProFitView inspireView
                                   , ICloudRemoteSessionService remoteSessionService
                                   , ICloudPresetsManager presetsManager)
    {
        // A null controller or service throws here. The view and presets manager are handed on to
        // the owned managers without being checked.
        _communicationsController = communicationsController.ThrowIfNull(nameof(communicationsController));
        _cloudRemoteSessionService = remoteSessionService.ThrowIfNull(nameof(remoteSessionService));
        _logger = PRINOZO.Common.Logging.Logger.Common().BindCategory(this);

        _videoChatManager = new CloudRemoteSessionVideoChatManager(inspireView);
		_remoteSessionConnectionManager = new CloudVonageSessionConnectionManager(presetsManager);
	}

	public void Dispose()
	{
        Dispose(true);
        GC.SuppressFinalize(this);
    }

	/// <summary>
	/// The flag makes repeated calls do nothing. Only the connection manager is disposed; the video
	/// chat manager is not touched.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
        if (_isDisposed)
        {
            return;
        }

        if (disposing)
        {
            _remoteSessionConnectionManager.Dispose();
        }

        _isDisposed = true;
    }

    #endregion

    #region Properties

    public CloudRemoteSessionStatus RemoteSessionStatus
    {
        get => _remoteSessionStatus;
        // SetProperty updates the field and raises a property change notification.
        private set => SetProperty(ref _remoteSessionStatus, value);
    }

    public ICloudRemoteSessionConnectionManager RemoteSessionConnectionManager => _remoteSessionConnectionManager;

    #endregion

    #region Methods

    #region Public Methods

    public async Task InitiateRemoteSessionAsync(string enrolledPatientId)
    {
        // Throws InvalidOperationException unless no session exists yet.
        VerifyRemoteSessionStatus(CloudRemoteSessionStatus.Undefined, "The remote programming session is initiated or active.");

        _enrolledPatientId = enrolledPatientId.ThrowIfNullOrWhiteSpace(nameof(enrolledPatientId));
        // Handlers are attached before the chat is shown. If the chat does not open, they are
        // removed again and the status stays Undefined.
        SubscribeToVideoChatEvents();

        if (await _videoChatManager.ShowVideoChatAsync(this).ConfigureAwait(continueOnCapturedContext: false))
        {
            RemoteSessionStatus = CloudRemoteSessionStatus.Initiated;
        }
        else
        {
            UnsubscribeFromVideoChatEvents();
        }
    }

    public async Task<bool> StartRemoteSessionAsync(CancellationToken cancellationToken)
    {
        // This status is set only by InitiateRemoteFittingAsync, so the start must follow a start
        // request from the video chat.
        VerifyRemoteSessionStatus(CloudRemoteSessionStatus.StartRemoteSessionRequested
                                , "The remote programming session is not in connecting to remote server state.");

        // Connection handlers are attached before the keys are fetched. If the keys come back
        // null, the method returns false with the handlers still attached and the status
        // unchanged.
        SubscribeToRemoteSessionConnectionEvents();

        _accessKeys = await GetAccessKeys()
                      .ConfigureAwait(continueOnCapturedContext: false);

        if (_accessKeys is null)
        {
            _logger.Error($"Failed to start the remote session since access keys were not provided from the cloud.");
            return false;
        }

        // Order matters: the session is created first, the video chat is attached to that new
        // session, and only then is the connection opened. Started and client-connected events
        // arrive after this.
        RemoteSessionConnectionManager.CreateRemoteSession(_accessKeys);
        _videoChatManager.AttachVideoChatToSession(_remoteSessionConnectionManager.RemoteSession);
        RemoteSessionConnectionManager.ConnectToRemoteSession();
        return true;
    }

    /// <summary>
    /// The method is synchronized with <see cref="EndRemoteSessionRequestedEventHandler"/>
    /// method through the <see cref="_lockEndSession"/> lock.
    /// </summary>
    public async Task<bool> TryEndRemoteSessionAsync(bool isConfirmationRequired)
    {
        _logger.Info($"{nameof(CloudRemoteSessionManager)}.{nameof(TryEndRemoteSessionAsync)} aquiring lock...");
        // The lock is held for the whole method, including while a confirmation dialog waits for
        // the user. Any other ending path waits until it is released.
        using var _ = await _lockEndSession.LockAsync();
        _logger.Info($"{nameof(CloudRemoteSessionManager)}.{nameof(TryEndRemoteSessionAsync)} executing, {nameof(RemoteSessionStatus)} = {RemoteSessionStatus}.");

        if (RemoteSessionStatus == CloudRemoteSessionStatus.Undefined)
        {
            return true;
        }

       // A force-closed session has already been disconnected by TryForceEndRemoteSessionAsync, so
       // all that remains is closing the video chat and resetting to Undefined.
       if (RemoteSessionStatus.IsForceClosed())
        {
            EndForceClosedRemoteSession();
            return true;
        }

        // An Active session gets the dialog that accounts for pending changes, while earlier
        // states get the initiation dialog. Declining either one returns false and leaves the
        // session untouched.
        if (isConfirmationRequired)
        {
            if (RemoteSessionStatus.IsActive())
            {
                if (!await ShowEndRemoteSessionConfirmationAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    return false;
                }
            }
            else if (!await ShowEndRemoteSessionInitiationConfirmationAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                return false;
            }
        }

        if (!RemoteSessionStatus.IsActive())
        {
            // Before Active, the start-fitting state machine is cancelled first. If cancelling was
            // unnecessary or succeeded, the method returns true without running the teardown
            // below.
            var canceled = _communicationsController.CommServices.TryCancelStartFittingStateMachine();

            if (canceled == CancelResult.CancelNotNecessary || canceled == CancelResult.CancelSuccessful)
            {
                return true;
            }
        }

        // Reached when the session is Active or the cancel gave any other result: all devices exit
        // remote fitting, then cleanup runs and the status resets.
        await EndRemoteSessionAsync()
              .ConfigureAwait(continueOnCapturedContext: false);
        return true;
    }

    public void SetLoadingSessionRemoteSessionStatus()
    {
        VerifyRemoteSessionStatus(CloudRemoteSessionStatus.ConnectedToHearingAids
                                , "The remote programming session is not in connecting to hearing aids state.");
        // Valid only from ConnectedToHearingAids; any other status throws.
        RemoteSessionStatus = CloudRemoteSessionStatus.LoadingSession;
    }

    public void SetActiveRemoteSessionStatus()
    {
        VerifyRemoteSessionStatus(CloudRemoteSessionStatus.LoadingSession
                                , "The remote programming session is not in loading session state.");
        // Valid only from LoadingSession.
        RemoteSessionStatus = CloudRemoteSessionStatus.Active;
    }

    public void ShowRemoteSessionInitiationErrorMessage()
    {
        // Posted to the dispatcher without waiting, so the caller continues while the dialog is
        // shown.
        ExecuteWithinApplicationContextNonBlocking(CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionInitiationErrorMessage);
    }

    #endregion

    #region Private Methods

    private void SubscribeToVideoChatEvents()
    {
        _videoChatManager.StartRemoteSessionRequested += VideoChatStartRemoteSessionRequestedEventHandler;
        _videoChatManager.EndRemoteSessionRequested += VideoChatEndRemoteSessionRequestedEventHandler;
        _videoChatManager.VideoChatClosed += VideoChatClosedEventHandler;
    }

    private void UnsubscribeFromVideoChatEvents()
    {
        _videoChatManager.StartRemoteSessionRequested -= VideoChatStartRemoteSessionRequestedEventHandler;
        _videoChatManager.EndRemoteSessionRequested -= VideoChatEndRemoteSessionRequestedEventHandler;
        _videoChatManager.VideoChatClosed -= VideoChatClosedEventHandler;
    }

    /// <summary>
    /// Because this handler is async void, an InvalidOperationException from the status check in
    /// InitiateRemoteFittingAsync is not caught here.
    /// </summary>
    private async void VideoChatStartRemoteSessionRequestedEventHandler(object sender, EventArgs eventArgs)
    {
        await InitiateRemoteFittingAsync().ConfigureAwait(continueOnCapturedContext: false);
    }

    private async void VideoChatEndRemoteSessionRequestedEventHandler(object sender, EventArgs eventArgs)
    {
        _logger.Info($"{nameof(CloudRemoteSessionManager)}.{nameof(VideoChatEndRemoteSessionRequestedEventHandler)} executing.");
        // A chat-initiated end always asks for confirmation.
        await TryEndRemoteSessionAsync(isConfirmationRequired: true).ConfigureAwait(continueOnCapturedContext: false);
    }

    private void VideoChatClosedEventHandler(object sender, EventArgs eventArgs)
    {
        // Closing the chat removes the chat handlers, so a later initiation can attach them again
        // without duplicates.
        UnsubscribeFromVideoChatEvents();
    }

    private async Task InitiateRemoteFittingAsync()
    {
        VerifyRemoteSessionStatus(CloudRemoteSessionStatus.Initiated
                                , "The remote programming session is not in initiated state.");

        // The status is set before the chat moves and before StartRemoteFitting runs, because
        // StartRemoteSessionAsync requires exactly this status.
        RemoteSessionStatus = CloudRemoteSessionStatus.StartRemoteSessionRequested;

        await _videoChatManager.MoveVideoChatToUpperRightCornerAsync()
                               .ConfigureAwait(continueOnCapturedContext: false);

        _communicationsController.StartRemoteFitting();
    }

    private void SubscribeToRemoteSessionConnectionEvents()
    {
        RemoteSessionConnectionManager.RemoteSessionStarted += RemoteSessionStartedEventHandler;
        RemoteSessionConnectionManager.RemoteSessionDisconnected += RemoteSessionDisconnectedEventHandler;
        RemoteSessionConnectionManager.RemoteClientConnected += RemoteClientConnectedEventHandler;
        RemoteSessionConnectionManager.EndRemoteSessionRequested += EndRemoteSessionRequestedEventHandler;
        RemoteSessionConnectionManager.IsReconnectingChanged += IsReconnectingChangedEventHandler;
    }

    private void UnsubscribeFromRemoteSessionConnectionEvents()
    {
        RemoteSessionConnectionManager.RemoteSessionStarted -= RemoteSessionStartedEventHandler;
        RemoteSessionConnectionManager.RemoteSessionDisconnected -= RemoteSessionDisconnectedEventHandler;
        RemoteSessionConnectionManager.RemoteClientConnected -= RemoteClientConnectedEventHandler;
        RemoteSessionConnectionManager.EndRemoteSessionRequested -= EndRemoteSessionRequestedEventHandler;
        RemoteSessionConnectionManager.IsReconnectingChanged -= IsReconnectingChangedEventHandler;
    }

    private async void RemoteSessionStartedEventHandler(object sender, EventArgs eventArgs)
    {
        // Throws inside an async void handler if the start event arrives in any other status.
        VerifyRemoteSessionStatus(CloudRemoteSessionStatus.StartRemoteSessionRequested
                                , "The remote programming session is not in connecting to remote server state.");
        // After the one-second delay the status is checked again. If RemoteClientConnected has
        // already moved it to ConnectedToHearingAids, that later status is not overwritten back to
        // ConnectedToServer.
        await Task.Delay(1000).ConfigureAwait(continueOnCapturedContext: false);
        if (RemoteSessionStatus == CloudRemoteSessionStatus.StartRemoteSessionRequested)
        {
            RemoteSessionStatus = CloudRemoteSessionStatus.ConnectedToServer;
        }
    }

    private async void RemoteSessionDisconnectedEventHandler(object sender, EventArgs eventArgs)
    {
        _logger.Info($"{nameof(CloudRemoteSessionManager)}.{nameof(RemoteSessionDisconnectedEventHandler)} executing.");
        // The teardown runs under the lock with the video chat left open, so the error dialog can
        // appear while the chat is still up.
        var forceEnded = await TryForceEndRemoteSessionAsync()
                             .ConfigureAwait(continueOnCapturedContext: false);

        // Waits for the user to dismiss the error before the chat is closed.
        await ExecuteWithinApplicationContextBlockingAsync(CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionDisconnectionError)
              .ConfigureAwait(continueOnCapturedContext: false);
        // The chat is closed and the status reset only if the force end actually tore the session
        // down; otherwise both are left as they are.
        if (forceEnded)
        {
            EndForceClosedRemoteSession();
        }
	}

	private void RemoteClientConnectedEventHandler(object sender, EventArgs eventArgs)
    {
        // Both statuses are accepted because the client can connect during the one-second delay in
        // RemoteSessionStartedEventHandler, before ConnectedToServer is set.
        if (RemoteSessionStatus is CloudRemoteSessionStatus.ConnectedToServer or CloudRemoteSessionStatus.StartRemoteSessionRequested)
        {
            RemoteSessionStatus = CloudRemoteSessionStatus.ConnectedToHearingAids;
        }
    }

    /// <summary>
    /// The method is synchronized with <see cref="TryEndRemoteSessionAsync"/> method through the <see cref="_lockEndSession"/> lock.
    /// </summary>
    private async void EndRemoteSessionRequestedEventHandler(object sender, EventArgs eventArgs)
    {
        _logger.Info($"{nameof(CloudRemoteSessionManager)}.{nameof(EndRemoteSessionRequestedEventHandler)} acquiring lock...");
        // Waits for any ongoing end or force-end to finish before reading the status.
        using var _ = await _lockEndSession.LockAsync();
        _logger.Info($"{nameof(CloudRemoteSessionManager)}.{nameof(EndRemoteSessionRequestedEventHandler)} executed; {nameof(RemoteSessionStatus)} = {RemoteSessionStatus}.");
        
        // Thanks to short-circuiting, the state machine is cancelled only when the session is not
        // Active. Any result other than CantCancel counts as an aborted initiation, which gets the
        // error dialog and no further teardown.
        if (!RemoteSessionStatus.IsActive() &&
            _communicationsController.CommServices.TryCancelStartFittingStateMachine() != CancelResult.CantCancel)
        {
            ExecuteWithinApplicationContextNonBlocking(() =>
            {
                CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionInitiationErrorMessage();
            });

            return;
        }

        // An Active session, or one whose start cannot be cancelled, is ended cooperatively:
        // pending writes are flushed and the end-fitting message is sent. The status is not
        // changed here.
        await HandleEndRemoteSessionRequestAsync()
              .ConfigureAwait(continueOnCapturedContext: false);
    }

    private void IsReconnectingChangedEventHandler(object sender, bool isReconnecting)
    {
        // Only the switch into reconnecting shows the warning; the return to connected is ignored.
        if (!isReconnecting)
        {
            return;
        }

        ExecuteWithinApplicationContextNonBlocking(() =>
        {
            CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionConnectionInterruptedWarning();
        });
    }

    private async Task EndRemoteSessionAsync(bool closeVideoChat = true)
    {
        // Every device model is cast to the remote model and asked to exit remote fitting, and all
        // exits run concurrently before cleanup starts.
        await Task.WhenAll(_communicationsController.CommServices.CommunicationsManager.ProgrammerModel.DeviceModels
                                                    .Convert(x => x as IRemoteDeviceModel)
                                                    .Select(d => d.ExitRemoteFittingAsync()))
                  .ConfigureAwait(continueOnCapturedContext: false);

        // Cleanup runs before the status is reset because CleanupVideoChatDialog decides whether
        // to detach the chat from the current status.
        await CleanupRemoteSessionAsync(closeVideoChat)
              .ConfigureAwait(continueOnCapturedContext: false);

        RemoteSessionStatus = CloudRemoteSessionStatus.Undefined;
    }

    /// <summary>
    /// The method is synchronized with <see cref="TryEndRemoteSessionAsync"/> method through the <see cref="_lockEndSession"/> lock.
    /// </summary>
    private async Task<bool> TryForceEndRemoteSessionAsync()
	{
        _logger.Info($"{nameof(CloudRemoteSessionManager)}.{nameof(TryForceEndRemoteSessionAsync)} acquiring lock...");

        // Waits for any ongoing end or end request to finish before reading the status.
        using var _ = await _lockEndSession.LockAsync();

        _logger.Info($"{nameof(CloudRemoteSessionManager)}.{nameof(TryForceEndRemoteSessionAsync)} executed; {nameof(RemoteSessionStatus)} = {RemoteSessionStatus}.");

		// Uses the same test as EndRemoteSessionRequestedEventHandler. When the session is not yet
		// Active and the start could be cancelled, no teardown happens and false is returned.
		if (!RemoteSessionStatus.IsActive() &&
            _communicationsController.CommServices.TryCancelStartFittingStateMachine() != CancelResult.CantCancel)
        {
            return false;
        }

        await EndRemoteSessionAsync(closeVideoChat: false)
              .ConfigureAwait(continueOnCapturedContext: false);

        // Overrides the Undefined set by EndRemoteSessionAsync, so a later
        // TryEndRemoteSessionAsync or the disconnection handler only needs to close the chat.
        RemoteSessionStatus = CloudRemoteSessionStatus.ForceClosed;
        return true;
	}

	private void EndForceClosedRemoteSession()
    {
        // Closes the chat without touching the connection, which TryForceEndRemoteSessionAsync has
        // already closed.
        CleanupVideoChatDialog(closeVideoChat: true);
        RemoteSessionStatus = CloudRemoteSessionStatus.Undefined;
    }

    private async Task HandleEndRemoteSessionRequestAsync()
    {
        // Complete pending device changes on the client before disconnecting from the remote session.
        foreach (var device in _communicationsController.CommServices.CommunicationsManager.ProgrammerModel.DeviceModels)
        {
            // A null connection makes the comparison null == false, which is false, so devices
            // without a connection are skipped along with closed ones.
            if (device.DeviceConnectionManager.DeviceConnection?.IsClosed == false)
            {
                // Waits up to 60 seconds for writes in progress, then completes pending changes
                // for that device. Devices are handled one after another.
                await device.WaitForWriteIsCompletedAsync(timeoutInSeconds: 60)
                            .ConfigureAwait(continueOnCapturedContext: false);
                await device.CompletePendingChangesAsync()
                            .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        // The end-fitting message is sent only after every open device has been flushed.
        await _remoteSessionConnectionManager.SendEndFittingMessageAsync()
              .ConfigureAwait(continueOnCapturedContext: false);
    }

    private async Task CleanupRemoteSessionAsync(bool closeVideoChat = true)
    {
        // The chat is handled first, while the status still reflects the connection, and the
        // connection handlers are removed before disconnecting.
        CleanupVideoChatDialog(closeVideoChat);

        UnsubscribeFromRemoteSessionConnectionEvents();
        await RemoteSessionConnectionManager.DisconnectFromRemoteSessionAsync()
                                            .ConfigureAwait(continueOnCapturedContext: false);
    }

    private void CleanupVideoChatDialog(bool closeVideoChat)
    {
        // If the chat is not open there is nothing to detach or close.
        if (!_videoChatManager.IsVideoChatOpened)
        {
	        return;
        }

        // The chat is detached only when the status shows that a session connection exists.
        if (RemoteSessionStatus.IsSessionConnectionEstablished())
        {
	        _videoChatManager.DetachVideoChatFromSession();
		}

        if (closeVideoChat)
        {
	        _videoChatManager.CloseVideoChat();
		}
    }

    private async Task<IRemoteSessionAccessKeys> GetAccessKeys()
    {
        // Uses the patient id stored at initiation. A null Data value makes
        // StartRemoteSessionAsync log an error and return false.
        var result = await _cloudRemoteSessionService.GetRemoteSessionAccessKeysAsync(_enrolledPatientId)
                                                     .ConfigureAwait(continueOnCapturedContext: false);
        return result.Data;
    }

    /// <summary>
    /// True when any device model still has changes waiting to be written; this decides which end
    /// confirmation is shown.
    /// </summary>
    private bool HasRemoteSessionPendingChanges()
    {
        return _communicationsController.CommServices.CommunicationsManager
                                        .ProgrammerModel.DeviceModels
                                        .Any(deviceModel => deviceModel.HasPendingChangesToWrite);
    }

    private void VerifyRemoteSessionStatus(CloudRemoteSessionStatus expectedStatus, string message, Func<CloudRemoteSessionStatus, CloudRemoteSessionStatus, bool> predicate = null)
    {
        // With no predicate, the status must equal expectedStatus exactly. A predicate, when
        // given, receives the current status and then the expected one. Every call in this class
        // passes no predicate.
        if ((predicate is null && RemoteSessionStatus != expectedStatus) || (predicate is not null && !predicate(RemoteSessionStatus, expectedStatus)))
        {
            _logger.Error(FormattableString.Invariant($"Unable to continue remote session initiation due to unexpected remote session status - {RemoteSessionStatus}."));
            throw new InvalidOperationException(message);
        }
    }

    private static void ExecuteWithinApplicationContextNonBlocking(Action action)
    {
        // BeginInvoke queues the action on the UI thread and returns at once.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
    }

    private static async Task<T> ExecuteWithinApplicationContextBlockingAsync<T>(Func<T> action)
    {
        // InvokeAsync runs the function on the UI thread, and awaiting it yields the dialog's
        // result to a caller on any thread.
        return await System.Windows.Application.Current.Dispatcher.InvokeAsync(action);
    }

    private Task<bool> ShowEndRemoteSessionInitiationConfirmationAsync()
    {
        return ExecuteWithinApplicationContextBlockingAsync(() =>
        {
            // Once a connection is established, the end-session text is shown even though the
            // session is not Active yet; before that, the initiation text is shown.
            return RemoteSessionStatus.IsSessionConnectionEstablished()
                    ? CloudRemoteSessionMessageBoxHelper.ShowEndRemoteSessionConfirmation()
                    : CloudRemoteSessionMessageBoxHelper.ShowEndRemoteSessionInitiationConfirmation();
        });
    }

    private Task<bool> ShowEndRemoteSessionConfirmationAsync()
    {
        return ExecuteWithinApplicationContextBlockingAsync(() =>
        {
	        // With no pending changes the plain end dialog is shown. With pending changes, a
	        // connected patient gets the connected variant and a disconnected patient gets the
	        // OK/Cancel variant.
	        return !HasRemoteSessionPendingChanges()
                   ? CloudRemoteSessionMessageBoxHelper.ShowEndRemoteSessionConfirmation()
                   : (_remoteSessionConnectionManager.IsRemoteClientConnected
		                  ? CloudRemoteSessionMessageBoxHelper.ShowEndDirtyRemoteSessionWithConnectedPatientConfirmation()
                          : CloudRemoteSessionMessageBoxHelper.ShowEndDirtyRemoteSessionWithDisconnectedPatientConfirmation());
        });
    }

    #endregion

    #endregion
}
