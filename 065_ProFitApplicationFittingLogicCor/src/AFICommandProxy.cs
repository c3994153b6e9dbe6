/*
 * Runs feedback-cancellation initialization for the requested fitting side or sides as an
 * asynchronous feature command, turning firmware progress into localized progress text and the
 * task outcome into a completion status. BeginFeature resets the side tracker, then
 * BeginFeatureImpl switches each side's connection to live-disconnected mode if it is not live,
 * subscribes a per-side progress handler and starts the initialization through the feature command
 * agent. Progress arrives on a worker thread and is serialized by a lock before formatting.
 * EndFeatureImpl or CancelFeatureImpl detaches the handlers; EndFeatureImpl also unwraps task
 * exceptions and compares the successful side with the requested one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.ProgrammerManagement;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using ProFit.Framework.Configuration;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Holds per-run state (requested side, subscribed cancellers, sides that have reported), so
    /// one instance drives one feature run at a time.
    /// </summary>
    internal class AFICommandProxy : AsynchronousFeatureCommandProxy
    {
        public AFICommandProxy(FittingDataManager fittingDataManager)
        {
            _fittingDataManager = fittingDataManager;
            _feedbackCancellers = new Pair<IFeedbackCanceller>();
        }

        private string _featureName;
        /// <summary>
        /// Looks up the translated feature name on first use and reuses it; a null result is looked
        /// up again on the next access.
        /// </summary>
        private string FeatureName
        {
            get
            {
                if(_featureName == null)
                    _featureName = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AFIFeatureText);

                return _featureName;
            }
        }

        /// <summary>
        /// Requested side, set in BeginFeatureImpl and read by progress formatting, completion
        /// status, unsubscription and GoToLiveDisconnectedMode.
        /// </summary>
        private FittingSide _sideRunningAFI;

        private readonly FittingDataManager _fittingDataManager;
        /// <summary>
        /// Only stored and returned here; nothing in this class acts on it.
        /// </summary>
        private bool _cancelPendingCommandsOnFailed;
        /// <summary>
        /// Serializes the left and right progress handlers so updates to _initializingAidSide and
        /// the progress messages they fire do not interleave.
        /// </summary>
        private readonly object _progressSync = new object();
        /// <summary>
        /// One canceller slot per side; a slot is null when no canceller was found or after it has
        /// been unsubscribed.
        /// </summary>
        private readonly Pair<IFeedbackCanceller> _feedbackCancellers;
        /// <summary>
        /// Collects the sides that have reported progress in the current run.
        /// </summary>
        private SideHelper _initializingAidSide;

        public override IBinauralFeatureCommandServices BeginFeature(Pair<IFittingInstrument> fittingInstruments, FittingSide attemptedSide)
        {
            // A fresh helper per run keeps sides reported in an earlier run from making a
            // single-side report look binaural.
            _initializingAidSide = new SideHelper();
            return base.BeginFeature(fittingInstruments, attemptedSide);
        }

        /// <summary>
        /// An instrument qualifies only when its virtual hearing aid exposes the feedback
        /// cancellation component.
        /// </summary>
        public override bool IsInstrumentValidForFeature(IFittingInstrument fi)
        {
            //must be able to get AFI
            return fi.VirtualHearingAid.GetComponent<IFeedbackCancellationFeature>() != null;
        }

        // Called by BaseCommandProxy.BeginFeature
        protected override IAsyncResult BeginFeatureImpl(IBinauralFeatureCommandServices featureCommandServices, FittingSide side)
        {
            // Get/store feedback cancellers for subscribing to progress events
            foreach (Side dormerex2Side in side.GetSingleDormerex2SideIterator())
            {
                IFittingInstrument fi = _fittingDataManager.Instruments[dormerex2Side];

                var fittingInstrumentService = fi.SideCommServices.GetInterface<IFittingInstrumentConnectionStatusServices>();

                // Blocks until the connection switch completes, so the canceller is read and
                // initialization starts only afterwards.
                AsyncHelper.RunSync(() => fittingInstrumentService.ForceLiveDisconnectedModeIfCurrentlyNotLiveOnWireAsync());

                // If there is no hearing aid controller, the null-conditional yields null and this
                // side gets no progress subscription.
                IFeedbackCanceller feedbackCanceller = fi.MarketedHearingAidController.HearingAidController?.FirmwareControl.GetComponent<IFeedbackCanceller>();
               
                // Stored even when null, so the slot reflects this run and unsubscription skips
                // it.
                _feedbackCancellers[dormerex2Side] = feedbackCanceller;

                if (feedbackCanceller != null)
                {
                    // Separate handlers let each progress event be attributed to the side whose
                    // canceller raised it.
                    if (dormerex2Side == Side.Left)
                        feedbackCanceller.ProgressChanged += LeftFeedbackCancellerProgressChanged;
                    else
                        feedbackCanceller.ProgressChanged += RightFeedbackCancellerProgressChanged;
                }
            }

            _sideRunningAFI = side;

            FireProgressEvent(GetTranslatorString(ProFitStringEnums.ProFitStringKeys.BaseFeatureProgressTextStart, FeatureName));
            return featureCommandServices.FeatureCommandAgent.BeginPerformFBCInitialization(side);
        }

        // Called by BaseCommandProxy.EndFeature
        protected override FeatureCommandCompletionResults EndFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
        {
            TaskFeedbackCanceller2 task = featureCommandServices.FeatureCommandAgent.GetRunningTask<TaskFeedbackCanceller2>(_AsyncResult);

            FeatureCommandCompletionResults results = new FeatureCommandCompletionResults();

            // Reduces the per-side results to the side(s) that succeeded; e.g. left succeeded and
            // right failed gives Left.
            FittingSide successfulSide = task.FeedbackCancellationResults.GetTrueSide(res => res.Successful);

            if (task.Exception != null)
            {
                // Strips wrapper exceptions so the switch below can match the underlying cause.
                Exception ex = UnwrapException(task.Exception);

                switch (ex)
                {
                    // A disposed object is treated as a lost connection: the sides drop to
                    // live-disconnected mode and no exception is added to the results.
                    case ObjectDisposedException objDisposed:
                        GoToLiveDisconnectedMode();
                        break;

                    // A BLE timeout is handled the same way as disposal; the completion status is
                    // still computed from successfulSide.
                    case BLEDeviceTimeoutException timeoutException:
                        GoToLiveDisconnectedMode();
                        break;

                    default:
                        // Any other cause is reported to the caller through the results.
                        results.AddException(ex);
                        break;
                }
            }

            // Handlers are detached before the finished message, so the cancellers raise no
            // further progress text for this run.
            UnsubscribeFeedbackCancelerProgressEvent(_sideRunningAFI);
            FireProgressEvent(GetTranslatorString(ProFitStringEnums.ProFitStringKeys.BaseFeatureProgressTextFinished, FeatureName));

            var featureCompletionInfo = new FeatureCommandCompletionInfo(GetCompletionStatus(successfulSide));
            results.CompletedEventArgs = new FeatureCommandCompletedEventArgs(featureCompletionInfo);

            return results;
        }

        /// <summary>
        /// Examples: requested Binaural and both succeeded gives SuccessfullyCompleted; requested
        /// Binaural and only Left succeeded gives VariesBetweenSides; requested Left and nothing
        /// succeeded gives Failed.
        /// </summary>
        private FeatureCommandCompletedStatus GetCompletionStatus(FittingSide successfulSide)
        {
            // If successfulSide equals _sideRunningAFI, then we were able to do the requested operation.
            if (_sideRunningAFI == successfulSide)
            {
                return FeatureCommandCompletedStatus.SuccessfullyCompleted;
            }
            else if (_sideRunningAFI.IsSideIncluded(successfulSide))
            {
                // successfulSide isn't exclusively equal to _sideRunningAFI, which means there was an error
                // with one of the sides. successfulSide also isn't equal to .Both or .Neither.  
                // So successfulSide = Left or Right while the other is either not assigned or failed.
                return FeatureCommandCompletedStatus.VariesBetweenSides;
            }

            return FeatureCommandCompletedStatus.Failed; //either none or both...
        }

        // Called by BaseCommandProxy.CancelFeature
        protected override void CancelFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
        {
            // Detaches progress handlers first so progress raised while cancelling is not
            // reported.
            UnsubscribeFeedbackCancelerProgressEvent(_sideRunningAFI);

            featureCommandServices.FeatureCommandAgent.CancelFBCInitialization(_AsyncResult);
        }

        public override string GetUnexpectedErrorMessage()
        {
            return GetTranslatorString(ProFitStringEnums.ProFitStringKeys.BaseFeatureSwitchSidesMsg, FeatureName);
        }

        public override void CancelPendingCommandsOnFailed(bool flag)
        {
            _cancelPendingCommandsOnFailed = flag;
        }

        public override bool IsCancelPendingCommandsOnFailed()
        {
            return _cancelPendingCommandsOnFailed;
        }

        #region Worker Thread

        // These events are sent on the worker thread and therefore as much work as possible has been moved to the
        // main AFI worker thread log in CommunicationsMgr_FeedbackCancelInitializationProgress.
        private void LeftFeedbackCancellerProgressChanged(object sender, FeedbackCancellationProgressEventArgs e)
        {
            lock (_progressSync)
            {
                CommunicationsMgr_FeedbackCancelInitializationProgress(FittingSide.Left, e);

            }
        }

        private void RightFeedbackCancellerProgressChanged(object sender, FeedbackCancellationProgressEventArgs e)
        {
            lock (_progressSync)
            {
                CommunicationsMgr_FeedbackCancelInitializationProgress(FittingSide.Right, e);
            }
        }
        #endregion //Worker Thread

        private void CommunicationsMgr_FeedbackCancelInitializationProgress(FittingSide side, FeedbackCancellationProgressEventArgs e)
        {
            // Once both left and right have reported, the helper's Side reads Binaural, which the
            // DeterminingGain case checks.
            _initializingAidSide.Add(side);

            string sideIndicator = GetSideIndicator(side);
            // Indicator for the whole requested side, used where a message refers to the run
            // rather than the reporting side.
            string afiSideIndicator = GetSideIndicator(_sideRunningAFI);

            // Progress IDs not handled below leave this empty, and the empty text is still fired.
            string progress = string.Empty;

            switch (e.FBCInitProgressID)
            {
                case FBCInitProgressID.CompensatingATC:
                    // Argument order must match the placeholders of the translated template, which
                    // here takes the feature name twice.
                    progress = GetTranslatorString(ProFitStringEnums.ProFitStringKeys.AFIFBCProgressTestingGain, FeatureName, FeatureName, sideIndicator);
                    break;

                case FBCInitProgressID.DeterminingGain:
                    // After both sides have reported, the message says "both" even though this
                    // event came from one side.
                    if (_initializingAidSide.Side == FittingSide.Binaural)
                        sideIndicator = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SIDE_BOTH);

                    progress = GetTranslatorString(ProFitStringEnums.ProFitStringKeys.AFIFBCProgressDeterminingGain, FeatureName, sideIndicator);

                    break;

                case FBCInitProgressID.UnsuccessfulAutoMusicTest:
                    progress = GetTranslatorString(ProFitStringEnums.ProFitStringKeys.AFIFBCProgressUnsuccessfulAutoMusicTest, FeatureName, FeatureName, afiSideIndicator);
                    break;

                case FBCInitProgressID.LoadingGain:
                    progress = GetTranslatorString(ProFitStringEnums.ProFitStringKeys.AFIFBCProgressLoadingNotch, FeatureName, FeatureName, sideIndicator);
                    break;

                case FBCInitProgressID.StoringGain:
                    progress = GetTranslatorString(ProFitStringEnums.ProFitStringKeys.AFIFBCProgressStoringGain, FeatureName, FeatureName, sideIndicator);
                    break;
            }

            FireProgressEvent(progress);
        }

        private string GetSideIndicator(FittingSide side)
        {
            // Side values other than Binaural, Left and Right produce an empty indicator.
            string sideIndicator = string.Empty;

            switch (side)
            {
                case FittingSide.Binaural:
                    sideIndicator = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SIDE_BOTH);
                    break;

                case FittingSide.Left:
                    sideIndicator = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SIDE_LEFT);
                    break;

                case FittingSide.Right:
                    sideIndicator = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SIDE_RIGHT);
                    break;
            }
            return sideIndicator;
        }

        private string GetTranslatorString(ProFitStringEnums.ProFitStringKeys inspireStringKey, params string[] args)
        {
            // Formats with the invariant culture; a template with more placeholders than supplied
            // arguments makes string.Format throw a FormatException.
            return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(inspireStringKey), args);
        }

        private void UnsubscribeFeedbackCancelerProgressEvent(FittingSide side)
        {
            // Only the sides within the given side are detached.
            foreach (Side dormerex2Side in side.GetSingleDormerex2SideIterator())
            {
                IFeedbackCanceller feedbackCanceller = _feedbackCancellers[dormerex2Side];

                if (feedbackCanceller != null)
                {
                    if (dormerex2Side == Side.Left)
                        feedbackCanceller.ProgressChanged -= LeftFeedbackCancellerProgressChanged;
                    else
                        feedbackCanceller.ProgressChanged -= RightFeedbackCancellerProgressChanged;

                    // Clearing the slot makes a second call for the same side, such as cancel
                    // followed by end, do nothing.
                    _feedbackCancellers[dormerex2Side] = null;
                }
            }
        }

        /// <summary>
        /// Recursively peels InvalidOperationException and AggregateException wrappers; e.g.
        /// AggregateException → InvalidOperationException → TimeoutException returns the
        /// TimeoutException. Any other type stops the unwrapping, as does a wrapper without an
        /// inner exception.
        /// </summary>
        private Exception UnwrapException(Exception ex)
        {
            Exception temp = ex;

            switch (temp)
            {
                case InvalidOperationException invalidOperationException:
                    if (invalidOperationException.InnerException != null)
                        return UnwrapException(invalidOperationException.InnerException);
                    else
                        return temp;

                case AggregateException aggEx:
                    // For an AggregateException, InnerException is its first inner exception; any
                    // other inner exceptions are not inspected.
                    if (aggEx.InnerException != null)
                        return UnwrapException(aggEx.InnerException);
                    else
                        return temp;

                default:
                    return ex;
            }
        }

        private IDeviceModel GetDeviceModel(Side side)
        {
            // Returns null when the communications manager is absent.
            return _fittingDataManager.CommServices.CommunicationsManager?.GetDeviceModel(side);
        }

        /// <summary>
        /// Forces live-disconnected mode on each requested side whose device is not already
        /// disconnected.
        /// </summary>
        private void GoToLiveDisconnectedMode()
        {
            var dormerex2Sides = _sideRunningAFI.GetSingleDormerex2SideIterator();

            var sidesWithModels = dormerex2Sides.Select(GetDeviceModel);

            var sidesOnWire = sidesWithModels.Where(s => s.InstrumentConnectionStatusProvider.InstrumentConnectionStatus != InstrumentConnectionStatus.Disconnected);

            foreach (var side in sidesOnWire)
            {
                side.CommunicationsManager?.ForceLiveDisconnectedMode(side.Side);
            }
        }
    }
}
