/*
 * Runs feedback-cancellation initialization for one instrument side as a long-running process, and
 * reports status and progress through events. BeginAsync first forces the side into
 * live-disconnected mode if it is not live on the wire. It then hooks the firmware canceller's
 * progress events and starts the work through a delegate, which defaults to CreateHostTask and
 * runs a TaskFeedbackCanceller2 on the instrument's task runner. When EnableBinauralExecution has
 * paired two instances, the left instance starts a single binaural task and signals its wait
 * handle, while the right instance waits for that signal and awaits the same task. The finally
 * block clears the pairing and replaces the cancellation source, so pairing has to be set up again
 * before each binaural run.
 */
#region

using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using System.Runtime.ExceptionServices;

#endregion

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    public class MonauralFbcInitialization : IMonauralFbcInitialization, IMonauralLongRunningProcess
    {
        /// <summary>
        /// Performs the actual run for a given fitting side and returns results for both sides. It
        /// is supplied by the caller or falls back to CreateHostTask.
        /// </summary>
        private readonly BinauralFbcDelegate _binauralFbcDelegate;

        // references
        private readonly IFittingInstrument _instrument;
        private readonly IBasicLog _logger;
        /// <summary>
        /// The host sets this only after it has assigned ExecutionTask. The paired instance waits
        /// on the host's handle, not on its own. With AutoReset, one successful wait consumes the
        /// signal.
        /// </summary>
        private readonly EventWaitHandle _binauralWaitHandle = new(initialState: false, EventResetMode.AutoReset);
        private int _progressPercent;
        private LongRunningProcessState _status;
        /// <summary>
        /// Replaced in the finally block of every BeginAsync, so each run gets a fresh source and a
        /// cancel from an earlier run does not carry over.
        /// </summary>
        private CancellationTokenSource CancelSource { get; set; } = new();

        public MonauralFbcInitialization(IFittingInstrument instrument, BinauralFbcDelegate binauralFbcDelegate = null)
        {
            _instrument = instrument.ThrowIfNull(nameof(instrument));
            // A null argument selects the default device-backed implementation.
            _binauralFbcDelegate = binauralFbcDelegate ?? CreateHostTask;
            _logger = BasicLogManager.GetLogger("FeedbackCanceller");
        }

        public event EventHandler<MonauralFbcProgress> ProgressUpdated;

        public bool IsBinauralExecution { get; set; }


        /// <summary>
        /// Set only on the non-host side by EnableBinauralExecution. It is used to reach the host's
        /// wait handle and its task.
        /// </summary>
        private MonauralFbcInitialization BinauralExecution_HostInstance { get; set; }

        private bool BinauralExecution_IsHost { get; set; }

        /// <summary>
        /// The non-host copies the host's task here, so in a binaural run both instances await the
        /// same result pair.
        /// </summary>
        private Task<IReadOnlyPair<FeedbackCancellationResult>> ExecutionTask { get; set; }
        private Side InstrumentSide => _instrument.Side;

        public async Task BeginAsync()
        {
            IFittingInstrumentConnectionStatusServices connectionStatusSvcs = _instrument.SideCommServices
                .GetInterface<IFittingInstrumentConnectionStatusServices>();
            IFittingServices fittingServices = _instrument.CommServices.GetInterface<IFittingServices>();

            // The null-conditional makes feedbackCanceller null when there is no
            // HearingAidController. The attach and detach helpers skip a null canceller, so no
            // progress is forwarded in that case.
            IFeedbackCanceller feedbackCanceller = _instrument.MarketedHearingAidController.HearingAidController?.FirmwareControl
                .GetComponent<IFeedbackCanceller>();

            try
            {
                await connectionStatusSvcs.ForceLiveDisconnectedModeIfCurrentlyNotLiveOnWireAsync();

                AttachComponentListeners(feedbackCanceller);
                Status = LongRunningProcessState.Running;

                // Process sequence:
                // 1. Start, create if host task
                // 2a. If host, signal handle
                // 2b. If not host, wait for handle

                // 3a. Await host completion
                // 3b. Await secondary completion

                if (IsBinauralExecution)
                {
                    // EnableBinauralExecution makes the left side the host. The right side only
                    // binds to the host's task.
                    if (BinauralExecution_IsHost)
                    {
                        _logger.Info("Initializing host task");
                        OnProgressChanged(MonauralFbcProgressId.InProgress);

                        // We are starting the host task
                        ExecutionTask = Task.Run(() => _binauralFbcDelegate(_instrument, FittingSide.Binaural,
                            CancelSource.Token));
                        // Signalled only after ExecutionTask is assigned, so the waiting side
                        // never reads the host's task before it exists.
                        _binauralWaitHandle.Set();
                    }
                    else
                    {
                        // The host's BeginAsync must reach Set within one second of this wait
                        // starting. Otherwise the throw below is handled by the general catch,
                        // which rethrows unless this side is found disconnected.
                        if (!BinauralExecution_HostInstance._binauralWaitHandle.WaitOne(TimeSpan.FromSeconds(1)))
                        {
                            throw new Exception("Failed to start host task");
                        }

                        _logger.Info("Binding to host task");
                        // The non-host raises no InProgress event of its own. Its progress arrives
                        // only through its canceller listener.
                        ExecutionTask = BinauralExecution_HostInstance.ExecutionTask;
                    }
                }
                else
                {
                    OnProgressChanged(MonauralFbcProgressId.InProgress);

                    // Standard monaural execution
                    ExecutionTask = Task.Run(() => _binauralFbcDelegate(_instrument, InstrumentSide.ToFittingSide(),
                        CancelSource.Token));
                }

                IReadOnlyPair<FeedbackCancellationResult> results = await ExecutionTask;
                // Each instance picks its own side from the pair. For example, in a binaural run
                // the right instance reads results[Right] from the task the left instance started.
                FeedbackCancellationResult myResult = results[InstrumentSide];

                if (myResult.ExceptionDuringCancellationAttempt != null)
                {
                    // Rethrows the stored exception with its original stack trace, so it reaches
                    // the catch blocks below like any other failure.
                    ExceptionDispatchInfo.Capture(myResult.ExceptionDuringCancellationAttempt).Throw();
                }

                if (myResult.Cancelled)
                {
                    Status = LongRunningProcessState.Cancelled;
                }
                else
                {
                    Status = LongRunningProcessState.CompletedSuccessfully;
                }
            }
            catch (ObjectDisposedException)
            {
                // A disposed object or a BLE timeout forces this side into live-disconnected mode
                // and swallows the exception. Status is then left to the finally block.
                _instrument.CommServices.CommunicationsManager.ForceLiveDisconnectedMode(InstrumentSide.ToFittingSide());
            }
            catch (BLEDeviceTimeoutException)
            {
                _instrument.CommServices.CommunicationsManager.ForceLiveDisconnectedMode(InstrumentSide.ToFittingSide());
            }
            catch (Exception e)
            {
                // For any other exception, the code checks whether this side has disconnected. If
                // it has, the error is logged as a warning and swallowed. If not, it is logged and
                // rethrown.
                FittingSide sidesDisconnected = await fittingServices.VerifyIfAnySidesAreDisconnectedAsync(InstrumentSide.ToFittingSide()).ConfigureAwait(false);

                if (sidesDisconnected.IsSideIncluded(InstrumentSide))
                {
                    _logger.Warn(
                        $"Feedback Canceller Operation {InstrumentSide} was interrupted due to disconnection of side(s): {sidesDisconnected}.", e);
                }
                else
                {
                    _logger.Error("Exception encountered during ", e);

                    // Preserves the original stack trace for the caller of BeginAsync.
                    ExceptionDispatchInfo.Capture(e).Throw();
                }
            }
            finally
            {
                // Detached in finally so the handler is removed on every exit path, including
                // failures.
                DetachComponentListeners(feedbackCanceller);

                // Reset internal variables used during init
                IsBinauralExecution = false;
                // Pairing state is cleared after every run, whatever the outcome.
                BinauralExecution_IsHost = false;
                BinauralExecution_HostInstance = null;
                CancelSource = new CancellationTokenSource();

                // Any exit that leaves Status in progress, such as a swallowed exception, ends as
                // Failed.
                if (Status.InProgress())
                {
                    Status = LongRunningProcessState.Failed;
                }
            }
        }

        public async Task<bool> CancelAsync(CancellationReason reason = CancellationReason.CancelledByUser)
        {
            // Returns false when no task has been started (null gives true through ??) or when the
            // task has already finished.
            if (ExecutionTask?.IsCompleted ?? true)
            {
                return false;
            }

            CancelSource.Cancel();

            // Waits for the run to end after requesting cancellation. If the task faults, awaiting
            // it rethrows that fault here.
            await ExecutionTask;
            return Status == LongRunningProcessState.Cancelled;
        }

        /// <summary>
        /// Returns true only when a virtual hearing aid exists and has the feedback-cancellation
        /// feature, the source is live or cloud, and the side reports a connected instrument.
        /// </summary>
        public bool CanExecute()
        {
            if (_instrument.VirtualHearingAid == null)
            {
                return false;
            }

            var fbcFeature = _instrument.VirtualHearingAid.GetComponent<IFeedbackCancellationFeature>();
            if (fbcFeature == null)
            {
                return false;
            }

            if (!_instrument.Source.IsLiveOrCloud())
            {
                return false;
            }

            if (!_instrument.SideCommServices.GetInterface<ISideConnectionStatusServices>().InstrumentIsConnected)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Must be called on both instances before BeginAsync. An argument of any other
        /// implementation type is ignored. The left instance becomes host, and the other instance
        /// stores a reference to it, so the link runs one way only, from non-host to host.
        /// </summary>
        public void EnableBinauralExecution(IMonauralFbcInitialization otherSide)
        {
            if (otherSide is not MonauralFbcInitialization monauralOtherSide)
            {
                return;
            }

            IsBinauralExecution = true;

            if (InstrumentSide == Side.Left)
            {
                BinauralExecution_IsHost = true;
            }
            else
            {
                BinauralExecution_HostInstance = monauralOtherSide;
            }
        }

        /// <summary>
        /// The default delegate. It runs one TaskFeedbackCanceller2 for the requested side or sides
        /// on the communications task runner, then returns that task's per-side results.
        /// </summary>
        private static async
            Task<IReadOnlyPair<FeedbackCancellationResult>> CreateHostTask(IFittingInstrument instrument, FittingSide fittingSide,
                CancellationToken cancelToken)
        {
            var taskRunner = instrument.CommServices.CommunicationsManager.TaskRunner;

            var fbcTask = new TaskFeedbackCanceller2(fittingSide);
            await taskRunner.ExecuteTaskAsync(fbcTask, cancelToken);

            return fbcTask.FeedbackCancellationResults;
        }

        private void AttachComponentListeners(IFeedbackCanceller feedbackCanceller)
        {
            if (feedbackCanceller != null)
            {
                feedbackCanceller.ProgressChanged += FeedbackCanceller_ProgressChanged;
            }
        }

        private void DetachComponentListeners(IFeedbackCanceller feedbackCanceller)
        {
            if (feedbackCanceller != null)
            {
                feedbackCanceller.ProgressChanged -= FeedbackCanceller_ProgressChanged;
            }
        }

        private void FeedbackCanceller_ProgressChanged(object sender, FeedbackCancellationProgressEventArgs e)
        {
            // Maps the firmware progress id onto the matching MonauralFbcProgressId. An id outside
            // these five throws inside the event handler, on whatever thread raised the event.
            MonauralFbcProgressId progressId = e.FBCInitProgressID switch
            {
                FBCInitProgressID.InitializingAid => MonauralFbcProgressId.InitializingAid,
                FBCInitProgressID.PerformingFBCInitialization => MonauralFbcProgressId.PerformingFBCInitialization,
                FBCInitProgressID.ReadingFBCInitResults => MonauralFbcProgressId.ReadingFBCInitResults,
                FBCInitProgressID.GeneratingFBCInitFilter => MonauralFbcProgressId.GeneratingFBCInitFilter,
                FBCInitProgressID.SavingFBCInitFilter => MonauralFbcProgressId.SavingFBCInitFilter,
                _ => throw new ArgumentOutOfRangeException(nameof(e.FBCInitProgressID))
            };

            OnProgressChanged(progressId);
        }

        private void OnProgressChanged(MonauralFbcProgressId progressId)
        {
            // Each progress event carries this instance's side, so a listener serving both sides
            // can tell them apart.
            ProgressUpdated?.Invoke(this, new MonauralFbcProgress(InstrumentSide, progressId));
        }

        #region IProgressReporter + IStatusReporter Members

        public event EventHandler<int> ProgressChanged;
        public event EventHandler<LongRunningProcessState> StatusChanged;

        /// <summary>
        /// Cancellation is offered only while running and never for cloud-sourced instruments.
        /// </summary>
        public bool CanCancel => Status.InProgress() && _instrument.Source != FittingInstrumentSource.Cloud;

        public bool CanPause => false;

        /// <summary>
        /// The event fires only when the value actually changes.
        /// </summary>
        public int ProgressPercent
        {
            get { return _progressPercent; }
            set
            {
                if (_progressPercent != value)
                {
                    _progressPercent = value;
                    ProgressChanged?.Invoke(this, _progressPercent);
                }
            }
        }

        /// <summary>
        /// StatusChanged fires only when the value actually changes, so assigning the same state
        /// twice raises no second event.
        /// </summary>
        public LongRunningProcessState Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    StatusChanged?.Invoke(this, _status);
                }
            }
        }

        #endregion

        #region IMonauralLongRunningProcess Members

        public Task<bool> PauseAsync()
        {
            throw new InvalidOperationException("Cannot pause/resume this operation");
        }

        public Task<bool> ResumeAsync()
        {
            throw new InvalidOperationException("Cannot pause/resume this operation");
        }

        #endregion


        /// <summary>
        /// Makes the same call as the host's Task.Run lambda in BeginAsync, but without Task.Run.
        /// </summary>
        private Task<IReadOnlyPair<FeedbackCancellationResult>> BothSidesExecuteDelegate_Async()
        {
            return _binauralFbcDelegate(_instrument, FittingSide.Binaural, CancelSource.Token);
        }

        /// <summary>
        /// Makes the same call as the monaural branch of BeginAsync, using this instrument's own
        /// side.
        /// </summary>
        private Task<IReadOnlyPair<FeedbackCancellationResult>> MonauralExecuteDelegate_Async()
        {
            return _binauralFbcDelegate(_instrument, InstrumentSide.ToFittingSide(), CancelSource.Token);
        }
    }
}
