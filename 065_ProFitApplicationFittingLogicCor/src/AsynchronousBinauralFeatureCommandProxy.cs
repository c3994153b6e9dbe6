/*
 * Runs one feature command on a left and a right proxy at the same time, and presents both sides
 * as a single proxy. BeginFeature puts a wrapper for each requested side into a pending pair and
 * starts each wrapper on its own thread-pool task. When a side completes, or fails to start,
 * EndCurrentCommand records it in the completed pair and may set a shared cancel flag. One
 * combined FeatureCommandCompleted is raised, under an interlocked guard, once every requested
 * side has completed or cancel has been requested. EndFeature then merges the per-side results,
 * cancels any side still running and sets both pairs to null.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    public class AsynchronousBinauralFeatureCommandProxy : IFeatureCommandProxy, IDisposable
    {
        private readonly IFeatureCommandProxy _leftProxy;
        private readonly IFeatureCommandProxy _rightProxy;
        /// <summary>
        /// Holds one wrapper for each side requested in BeginFeature; a side that was not requested
        /// keeps a null slot.
        /// </summary>
        private Pair<FeatureCommandProxyWrapper> _pendingProxyWrappers;
        /// <summary>
        /// Filled slot by slot, by side, as sides finish. Comparing its SupportedSide with the
        /// pending pair tells whether every requested side is done.
        /// </summary>
        private Pair<FeatureCommandProxyWrapper> _completedProxyWrappers;
        /// <summary>
        /// Latest percent reported by each side, indexed by side. It is used to build one combined
        /// progress value.
        /// </summary>
        private Pair<double> _progressPerSide;
        /// <summary>
        /// When true, a side that ends with any status other than Successful sets
        /// CancelPendingCommands.
        /// </summary>
        private bool _cancelPendingCommandsOnFailed = false;
        /// <summary>
        /// Wraps an int so that threads from different sides can share the flag through
        /// Interlocked. CompareExchange(ref x, 1, 1) only ever swaps 1 for 1, so it is an atomic
        /// read that leaves the value unchanged.
        /// </summary>
        private bool CancelPendingCommands
        {
            get => Interlocked.CompareExchange(ref _cancelPendingCommandsBackValue, 1, 1) == 1;
            set => Interlocked.Exchange(ref _cancelPendingCommandsBackValue, value ? 1 : 0);
        }
        private int _cancelPendingCommandsBackValue = 0;
        /// <summary>
        /// Is 0 until the combined completion event has been raised for the current run, then 1.
        /// BeginFeature resets it.
        /// </summary>
        private int _featureCommandCompletedFired = 0;
        private object _featureParameter;

        public AsynchronousBinauralFeatureCommandProxy(IFeatureCommandProxy left, IFeatureCommandProxy right)
        {
            _leftProxy = left;
            _rightProxy = right;
        }
        public object FeatureParameter
        {
            get => _featureParameter;
            // Stores the value and passes it to each side proxy that is not null.
            set
            {
                _featureParameter = value;
                if (_rightProxy != null)
                {
                    _rightProxy.FeatureParameter = value;
                }

                if (_leftProxy != null)
                {
                    _leftProxy.FeatureParameter = value;
                }
            }
        }
        /// <summary>
        /// Routes the check to the proxy for the instrument's side. Any side other than Left or
        /// Right throws.
        /// </summary>
        public bool IsInstrumentValidForFeature(IFittingInstrument fi)
        {
            if (fi.Side == Side.Right)
            {
                return _rightProxy.IsInstrumentValidForFeature(fi);
            }
            else if (fi.Side == Side.Left)
            {
                return _leftProxy.IsInstrumentValidForFeature(fi);
            }

            throw new ArgumentException($"Side must be left or right");
        }

        /// <summary>
        /// Returns at once with null while both sides run in the background. EndFeature and
        /// CancelFeature do not read the services argument they are given.
        /// </summary>
        public ProFit.Framework.Communications.FittingInterfacesAndTypes.IBinauralFeatureCommandServices BeginFeature(Pair<IFittingInstrument> fittingInstruments, FittingSide side)
        {
            // New pairs for each run, so that wrappers and progress from an earlier run do not
            // count toward this one.
            _pendingProxyWrappers = new Pair<FeatureCommandProxyWrapper>();
            _completedProxyWrappers = new Pair<FeatureCommandProxyWrapper>();
            _progressPerSide = new Pair<double>();

            // Both flags are reset before any task starts; otherwise a task could see the previous
            // run's cancel or fired state.
            CancelPendingCommands = false;
            Interlocked.Exchange(ref _featureCommandCompletedFired, 0);

            if (side.IsSideIncluded(FittingSide.Left))
            {
                _pendingProxyWrappers.Left = new FeatureCommandProxyWrapper(_leftProxy, fittingInstruments.Left, FittingSide.Left);
            }
            if (side.IsSideIncluded(FittingSide.Right))
            {
                _pendingProxyWrappers.Right = new FeatureCommandProxyWrapper(_rightProxy, fittingInstruments.Right, FittingSide.Right);
            }

            BeginExecutingCommand();
            return null;
        }

        /// <summary>
        /// Merges the two sides. When both sides are present, equal statuses are kept and different
        /// ones give VariesBetweenSides; for example, left Successful and right Failed gives
        /// VariesBetweenSides. When only one side is present, its info object is used as it is.
        /// When neither is, a default info is returned.
        /// </summary>
        public FeatureCommandCompletionResults EndFeature(ProFit.Framework.Communications.FittingInterfacesAndTypes.IBinauralFeatureCommandServices featureCommandServices)
        {
            FeatureCommandCompletionInfo combinedCompletionInfo = new FeatureCommandCompletionInfo();

            FeatureCommandCompletionInfo rightCompletionInfo = _completedProxyWrappers.Right?.CompletionInfo;
            FeatureCommandCompletionInfo leftCompletionInfo = _completedProxyWrappers.Left?.CompletionInfo;

            if (rightCompletionInfo != null && leftCompletionInfo != null)
            {
                if (rightCompletionInfo.CompletedStatus == leftCompletionInfo.CompletedStatus)
                {
                    combinedCompletionInfo.CompletedStatus = rightCompletionInfo.CompletedStatus;
                }
                else
                {
                    combinedCompletionInfo.CompletedStatus = FeatureCommandCompletedStatus.VariesBetweenSides;
                }
            }
            else if (rightCompletionInfo != null)
            {
                combinedCompletionInfo = rightCompletionInfo;
            }
            else if (leftCompletionInfo != null)
            {
                combinedCompletionInfo = leftCompletionInfo;
            }

            FeatureCommandCompletionResults completedResults = new FeatureCommandCompletionResults(
                    new FeatureCommandCompletedEventArgs(combinedCompletionInfo, leftCompletionInfo, rightCompletionInfo), Array.Empty<Exception>());

            // Gathers the exceptions that every completed side collected during start, end or
            // cancel.
            foreach (FeatureCommandProxyWrapper wrapper in _completedProxyWrappers)
            {
                foreach (Exception e in wrapper.Exceptions)
                {
                    completedResults.AddException(e);
                }
            }

            // A side with no completed entry is still running. Its handlers are removed before it
            // is cancelled, so a late completion cannot reach EndCurrentCommand after the pairs
            // are set to null. A failure to cancel is added to the results and is not thrown.
            foreach (FeatureCommandProxyWrapper wrapper in _pendingProxyWrappers)
            {
                if (_completedProxyWrappers[wrapper.Side] == null)
                {
                    wrapper.Proxy.FeatureCommandCompleted -= CommandProxy_FeatureCommandCompleted;
                    wrapper.Proxy.ProgressEvent -= CommandProxy_ProgressEvent;
                    try
                    {
                        wrapper.CancelFeature();
                    }
                    catch (Exception e)
                    {
                        completedResults.AddException(e);
                    }
                }
            }

            // Setting both pairs to null ends the run; the next BeginFeature creates them again.
            _completedProxyWrappers = null;
            _pendingProxyWrappers = null;
            return completedResults;
        }

        public FeatureCommandCompletionResults GetFailedCompletionResults(FittingSide side)
        {
            // A Failed result with the message text from both sides, tagged with the given side.
            return new FeatureCommandCompletionResults(new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.Failed, GetUnexpectedErrorMessage()), side, Array.Empty<Exception>());
        }

        /// <summary>
        /// Asks each side that was started to cancel. A cancel exception is stored on that side's
        /// wrapper and is not thrown. This method does not raise completion itself.
        /// </summary>
        public void CancelFeature(ProFit.Framework.Communications.FittingInterfacesAndTypes.IBinauralFeatureCommandServices featureCommandServices)
        {
            if (_pendingProxyWrappers.Left != null)
            {
                try
                {
                    _pendingProxyWrappers.Left.CancelFeature();
                }
                catch (Exception e)
                {
                    _pendingProxyWrappers.Left.Exceptions.Add(e);
                }
            }

            if (_pendingProxyWrappers.Right != null)
            {
                try
                {
                    _pendingProxyWrappers.Right.CancelFeature();
                }
                catch (Exception e)
                {
                    _pendingProxyWrappers.Right.Exceptions.Add(e);
                }
            }
        }

        public string GetUnexpectedErrorMessage()
        {
            // Joins the right side's message and then the left side's, separated by a newline.
            return _rightProxy.GetUnexpectedErrorMessage() + Environment.NewLine + _leftProxy.GetUnexpectedErrorMessage();
        }

        public event EventHandler<FeatureCommandProgressArgs> ProgressEvent;

        private void FireFeatureCommandProgress(FeatureCommandProgressArgs args)
        {
            // A side-tagged percent is stored for its side. The percent reported is then the
            // minimum over the sides given by removing the completed sides from the pending ones,
            // or 0 when none remain. For example, left at 40 and right at 70 reports 40.
            if (args.Side.HasValue && args.PercentComplete != null)
            {
                _progressPerSide[args.Side.Value] = args.PercentComplete.Value;
                var completedSide = _pendingProxyWrappers.SupportedSide.RemoveSide(_completedProxyWrappers.SupportedSide);
                var progressOfCompletedSide = _progressPerSide.ViewFrom(completedSide);
                var percentComplete = progressOfCompletedSide.Any() ? progressOfCompletedSide.Min() : 0;
                ProgressEvent?.Invoke(this, new FeatureCommandProgressArgs(args.ProgressDescription, percentComplete, completedSide));
            }
            else
            {
                // Events with no side or no percent, such as the description-only progress from
                // EndCurrentCommand, pass through unchanged.
                ProgressEvent?.Invoke(this, args);
            }
        }
        public void CancelPendingCommandsOnFailed(bool flag)
        {
            _cancelPendingCommandsOnFailed = flag;
        }
        public bool IsCancelPendingCommandsOnFailed()
        {
            return _cancelPendingCommandsOnFailed;
        }

        private void BeginExecutingCommand()
        {
            // Each pending side starts on its own Task.Run, and the loop does not wait for any of
            // them, so the sides run in parallel.
            if (_pendingProxyWrappers.Any())
            {
                foreach(var proxyWrapper in _pendingProxyWrappers)
                {
                    // run each pending command simultaneously
                    var currentProxyWrapper = proxyWrapper;
                    Task.Run(() =>
                    {
                        // The handlers are attached before BeginFeature, so a completion that the
                        // proxy raises during the start is not missed.
                        currentProxyWrapper.Proxy.ProgressEvent += CommandProxy_ProgressEvent;
                        currentProxyWrapper.Proxy.FeatureCommandCompleted += CommandProxy_FeatureCommandCompleted;

                        try
                        {
                            currentProxyWrapper.BeginFeature();
                        }
                        catch (Exception e)
                        {
                            // A side that throws when starting is treated as a Failed completion.
                            // It still goes through EndCurrentCommand and the same completion
                            // check as a normal finish.
                            currentProxyWrapper.CompletionInfo = new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.Failed);
                            currentProxyWrapper.Exceptions.Add(e);
                            EndCurrentCommand(false, currentProxyWrapper.Proxy);

                            // Completion is signalled on a cancel request or when every
                            // requested side has finished.
                            if (CancelPendingCommands || _pendingProxyWrappers.SupportedSide == _completedProxyWrappers.SupportedSide)
                            {
                                FireFeatureCommandCompleted();
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Finds the side's wrapper by proxy reference and detaches it so the side reports only
        /// once. When endFeature is true, it collects the side's results: exceptions from the
        /// results and from EndFeature itself are kept on the wrapper, and a throw becomes a Failed
        /// status.
        /// </summary>
        private void EndCurrentCommand(bool endFeature, IFeatureCommandProxy completedCommandProxy)
        {
            var proxyWrapper = _pendingProxyWrappers.FirstOrDefault(x => x.Proxy == completedCommandProxy);
            completedCommandProxy.FeatureCommandCompleted -= CommandProxy_FeatureCommandCompleted;
            completedCommandProxy.ProgressEvent -= CommandProxy_ProgressEvent;

            if (endFeature)
            {
                try
                {
                    FeatureCommandCompletionResults results = proxyWrapper.EndFeature();
                    FeatureCommandCompletedEventArgs args = results.CompletedEventArgs;
                    foreach (Exception e in results.GetExceptions())
                    {
                        proxyWrapper.Exceptions.Add(e);
                    }
                    proxyWrapper.CompletionInfo = args.FeatureCommandCompletedInfo;
                }
                catch (Exception e)
                {
                    proxyWrapper.CompletionInfo = new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.Failed);
                    proxyWrapper.Exceptions.Add(e);
                }
            }

            // Any result other than Successful, including a timeout, sets the shared cancel flag
            // when cancel-on-failure is enabled. The other side's task keeps running until
            // EndFeature cancels it.
            if (_cancelPendingCommandsOnFailed && proxyWrapper.CompletionInfo.CompletedStatus != FeatureCommandCompletedStatus.Successful)
            {
                CancelPendingCommands = true;
            }

            // A description-only progress event reports the side's final message.
            FireFeatureCommandProgress(new FeatureCommandProgressArgs(proxyWrapper.CompletionInfo.Description));
            // Recording the side comes last, so that the completion check callers make right after
            // this call sees it.
            _completedProxyWrappers[proxyWrapper.Side] = proxyWrapper;
        }

        private void CommandProxy_ProgressEvent(object sender, FeatureCommandProgressArgs e)
        {
            FireFeatureCommandProgress(e);
        }

        private void CommandProxy_FeatureCommandCompleted(object sender, TimedOutEventArgs e)
        {
            // The TimedOut argument is not read, so a side that timed out is ended in the same way
            // as one that finished.
            EndCurrentCommand(true, sender as IFeatureCommandProxy);

            // Completion fires either on a failure that triggers cancel or when every requested
            // side has finished. The combined event is raised only once per run.
            if (CancelPendingCommands || _pendingProxyWrappers.SupportedSide == _completedProxyWrappers.SupportedSide)
            {
                FireFeatureCommandCompleted();
            }
        }

        private void FireFeatureCommandCompleted()
        {
            // Exchange returns the old value, so only the first caller sees 0. If both sides
            // finish at the same moment on two tasks, the event is still raised once.
            if (Interlocked.Exchange(ref _featureCommandCompletedFired, 1) == 1)
            {
                return;
            }
            FeatureCommandCompleted?.Invoke(this, new TimedOutEventArgs(false));
        }

        public event EventHandler<TimedOutEventArgs> FeatureCommandCompleted;
        #region IDisposable Members

        /// <summary>
        /// Disposes both side proxies; this class holds no timer of its own.
        /// </summary>
        public void Dispose()
        {
            _leftProxy.Dispose();
            _rightProxy.Dispose();
        }
        #endregion
    }
}
