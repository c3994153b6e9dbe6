/*
 * Keeps the enrolled patient's cloud state (enrolled ids, custom presets, hearing-aid data) and
 * the invitation models up to date. The constructor subscribes to user and patient change events.
 * When a user logs in, the service pulls once at once and then starts a timer that repeats the
 * pull. On logout it stops the timer and resets the models. Each pull refreshes authentication,
 * fetches the remote-programming token to update the invitation models, and then reads patient
 * data through GetPatientDataAsync, which lets only one read run at a time and makes concurrent
 * callers wait for it. Changing the enrolled patient id clears the cached presets and hearing-aid
 * data and raises the enroll event.
 */
using System.Net;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Http;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming.Args;
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Interfaces.Models;
using ProFit.RemoteProgramming.Utils;

namespace ProFit.RemoteProgramming.Services;

/// <summary>
///     Service for configuring cloud environment.
/// </summary>
public class CloudDataService : BaseCloudService, ICloudDataService, IDisposable
{
    #region Constants and Fields

    /// <summary>
    /// Timer due time and period in milliseconds: 30000 ms means a pull every 30 seconds, with the
    /// first timed pull 30 seconds after login because an immediate pull runs first.
    /// </summary>
    private const int CloudDataPullingInterval = 30000;
    private readonly ICloudAuthenticationService _authenticationService;
    /// <summary>
    /// Guards _cloudPatientDataReadingTaskSource; reads and writes of that field happen inside this
    /// lock.
    /// </summary>
    private readonly object _cloudPatientDataReadingLock = new();
    private readonly ICloudTokenGenerationService _tokenGenerationService;
    private readonly ICloudModelManager _cloudModelManager;

    private string _enrolledPatientId;
    private string _enrolledPatientMobileId;
    private Timer _cloudDataPullingTimer;
    private IDictionary<string, CustomPresetGetInfo> _cloudPatientCustomPresets;
    private IPair<CloudPatientHearingAidData> _cloudPatientHearingAidData;
    /// <summary>
    /// Non-null only while GetPatientDataAsync is reading; other callers await its Task, and it is
    /// completed and set back to null in that method's finally block.
    /// </summary>
    private TaskCompletionSource<bool> _cloudPatientDataReadingTaskSource;

    #endregion

    #region Constructors and Destructors

    /// <inheritdoc />
    public CloudDataService(
        ICloudServiceProviderWrapper cloudServiceProviderWrapper,
        ICloudAuthenticationService authenticationService,
        ICloudTokenGenerationService tokenGenerationService,
        ICloudModelManager cloudModelManager)
        : base(cloudServiceProviderWrapper)
    {
        _authenticationService = authenticationService.ThrowIfNull(nameof(authenticationService));
        _tokenGenerationService = tokenGenerationService.ThrowIfNull(nameof(tokenGenerationService));
        _cloudModelManager = cloudModelManager.ThrowIfNull(nameof(cloudModelManager));

        // Both handlers are removed again in Dispose.
        _authenticationService.CurrentUserChanged += OnCurrentUserChanged;
        OfficeSystemRoot.Instance.PatientChanged += OnCurrentPatientChanged;
    }

    #endregion

    #region Public Methods and Operators

    public void Dispose()
    {
        _authenticationService.CurrentUserChanged -= OnCurrentUserChanged;
        OfficeSystemRoot.Instance.PatientChanged -= OnCurrentPatientChanged;
        // Stops further timed pulls after the handlers are detached.
        DisposeCloudDataPullingTimer();
    }

    #endregion

    #region Properties

    /// <inheritdoc />
    public event EventHandler PatientEnrollStatusChanged;

    /// <inheritdoc />
    public event EventHandler PatientCustomPresetsChanged;

    /// <inheritdoc />
    public string EnrolledPatientAudiologistId { get; private set; }

