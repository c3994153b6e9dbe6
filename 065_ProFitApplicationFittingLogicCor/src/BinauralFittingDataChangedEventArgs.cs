/*
 * Combines the per-instrument change events gathered during one transaction into left and right
 * flags for target and model changes, plus one flag for whether a best fit ran. The flags are
 * fixed at construction and only read afterwards. Handlers can queue callbacks with
 * RunAfterAllEventHandlers, and the internal RunDeferredFunctions runs them later. Callbacks
 * queued after that run are not executed by it.
 */
using System;
using System.Collections.Generic;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    public class BinauralFittingDataChangedEventArgs : EventArgs
    {
        public delegate void DeferredFunction();

        private readonly bool _leftTargetsChanged;
        private readonly bool _rightTargetsChanged;

        private readonly bool _leftModelChanged;
        private readonly bool _rightModelChanged;

        private readonly bool _bestFitRun;

        private List<DeferredFunction> _deferredFunctions = new List<DeferredFunction>();

        public BinauralFittingDataChangedEventArgs(List<FittingDataChangedEventArgs> changesDuringTransaction)
        {
            _leftTargetsChanged = _rightTargetsChanged = _leftModelChanged = _rightModelChanged = _bestFitRun = false;

            // Entries that are null or have no ChangedInstrument are skipped. The flags are
            // OR-accumulated, so once a flag is true it stays true. For example, two right-side
            // events with TargetsChanged true and then false leave right targets changed as true.
            foreach (var fittingDataChangedEventArgse in changesDuringTransaction)
            {
                if (fittingDataChangedEventArgse?.ChangedInstrument != null)
                {
                    // The best-fit flag is taken before the side check, so an instrument whose
                    // side is neither Left nor Right still counts toward it while adding nothing
                    // to the per-side flags.
                    _bestFitRun |= fittingDataChangedEventArgse.BestFitWasRun;
                    if (fittingDataChangedEventArgse.ChangedInstrument.Side == PRINOZO.Common.ComponentFramework.Data.Side.Right)
                    {
                        _rightTargetsChanged |= fittingDataChangedEventArgse.TargetsChanged;
                        _rightModelChanged |= fittingDataChangedEventArgse.ModelChanged;
                    }
                    else if (fittingDataChangedEventArgse.ChangedInstrument.Side == PRINOZO.Common.ComponentFramework.Data.Side.Left)
                    {
                        _leftTargetsChanged |= fittingDataChangedEventArgse.TargetsChanged;
                        _leftModelChanged |= fittingDataChangedEventArgse.ModelChanged;
                    }
                }
            }
        }

        public BinauralFittingDataChangedEventArgs(
            bool leftTargetsChanged,
            bool rightTargetsChanged,
            bool leftModelChanged,
            bool rightModelChanged,
            bool bestFitRun)
        {
            _leftTargetsChanged = leftTargetsChanged;
            _rightTargetsChanged = rightTargetsChanged;
            _leftModelChanged = leftModelChanged;
            _rightModelChanged = rightModelChanged;
            _bestFitRun = bestFitRun;
        }

        /// <summary>
        /// A change in targets on either side, or a best fit, requires re-centering. A change to
        /// the model alone does not.
        /// </summary>
        public bool AutoCenterRequired
        {
            get { return _leftTargetsChanged || _rightTargetsChanged || _bestFitRun; }
        }

        public bool GetTargetsChanged(FittingSide side)
        {
            // Builds a left/right Pair in that order, and Pair.GetValue selects the flag for the
            // requested side.
            var changedPair = new Pair<bool>(_leftTargetsChanged, _rightTargetsChanged);
            return changedPair.GetValue(side);
        }

        public bool GetModelChanged(FittingSide side)
        {
            var changedPair = new Pair<bool>(_leftModelChanged, _rightModelChanged);
            return changedPair.GetValue(side);
        }

        /// <summary>
        /// The RMS error for a side is treated as changed whenever that side's targets or model
        /// changed.
        /// </summary>
        public bool GetRMSErrorChanged(FittingSide side)
        {
            return GetTargetsChanged(side) || GetModelChanged(side);
        }

        public void RunAfterAllEventHandlers(DeferredFunction func)
        {
            _deferredFunctions.Add(func);
        }

        internal void RunDeferredFunctions()
        {
            // Callbacks run in the order they were registered. An exception from one escapes
            // ForEach and stops the remaining ones.
            _deferredFunctions.ForEach(f => f.Invoke());
        }
    }
}
