/*
 * Provides the shared base for real-ear measurement operations run through an IMC tool. OnStart
 * registers the operation as the tool's current operation and then calls the subclass hook
 * OnIMCStart. End and ProcessErrors settle the operation's final state under the tool's state
 * lock, after the tool has collected any pending error. GetDataPoints turns a DataReady sweep into
 * a list of levels keyed by frequency, and counts sweeps per side in a counter that OnReset
 * clears.
 */
namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
    using Himsa.IMC2.DataDefinitions;
    using ProFit.Framework.Components;
    using ProFit.OfficeSystem.Noah4;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;

    internal abstract class IMCRemOperation : RemOperation
    {
        /// <summary>
        /// One sweep counter per side, selected by the side that IMCTool.ConvertSide returns.
        /// GetDataPoints increments the matching counter on each call, and OnReset sets both back
        /// to zero.
        /// </summary>
        private Pair<int> _sampleNumber = new Pair<int>(0, 0);

        protected IMCRemOperation(IMCRemTool imcTool)
        {
            this.IMCTool = imcTool;
        }

        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>Called by IMCRemOperation.OnStart, after IMCRemTool.CurrentOperation has been set to this instance.</summary>
        protected abstract void OnIMCStart();

        protected IMCRemTool IMCTool { get; }

        protected override void OnReset()
        {
            this._sampleNumber = new Pair<int>(0, 0);
            base.OnReset();
        }

        /// <summary>
        /// Sealed so that every subclass gets the same order: the tool's CurrentOperation is set
        /// before OnIMCStart runs. If OnIMCStart throws, any error the tool has collected is
        /// applied through ProcessErrors, and then the original exception is rethrown to the
        /// caller.
        /// </summary>
        protected sealed override void OnStart()
        {
            this.IMCTool.CurrentOperation = this;

            try
            {
                this.OnIMCStart();
            }
            catch (Exception)
            {
                AutoRealEarHelper.LogMessage("IMCRemOperation.OnStart: Exception caught; processing errors.");
                this.ProcessErrors();
                throw;
            }
        }

        /// <summary>
        /// Passed to IMCTool.ProcessErrors on each locked error check. It is false here, and
        /// subclasses override it to pass true instead.
        /// </summary>
        protected virtual bool AllErrorsAreCritical => false;

        public virtual void OnData(DataReady data)
        {
        }

        /// <summary>
        /// Hands the targets of the measurements at these indices to the module. The module's IMC
        /// definitions hold no command that takes target curves, so the indices are only logged.
        /// </summary>
        protected void SetTargetCurvesForMeasurement(IReadOnlyPair<int?> measurementIndices)
        {
            AutoRealEarHelper.LogMessage("IMCRemOperation.SetTargetCurvesForMeasurement: Measurement indices " +
                string.Join(", ", measurementIndices.Select(i => i?.ToString(CultureInfo.InvariantCulture) ?? "<none>")));
        }

        /// <summary>
        /// Finishes the operation. The optional wait handles get at most 20 milliseconds together,
        /// and End carries on whether or not they have signalled. The outcome is chosen in a fixed
        /// order: a tool error wins, then a pending stop, then the tool's verdict on toolStatus. If
        /// the tool rejects the status, toolStatus itself becomes the error text.
        /// </summary>
        protected void End(string toolStatus, params WaitHandle[] waitHandles)
        {
            this.LockStateAndProcessErrors(error =>
            {
                if (waitHandles != null && waitHandles.Length > 0)
                {
                    WaitHandle.WaitAll(waitHandles, 20);
                }

                var status = toolStatus == null ? "<null>" : toolStatus == string.Empty ? "<empty>" : toolStatus;
                AutoRealEarHelper.LogMessage($"IMCRemOperation.End: Ended status = {status}");

                if (error != null)
                {
                    AutoRealEarHelper.LogMessage($"IMCRemOperation.End: {this.Operation} operation error.");
                    this.SetError(error);
                }
                else if (this.State == RemOperationState.Stopping)
                {
                    AutoRealEarHelper.LogMessage($"IMCRemOperation.End: {this.Operation} operation stopped.");
                    this.SetStopped();
                }
                else if (this.IMCTool.ValidateEndedStatus(this, toolStatus))
                {
                    AutoRealEarHelper.LogMessage($"IMCRemOperation.End: {this.Operation} operation succeeded.");
                    this.SetComplete();
                }
                else
                {
                    AutoRealEarHelper.LogMessage($"IMCRemOperation.End: {this.Operation} operation failed.");
                    this.SetError(new RemToolError(toolStatus, (Exception)null, (object)null));
                }
            });
        }

        /// <summary>
        /// Applies a collected tool error, if there is one, and otherwise leaves the operation's
        /// state as it was.
        /// </summary>
        public void ProcessErrors()
        {
            this.LockStateAndProcessErrors(error =>
            {
                if (error != null)
                {
                    this.SetError(error);
                }
            });
        }

        /// <summary>
        /// Every state change goes through here, so the error check and the caller's section run
        /// under the same lock object owned by IMCTool. This serializes them with anything else
        /// that locks that object. The error passed to the section is null when the tool reports
        /// none.
        /// </summary>
        protected void LockStateAndProcessErrors(Action<RemToolError> criticalSection)
        {
            AutoRealEarHelper.LogMessage("IMCRemOperation.LockStateAndProcessErrors: Waiting for operation state lock.");
            
            lock (this.IMCTool.LockOperationStateChanges)
            {
                AutoRealEarHelper.LogMessage("IMCRemOperation.LockStateAndProcessErrors: Processing errors.");

                var error = this.IMCTool.ProcessErrors(this.AllErrorsAreCritical);

                // note: this calls SetError followed by invokers of OperationEnded.
                criticalSection(error);
            }
        }

        #region Message formatters

        /// <summary>
        /// Similar to GetReadyDataPoints, but added extra stuff so that gain
        /// sweeps could return gain values.  See XL-5407.
        /// </summary>
        public SortedList<int, double> GetDataPoints(DataReady dataReady, bool gainData)
        {
            var side = this.IMCTool.ConvertSide(dataReady.Side);

            var s = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "SweepEnded {0,6} {1,3}: ", dataReady.Side, _sampleNumber.GetValue(side)));
            SortedList<int, double> OutputLevels = new SortedList<int, double>();
            var enumerator = dataReady.Data.GetEnumerator();
            if (enumerator.MoveNext())
            {
                while (true)
                {
                    var point = enumerator.Current;

                    // point
                    s.Append("[");
                    // Only points with MP_Success status can contribute; a point with any other
                    // status adds nothing to the result.
                    if (point.Status == TPointStatus.MP_Success)
                    {
                        s.Append(string.Format(CultureInfo.InvariantCulture, "F: {0,5:D0}; ", point.Frequency));
                        // A point whose Output is -32767 is left out of the result. With gainData
                        // the stored value is Output minus Input, so Output 80.0 and Input 65.0
                        // give 15.0; otherwise it is Output alone. A repeated frequency overwrites
                        // the earlier entry.
                        if (point.Output != -32767)
                        {
                            s.Append(string.Format(CultureInfo.InvariantCulture, "O: {0,5:F1}; ", point.Output));
                            if (gainData)
                                OutputLevels[point.Frequency] = (double)point.Output - (double)point.Input;
                            else
                                OutputLevels[point.Frequency] = (double)point.Output;
                        }
                        else
                        {
                            s.Append("O: XXXXX; ");
                        }

                        if (point.Input != -32767)
                        {
                            s.Append(string.Format(CultureInfo.InvariantCulture, "I: {0,5:F1}; ", point.Input));
                        }
                        else
                        {
                            s.Append("I: XXXXX; ");
                        }
                    }
                    else
                    {
                        s.Append("### Abnormal Point Status ###");
                    }

                    if (!enumerator.MoveNext())
                    {
                        s.Append("]");
                        break;
                    }
                    else
                    {
                        // point separator
                        s.Append("] -- ");
                    }
                }
            }

            // Counted even when the sweep held no points, so the counter tracks calls rather than
            // valid sweeps.
            this._sampleNumber[side]++;

            return OutputLevels;
        }

        #endregion Message formatters
    }
}
