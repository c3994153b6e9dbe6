/*
 * Runs one feature command on a left and a right proxy one after the other, and presents both as a
 * single proxy. BeginFeature puts a wrapper for each requested side in a queue; for Binaural the
 * right side goes first unless IsBinauralStartedWithRightSide is false. BeginNextPendingCommand
 * starts the head of the queue. Each side's completion, or failure to start, passes through
 * EndCurrentCommand, which stores the result by side, and then the next side starts.
 * FeatureCommandCompleted is raised when the queue runs out or cancel-on-failure stops the run,
 * after which EndFeature merges the per-side results and empties the queue and the stored results.
 */
using System;
using System.Collections.Generic;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    public class BinauralFeatureCommandProxy : IFeatureCommandProxy, IDisposable
    {
        /// <summary>
        /// When true, a side that ends with any status other than Successful sets
        /// _CancelPendingCommands, and the sides still queued are skipped.
        /// </summary>
        bool _CancelPendingCommandsOnFailed = false;
        bool _CancelPendingCommands = false;

        private readonly IFeatureCommandProxy _LeftProxy;
        private readonly IFeatureCommandProxy _RightProxy;
        /// <summary>
        /// The side now running. It is not cleared when a run ends, so afterwards it points at the
        /// last side that was started.
        /// </summary>
        private FeatureCommandProxyWrapper _CurrentProxyWrapper;
        /// <summary>
        /// Sides not yet started, in run order.
        /// </summary>
        private Queue<FeatureCommandProxyWrapper> _PendingProxyWrappers = new Queue<FeatureCommandProxyWrapper>();
        /// <summary>
        /// Finished sides keyed by side; a later entry for the same side replaces the earlier one.
        /// </summary>
        private Dictionary<FittingSide, FeatureCommandProxyWrapper> _CompletedProxyWrappers = new Dictionary<FittingSide, FeatureCommandProxyWrapper>();
        private object _FeatureParameter;

        public BinauralFeatureCommandProxy(IFeatureCommandProxy left, IFeatureCommandProxy right)
        {
            _LeftProxy = left;
            _RightProxy = right;
            // Binaural runs start with the right side by default.
            IsBinauralStartedWithRightSide = true;
        }

        internal bool IsBinauralStartedWithRightSide { get; set; }

        private IFeatureCommandProxy GetProxy(FittingSide side)
        {
            // Any value other than Left, including Binaural, maps to the right proxy.
            return side switch
            {
                FittingSide.Left => _LeftProxy,
                _ => _RightProxy
            };
        }

        #region IFeatureProxy Members

        public object FeatureParameter
        {
            get => _FeatureParameter;
            set
            {
                // Stores the value and passes it to each side proxy that is not null.
                _FeatureParameter = value;

                if (_RightProxy != null)
                {
                    _RightProxy.FeatureParameter = value;
                }
                if (_LeftProxy != null)
                {
                    _LeftProxy.FeatureParameter = value;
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
                return _RightProxy.IsInstrumentValidForFeature(fi);
            }
            else if (fi.Side == Side.Left)
            {
                return _LeftProxy.IsInstrumentValidForFeature(fi);
            }

            throw new ArgumentException($"Side must be left or right");
        }

        public IBinauralFeatureCommandServices BeginFeature(Pair<IFittingInstrument> fittingInstruments, FittingSide side)
        {
            // Resets the stop flag for a new run. The queue is emptied by EndFeature and
            // CancelFeature, not here. A side value not handled below adds nothing to the queue.
            _CancelPendingCommands = false;
            switch (side)
            {
                case FittingSide.Binaural:
                    FittingSide sideToBeginWith = IsBinauralStartedWithRightSide ? FittingSide.Right : FittingSide.Left;
                    _PendingProxyWrappers.Enqueue(new FeatureCommandProxyWrapper(GetProxy(sideToBeginWith), fittingInstruments[sideToBeginWith], sideToBeginWith));
                    sideToBeginWith = IsBinauralStartedWithRightSide ? FittingSide.Left : FittingSide.Right;
                    _PendingProxyWrappers.Enqueue(new FeatureCommandProxyWrapper(GetProxy(sideToBeginWith), fittingInstruments[sideToBeginWith], sideToBeginWith));
                    break;
                case FittingSide.Left:
                    _PendingProxyWrappers.Enqueue(new FeatureCommandProxyWrapper(_LeftProxy, fittingInstruments.Left, FittingSide.Left));
                    break;
                case FittingSide.Right:
                    _PendingProxyWrappers.Enqueue(new FeatureCommandProxyWrapper(_RightProxy, fittingInstruments.Right, FittingSide.Right));
                    break;
            }
            // Starts the first side. If that side throws at start, the next side is started within
            // this same call. Returns null.
            BeginNextPendingCommand();
            return null;
        }

        /// <summary>
        /// Merges the sides. Equal statuses are kept; different ones, such as Successful and
        /// Failed, give VariesBetweenSides. A single side's info is used as it is, and with no
        /// sides a default info is returned. Unlike the parallel version, this method cancels
        /// nothing.
        /// </summary>
        public FeatureCommandCompletionResults EndFeature(IBinauralFeatureCommandServices featureCommandServices)
        {
            FeatureCommandCompletionInfo combinedCompletionInfo = new FeatureCommandCompletionInfo();

            FeatureCommandCompletionInfo rightCompletionInfo = _CompletedProxyWrappers.ContainsKey(FittingSide.Right) ? _CompletedProxyWrappers[FittingSide.Right].CompletionInfo : null;
            FeatureCommandCompletionInfo leftCompletionInfo = _CompletedProxyWrappers.ContainsKey(FittingSide.Left) ? _CompletedProxyWrappers[FittingSide.Left].CompletionInfo : null;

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

            FeatureCommandCompletedEventArgs completedEventArgs = new FeatureCommandCompletedEventArgs(combinedCompletionInfo, leftCompletionInfo, rightCompletionInfo);
            FeatureCommandCompletionResults completedResults = new FeatureCommandCompletionResults(completedEventArgs, Array.Empty<Exception>());
            foreach (FeatureCommandProxyWrapper wrapper in _CompletedProxyWrappers.Values)
            {
                foreach (Exception e in wrapper.Exceptions)
                {
                    completedResults.AddException(e);
                }
            }

            _CompletedProxyWrappers.Clear();
            _PendingProxyWrappers.Clear();
            return completedResults;
        }

        public FeatureCommandCompletionResults GetFailedCompletionResults(FittingSide side)
        {
            return new FeatureCommandCompletionResults(new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.Failed, GetUnexpectedErrorMessage()), side, Array.Empty<Exception>());
        }

        public void CancelFeature(IBinauralFeatureCommandServices featureCommandServices)
        {
            // The queue is emptied first. A completion raised by the cancelled side then reaches
            // BeginNextPendingCommand, which finds the queue empty and raises
            // FeatureCommandCompleted rather than starting another side.
            _PendingProxyWrappers.Clear();

            if (_CurrentProxyWrapper != null)
            {
                try
                {
                    _CurrentProxyWrapper.CancelFeature();
                }
                catch (Exception e)
                {
                    _CurrentProxyWrapper.Exceptions.Add(e);
                }
            }
        }

        public string GetUnexpectedErrorMessage()
        {
            IFeatureCommandProxy proxy;
            // Before any side has started, the right proxy's message is used, or the left's if the
            // right is null; after that, the message of the side last started.
            if (_CurrentProxyWrapper == null)
            {
                proxy = _RightProxy ?? _LeftProxy;
            }
            else
            {
                proxy = _CurrentProxyWrapper.Proxy;
            }
            return proxy.GetUnexpectedErrorMessage();
        }

        public event EventHandler<FeatureCommandProgressArgs> ProgressEvent;

        private void FireFeatureCommandProgress(FeatureCommandProgressArgs args)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(this, args);
            }
        }
        public void CancelPendingCommandsOnFailed(bool flag)
        {
            _CancelPendingCommandsOnFailed = flag;
        }
        public bool IsCancelPendingCommandsOnFailed()
        {
            return _CancelPendingCommandsOnFailed;
        }

        #endregion

        /// <summary>
        /// When a side fails to start, the method records it and calls itself for the next side. An
        /// empty queue ends the run. For example, in a Binaural run without cancel-on-failure where
        /// the right side throws at start, the left side starts next; if the left also throws,
        /// completion is raised.
        /// </summary>
        private void BeginNextPendingCommand()
        {
            if (_PendingProxyWrappers.Count > 0)
            {
                _CurrentProxyWrapper = _PendingProxyWrappers.Dequeue();
                // The handlers are attached before BeginFeature, so a completion raised during the
                // start still reaches the handler.
                _CurrentProxyWrapper.Proxy.ProgressEvent += currentCommand_ProgressEvent;
                _CurrentProxyWrapper.Proxy.FeatureCommandCompleted += currentCommand_FeatureCommandCompleted;
                try
                {
                    _CurrentProxyWrapper.BeginFeature();
                }
                catch (Exception e)
                {
                    _CurrentProxyWrapper.CompletionInfo = new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.Failed);
                    _CurrentProxyWrapper.Exceptions.Add(e);
                    // False because a side that never started has no results to end.
                    EndCurrentCommand(false);

                    if (_CancelPendingCommands)
                    {
                        FireFeatureCommandCompleted();
                    }
                    else
                    {
                        BeginNextPendingCommand();
                    }
                }
            }
            else
            {
                FireFeatureCommandCompleted();
            }
        }

        private void EndCurrentCommand(bool endFeature)
        {
            // Detaches the current side so that it reports only once. When endFeature is true, it
            // collects the side's results: exceptions from the results and from EndFeature are
            // kept on the wrapper, and a throw becomes a Failed status.
            _CurrentProxyWrapper.Proxy.FeatureCommandCompleted -= currentCommand_FeatureCommandCompleted;
            _CurrentProxyWrapper.Proxy.ProgressEvent -= currentCommand_ProgressEvent;

            if (endFeature)
            {
                try
                {
                    FeatureCommandCompletionResults results = _CurrentProxyWrapper.EndFeature();
                    FeatureCommandCompletedEventArgs args = results.CompletedEventArgs;
                    foreach (Exception e in results.GetExceptions())
                    {
                        _CurrentProxyWrapper.Exceptions.Add(e);
                    }
                    _CurrentProxyWrapper.CompletionInfo = args.FeatureCommandCompletedInfo;
                }
                catch (Exception e)
                {
                    _CurrentProxyWrapper.CompletionInfo = new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.Failed);
                    _CurrentProxyWrapper.Exceptions.Add(e);
                }
            }

            if (_CancelPendingCommandsOnFailed && _CurrentProxyWrapper.CompletionInfo.CompletedStatus != FeatureCommandCompletedStatus.Successful)
            {
                _CancelPendingCommands = true;
            }

            // A description-only event reports the side's final message.
            FireFeatureCommandProgress(new FeatureCommandProgressArgs(_CurrentProxyWrapper.CompletionInfo.Description));
            _CompletedProxyWrappers[_CurrentProxyWrapper.Side] = _CurrentProxyWrapper;
        }
        void currentCommand_ProgressEvent(object sender, FeatureCommandProgressArgs e)
        {
            FireFeatureCommandProgress(e);
        }
        void currentCommand_FeatureCommandCompleted(object sender, TimedOutEventArgs e)
        {
            // The TimedOut argument is not read, so a side that timed out moves the queue on in
            // the same way as one that finished.
            EndCurrentCommand(true);

            if (_CancelPendingCommands == true)
            {
                FireFeatureCommandCompleted();
            }
            else
            {
                BeginNextPendingCommand();
            }
        }

        private void FireFeatureCommandCompleted()
        {
            // There is no once-only guard here. The sequential chain reaches this method from the
            // empty-queue branch or from a stop for cancellation.
            FeatureCommandCompleted?.Invoke(this, new TimedOutEventArgs(false));
        }

        public event EventHandler<TimedOutEventArgs> FeatureCommandCompleted;

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes both side proxies.
            _LeftProxy.Dispose();
            _RightProxy.Dispose();
        }

        #endregion
    }
}
