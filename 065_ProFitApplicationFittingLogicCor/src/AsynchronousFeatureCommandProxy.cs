/*
 * Base for single-side feature commands that run asynchronously, with completion found by polling.
 * BeginFeature gets the feature command services from the instruments, calls the subclass's
 * BeginFeatureImpl to get an IAsyncResult, and starts a timer. On each tick the timer checks that
 * result and raises FeatureCommandCompleted, with TimedOut false when the work is done or true
 * once the counted time reaches the limit. EndFeature and CancelFeature pass the call to the
 * subclass only when the services and their agent exist. Subclasses report progress through the
 * protected FireProgressEvent overloads.
 */
using System;
using System.Text;
using System.Timers;
using Timer = System.Timers.Timer;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    internal abstract class AsynchronousFeatureCommandProxy : IFeatureCommandProxy, IDisposable
    {
        /// <summary>
        /// Time limit in milliseconds; the parameterless constructor sets it to 120000.
        /// </summary>
        private readonly int _MaxWaitTime;
        private readonly int _ProgressInterval;
        private Timer _ProgressTimer;
        /// <summary>
        /// Counted in whole tick intervals rather than by clock time, and grows by 500 each tick.
        /// </summary>
        private int _ElapsedProgressTime;

        protected FittingSide _SideFeatureRunningOn;
        protected IAsyncResult _AsyncResult;

        public abstract bool IsInstrumentValidForFeature(IFittingInstrument fi);
        protected abstract IAsyncResult BeginFeatureImpl(ProFit.Framework.Communications.FittingInterfacesAndTypes.IBinauralFeatureCommandServices featureCommandServices, FittingSide side);
        protected abstract FeatureCommandCompletionResults EndFeatureImpl(ProFit.Framework.Communications.FittingInterfacesAndTypes.IBinauralFeatureCommandServices featureCommandServices);
        protected abstract void CancelFeatureImpl(ProFit.Framework.Communications.FittingInterfacesAndTypes.IBinauralFeatureCommandServices featureCommandServices);
        public abstract string GetUnexpectedErrorMessage();

        public abstract void CancelPendingCommandsOnFailed(bool flag);
        public abstract bool IsCancelPendingCommandsOnFailed();

        public AsynchronousFeatureCommandProxy(int millisecondsBeforeTimeout)
        {
            _MaxWaitTime = millisecondsBeforeTimeout;
            // The polling interval is 500 ms.
            _ProgressInterval = (int)TimeSpan.FromSeconds(0.5).TotalMilliseconds;
            _ProgressTimer = new Timer();
            _ProgressTimer.Elapsed += ProgressTimer_Elapsed;
            _ProgressTimer.Interval = _ProgressInterval;
        }

        public AsynchronousFeatureCommandProxy()
            : this((int)TimeSpan.FromSeconds(120).TotalMilliseconds)
        {
        }

        private void ProgressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // With the default limit of 120000, a command that is not finished times out on the
            // 240th tick. Completion is checked first, so work that finishes by the last tick
            // counts as not timed out.
            _ElapsedProgressTime += _ProgressInterval;
            if (_AsyncResult.IsCompleted)
            {
                _ProgressTimer.Stop();
                FireCompleted(false);
            }
            else if (_ElapsedProgressTime >= _MaxWaitTime)
            {
                _ProgressTimer.Stop();
                FireCompleted(true);
            }
        }

        public virtual IBinauralFeatureCommandServices BeginFeature(Pair<IFittingInstrument> fittingInstruments, FittingSide attemptedSide)
        {
            // Kept so that EndFeature can build a failed result for the right side when the
            // services are missing.
            _SideFeatureRunningOn = attemptedSide;
            IBinauralFeatureCommandServices featureCommandServices = null;
            // For each side the helper yields, the services must exist and have an agent. If any
            // side lacks them, completion is raised at once with TimedOut false and null is
            // returned, without starting the timer. Otherwise the services of the last side are
            // used.
            foreach (Side dormerex2Side in new SideHelper(attemptedSide).SingleDormerex2SideIterator)
            {
                IBinauralFeatureCommandServices currentFeatureCommandsServices = fittingInstruments[dormerex2Side].GetUsableFeatureCommandServices();
                if (currentFeatureCommandsServices != null && currentFeatureCommandsServices.FeatureCommandAgent != null)
                {
                    featureCommandServices = currentFeatureCommandsServices;
                }
                else
                {
                    FireCompleted(false);
                    return null;
                }
            }
            // _AsyncResult is set and the counter is reset before the timer starts, so the first
            // tick reads this run's result from a count of zero.
            _AsyncResult = BeginFeatureImpl(featureCommandServices, attemptedSide);
            _ElapsedProgressTime = 0;
            _ProgressTimer.Start();
            return featureCommandServices;
        }

        public FeatureCommandCompletionResults EndFeature(ProFit.Framework.Communications.FittingInterfacesAndTypes.IBinauralFeatureCommandServices featureCommandServices)
        {
            // Missing services or agent give a Failed result for the side recorded at
            // BeginFeature, without calling the subclass.
            if (featureCommandServices == null || featureCommandServices.FeatureCommandAgent == null)
            {
                return GetFailedCompletionResults(_SideFeatureRunningOn);
            }
            else
            {
                return EndFeatureImpl(featureCommandServices);
            }
        }

        public void CancelFeature(ProFit.Framework.Communications.FittingInterfacesAndTypes.IBinauralFeatureCommandServices featureCommandServices)
        {
            if (featureCommandServices.FeatureCommandAgent != null)
            {
                CancelFeatureImpl(featureCommandServices);
            }
        }

        /// <summary>
        /// This base version does not use the side argument.
        /// </summary>
        public virtual FeatureCommandCompletionResults GetFailedCompletionResults(FittingSide side)
        {
            return new FeatureCommandCompletionResults(new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.Failed, GetUnexpectedErrorMessage()), Array.Empty<Exception>());
        }

        public event EventHandler<FeatureCommandProgressArgs> ProgressEvent;

        protected void FireProgressEvent(string progressDescription, FittingSide? side = null)
        {
            // A null side gives a description-only event.
            FeatureCommandProgressArgs e = side == null ? new FeatureCommandProgressArgs(progressDescription) : new FeatureCommandProgressArgs(progressDescription, side.Value);
            ProgressEvent?.Invoke(this, e);
        }
        protected void FireProgressEvent(string progressDesription, double percentComplete)
        {
            ProgressEvent?.Invoke(this, new FeatureCommandProgressArgs(progressDesription, percentComplete));
        }
        protected void FireProgressEvent(string progressDesription, double percentComplete, FittingSide side)
        {
            ProgressEvent?.Invoke(this, new FeatureCommandProgressArgs(progressDesription, percentComplete, side));
        }
        protected void FireProgressEvent(ProFitStringEnums.ProFitStringKeys stringKey)
        {
            // The cast to FittingSide? selects the description-and-side overload.
            FireProgressEvent(UITranslator.GetString(stringKey), (FittingSide?)null);
        }
        public event EventHandler<TimedOutEventArgs> FeatureCommandCompleted;
        private void FireCompleted(bool timedOut)
        {
            FeatureCommandCompleted?.Invoke(this, new TimedOutEventArgs(timedOut));
        }

        public object FeatureParameter { get; set; }

        public virtual void Dispose()
        {
            // The handler is removed before disposal, and the field is set to null, so that a
            // second Dispose does nothing.
            if (_ProgressTimer != null)
            {
                _ProgressTimer.Elapsed -= ProgressTimer_Elapsed;
                _ProgressTimer.Dispose();
                _ProgressTimer = null;
            }
        }
    }
}