    /// <inheritdoc />
    public string EnrolledPatientId
    {
        get => _enrolledPatientId;
        private set
        {
            // Uses an ordinal comparison, and only a real change clears both caches. Clearing
            // PatientCustomPresets can raise PatientCustomPresetsChanged before
            // PatientEnrollStatusChanged is raised.
            if (!string.Equals(_enrolledPatientId, value, StringComparison.Ordinal))
            {
                _enrolledPatientId = value;
                PatientCustomPresets = null;
                PatientHearingAidData = null;
                PatientEnrollStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <inheritdoc />
    public string EnrolledPatientMobileId
    {
        get => _enrolledPatientMobileId;
        private set
        {
            // Raises no event; the value is only the fallback id used when the cloud reports no
            // mobile user id.
            if (!string.Equals(_enrolledPatientMobileId, value, StringComparison.Ordinal))
            {
                _enrolledPatientMobileId = value;
            }
        }
    }

    /// <inheritdoc />
    public IDictionary<string, CustomPresetGetInfo> PatientCustomPresets
    {
        get => _cloudPatientCustomPresets;
        private set
        {
            // Compares references, not dictionary contents, so a newly fetched dictionary counts
            // as a change.
            if (_cloudPatientCustomPresets != value)
            {
                _cloudPatientCustomPresets = value;
                PatientCustomPresetsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <inheritdoc />
    public IPair<CloudPatientHearingAidData> PatientHearingAidData
    {
        get => _cloudPatientHearingAidData;
        private set
        {
            if (_cloudPatientHearingAidData != value)
            {
                _cloudPatientHearingAidData = value;
            }
        }
    }

    private ICloudPatientInvitationStatusModel PatientInvitationStatusModel => _cloudModelManager.PatientInvitationStatusModel;

    private ICloudInvitePatientModel InvitePatientModel => _cloudModelManager.InvitePatientModel;

    /// <inheritdoc />
    public bool IsPatientConnectedToCurrentUser
    {
        get
        {
            // Each read makes a network call and waits for it; the result is true only when the
            // current user has an audiologist and fetching the enrolled patient's custom presets
            // returns HTTP 200.
            return CloudServiceProvider?.CurrentUser?.Audiologist != null &&
                   CloudServiceProvider.GetCustomPresetsAsync(EnrolledPatientId).AwaitSynchronously().HttpStatusCode ==
                   HttpStatusCode.OK;
        }
    }

    /// <inheritdoc />
    public async Task<bool> UpdateCustomPresetsAsync(IReadOnlyList<CustomPresetUpdateInfo> customMemoryUpdates, bool isLiveDisconnectMode = false)
    {
        // With no enrolled patient the method returns false without making any network call.
        if (string.IsNullOrEmpty(EnrolledPatientId))
        {
            return false;
        }

        // Live disconnect mode skips the authentication refresh; otherwise a failed or throwing
        // refresh makes the method return false.
        if (!isLiveDisconnectMode)
        {
            try
            {
                if ((await _authenticationService.RefreshAuthenticationAsync().ConfigureAwait(false)).IsSuccessful() == false)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        // The result is the Data flag of the cloud response.
        return (await CloudServiceProvider.UpdateCustomPresetsAsync(EnrolledPatientId, customMemoryUpdates).ConfigureAwait(false)).Data;
    }
    
    /// <inheritdoc />
    public async Task RefreshPatientDataAsync(string? patientId = null)
    {
        try
        {
            if ((await _authenticationService.RefreshAuthenticationAsync().ConfigureAwait(false)).IsSuccessful() == false)
            {
                return;
            }
        }
        catch
        {
            return;
        }

        // A non-empty patientId becomes the fallback mobile id, and null or empty clears it. The
        // read is then forced, so presets and hearing-aid data are fetched again even if they are
        // already loaded.
        EnrolledPatientMobileId = !string.IsNullOrEmpty(patientId) ? patientId : null;
        await GetPatientDataAsync(true).ConfigureAwait(false);
    }

    #endregion

    /// <inheritdoc />
    public async Task<bool> UpdateSelfCheckResultsAsync(IReadOnlyList<SelfCheckResultItem> selfCheckResults)
    {
        return (await CloudServiceProvider.UpdateSelfCheckResultsAsync(EnrolledPatientId, selfCheckResults).ConfigureAwait(false)).Data;
    }

    #region Methods

    private void OnCurrentUserChanged(object sender, CloudUserChangedEventArgs eventArgs)
    {
        // Clears both caches so the next pull fetches data for the new user; clearing presets may
        // raise PatientCustomPresetsChanged.
        PatientHearingAidData = null;
        PatientCustomPresets = null;

        if (_authenticationService.CurrentUser != null)
        {
            // Pulls once and waits for the result before creating the timer, so data is loaded
            // right away instead of after the first interval.
            CloudDataPullingTimerAsyncCallback().AwaitSynchronously();
            DisposeCloudDataPullingTimer();
            // This Timer constructor starts with an infinite due time, so no callback fires until
            // Change below sets the due time and period.
            _cloudDataPullingTimer = new Timer(async _ =>
            {
                try
                {
                    await CloudDataPullingTimerAsyncCallback().ConfigureAwait(false);
                }
                catch
                {
                    // A failed background pull is retried on the next tick.
                }
            });
            _cloudDataPullingTimer.Change(CloudDataPullingInterval, CloudDataPullingInterval);
        }
        else
        {
            // No user is logged in, so pulling stops and the invitation models are reset.
            DisposeCloudDataPullingTimer();
            ResetCloudModels();
        }
    }

    private void OnCurrentPatientChanged(object sender, EventArgs eventArgs)
    {
        // Clears the fallback mobile id on every patient change, even when no user is logged in.
        EnrolledPatientMobileId = null;

        if (_authenticationService.CurrentUser == null)
        {
            return;
        }

        // Resets the models and then pulls synchronously. If the enrolled id changes, the caches
        // are cleared, so the non-forced read fetches them again.
        ResetCloudModels();
        CloudDataPullingTimerAsyncCallback().AwaitSynchronously();
    }

    private async Task CloudDataPullingTimerAsyncCallback()
    {
        // Check authentication.
        if ((await _authenticationService.RefreshAuthenticationAsync().ConfigureAwait(false)).IsSuccessful() == false)
        {
            // A failed refresh stops the timer. Timed pulling resumes only when
            // OnCurrentUserChanged runs again with a logged-in user.
            DisposeCloudDataPullingTimer();
            return;
        }

        CloudPatientRemoteProgrammingTokenInfo remoteProgrammingTokenInfo =
            await _tokenGenerationService.GetRemoteProgrammingTokenAsync().ConfigureAwait(false);

        // Without token info only the token is cleared; the invite model and the invitation status
        // keep their previous values.
        if (remoteProgrammingTokenInfo == null)
        {
            PatientInvitationStatusModel.RemoteProgrammingToken = null;
        }
        else
        {
            // UpdateInvitePatientModel reads LastRemoteProgrammingTokenWasNull before
            // UpdatePatientInvitationStatusModel assigns the new token.
            UpdateInvitePatientModel(remoteProgrammingTokenInfo);
            UpdatePatientInvitationStatusModel(remoteProgrammingTokenInfo);
        }

        await GetPatientDataAsync(false).ConfigureAwait(false);
    }

    private void UpdatePatientInvitationStatusModel(CloudPatientRemoteProgrammingTokenInfo remoteProgrammingTokenInfo)
    {
        PatientInvitationStatusModel.RemoteProgrammingToken = remoteProgrammingTokenInfo.RemoteProgrammingToken;
        // Compares against local time: an expiry tomorrow gives Invited, and an expiry an hour ago
        // gives NotInvited.
        PatientInvitationStatusModel.InvitationStatus = DateTime.Now < remoteProgrammingTokenInfo.RemoteProgrammingTokenExpirationDateTime
            ? CloudPatientInvitationStatus.Invited
            : CloudPatientInvitationStatus.NotInvited;

        // Once the token is stored, the invite model is told about the patient invitation if the
        // status model reports that the previous token was null.
        if (PatientInvitationStatusModel.LastRemoteProgrammingTokenWasNull == true)
        {
            InvitePatientModel.OnPatientInvited(PatientInvitationStatusModel.RemoteProgrammingToken);
        }
    }

    private void UpdateInvitePatientModel(CloudPatientRemoteProgrammingTokenInfo remoteProgrammingTokenInfo)
    {
        // While the invite model is the current model and the last token was not null, the trial
        // fields are left untouched.
        if (_cloudModelManager.CurrentModel == InvitePatientModel && PatientInvitationStatusModel.LastRemoteProgrammingTokenWasNull == false)
        {
            return;
        }

        InvitePatientModel.IsTrialPatient = remoteProgrammingTokenInfo.IsTrialPatient;

        if (remoteProgrammingTokenInfo.IsTrialPatient)
        {
            // A missing start date becomes default(DateTime), and a length of "14" gives 14 while
            // "abc" gives 0. For non-trial patients the trial fields keep their old values.
            InvitePatientModel.TrialPeriodStartDate = remoteProgrammingTokenInfo.TrialPeriodStartDate.GetValueOrDefault();
            InvitePatientModel.TrialPeriodLength = int.TryParse(remoteProgrammingTokenInfo.TrialPeriodLength, out int trialPeriodLength)
                ? trialPeriodLength
                : 0;
        }
    }

    private void ResetCloudModels()
    {
        // Only the current model and the invite model are reset; the invitation status model is
        // not.
        _cloudModelManager.CurrentModel = null;
        InvitePatientModel.Reset();
    }

    private void DisposeCloudDataPullingTimer()
    {
        if (_cloudDataPullingTimer != null)
        {
            // Stops callbacks before disposing. Setting the field to null makes later calls do
            // nothing and lets a new timer be created.
            _cloudDataPullingTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _cloudDataPullingTimer.Dispose();
            _cloudDataPullingTimer = null;
        }
    }

    private async Task GetPatientDataAsync(bool forceCustomPresetsAndHearingAidDataRefresh)
    {
        // If the reading task has already started, return.
        if (await WaitForReadingTaskAsync().ConfigureAwait(false))
        {
            return;
        }

        // The check is repeated inside this lock section, so only one of two callers arriving
        // together starts a read; the other waits for it.
        Task runningReadingTask = null;
        lock (_cloudPatientDataReadingLock)
        {
            if (_cloudPatientDataReadingTaskSource != null)
            {
                runningReadingTask = _cloudPatientDataReadingTaskSource.Task;
            }
            else
            {
                _cloudPatientDataReadingTaskSource = new TaskCompletionSource<bool>();
            }
        }

        if (runningReadingTask != null)
        {
            // This caller found a read started between the two checks, so it waits for that read
            // instead of starting its own.
            await runningReadingTask.ConfigureAwait(false);
            return;
        }

        try
        {
            // Presets are read first because that step sets EnrolledPatientId, and the hearing-aid
            // read depends on it.
            await GetEnrolledPatientIdAndCustomPresetsAsync(forceCustomPresetsAndHearingAidDataRefresh).ConfigureAwait(false);
            await GetPatientHearingAidData(forceCustomPresetsAndHearingAidDataRefresh).ConfigureAwait(false);
        }
        finally
        {
            // Runs even if a read throws, so waiting callers are released with true. The exception
            // still reaches this caller, and the field is cleared under the lock so a new read can
            // start.
            _cloudPatientDataReadingTaskSource.SetResult(true);
            lock (_cloudPatientDataReadingLock)
            {
                _cloudPatientDataReadingTaskSource = null;
            }
        }
    }

    private async Task<bool> WaitForReadingTaskAsync()
    {
        Task readingTask;

        lock (_cloudPatientDataReadingLock)
        {
            // Takes the task under the lock but awaits it outside, because await is not allowed
            // inside a lock block.
            readingTask = _cloudPatientDataReadingTaskSource?.Task;
        }

        if (readingTask != null)
        {
            await readingTask.ConfigureAwait(false);

            return true;
        }

        return false;
    }

    private async Task GetEnrolledPatientIdAndCustomPresetsAsync(bool forceCustomPresetsRefresh)
    {
        string patientRemoteProgrammingIdentifier = GetPatientRemoteProgrammingIdentifier();
        CloudHttpResponse<CloudEnrolledPatientInfo> enrolledPatientInfo =
            await CloudServiceProvider.GetEnrolledPatientInfoAsync(patientRemoteProgrammingIdentifier).ConfigureAwait(false);

        // Prefers the cloud's MobileUserId and falls back to EnrolledPatientMobileId: a cloud
        // value of "" with a fallback of "m1" gives "m1". If both are empty the id becomes null
        // and the caches are cleared.
        string currentlyEnrolledPatientId = !string.IsNullOrEmpty(enrolledPatientInfo.Data?.MobileUserId)
            ? enrolledPatientInfo.Data?.MobileUserId
            : EnrolledPatientMobileId;

        // A response with no Data leaves the audiologist id null.
        EnrolledPatientAudiologistId = enrolledPatientInfo.Data?.AudiologistId;
        EnrolledPatientId = currentlyEnrolledPatientId;

        // Only get custom presets if logged-in and enrolled and either force refresh or not loaded.
        if ((PatientCustomPresets == null || forceCustomPresetsRefresh) &&
            !string.IsNullOrEmpty(EnrolledPatientId) &&
            _authenticationService.CurrentUser != null)
        {
            CloudHttpResponse<IDictionary<string, CustomPresetGetInfo>> customPresets =
                await CloudServiceProvider.GetCustomPresetsAsync(EnrolledPatientId).ConfigureAwait(false);

            // A response with no Data leaves the presets null, so the next non-forced pull tries
            // again.
            PatientCustomPresets = customPresets.Data;
        }
    }

    private async Task GetPatientHearingAidData(bool forcePatientHearingAidDataRefresh)
    {
        // Only get patient hearing aid data if logged-in and enrolled and either force refresh or not loaded.
        if ((PatientHearingAidData == null || forcePatientHearingAidDataRefresh) &&
            !string.IsNullOrEmpty(EnrolledPatientId) &&
            _authenticationService.CurrentUser != null)
        {
            CloudHttpResponse<IDictionary<string, CloudPatientHearingAidData>> hearingAidDataDictionary =
                await CloudServiceProvider.GetCloudPatientHearingAidData(EnrolledPatientId).ConfigureAwait(false);

            // A new pair is built on each fetch, with null sides for missing keys or a failed
            // response. A non-null pair makes later non-forced pulls skip this fetch.
            PatientHearingAidData = new Pair<CloudPatientHearingAidData>
            {
                Left = hearingAidDataDictionary?.Data?.ContainsKey("left") == true ? hearingAidDataDictionary.Data["left"] : null,
                Right = hearingAidDataDictionary?.Data?.ContainsKey("right") == true ? hearingAidDataDictionary.Data["right"] : null
            };
        }
    }
    #endregion

    public Task<bool> GetIsGallaVikSSOSupportedAsync()
    {
       // Passes the call straight to the cloud provider.
       return CloudServiceProvider.GetIsGallaVikSSOSupportedAsync();
    }
}
