/*
 * Keeps one VisualCuesMediator per adjustment name, all sharing the FittingModel passed to the
 * constructor. The constructor seeds entries for the average, soft, loud and max-output curves.
 * Lookups by name create a missing entry on demand, while lookups by curve level only search
 * entries that already exist. Dispose disposes every held mediator and empties the map.
 */
using System;
using System.Collections.Generic;
using ProFit.Application.Main.Patterns;
using ProFit.Application.MVC;
using ProFit.Application.FittingLogicCore;
using System.Windows.Controls;

namespace ProFit.Application.Main
{
    public class VisualCuesMediatorManager : IDisposable
    {
        public VisualCuesMediatorManager(FittingModel fittingState)
        {
            State = fittingState;

            // These four keys are the same strings that GetCurveInputLevelFromAdjustmentName
            // recognizes, so a later name lookup for any of them returns the seeded instance
            // instead of creating a new one.
            _visualCuesMediators.Add("GainAverage", new VisualCuesMediator("GainAverage", CurveInputLevel.Average, State));
            _visualCuesMediators.Add("GainSoft",    new VisualCuesMediator("GainSoft",    CurveInputLevel.Soft,    State));
            _visualCuesMediators.Add("GainLoud",    new VisualCuesMediator("GainLoud",    CurveInputLevel.Loud,    State));
            _visualCuesMediators.Add("MaxOutput",   new VisualCuesMediator("MaxOutput",   CurveInputLevel.MaxOutput, State));
        }

        public FittingModel State { get; private set; } // private

        private readonly Dictionary<string, VisualCuesMediator> _visualCuesMediators = new Dictionary<string, VisualCuesMediator>();

        private CurveInputLevel GetCurveInputLevelFromAdjustmentName(string adjustmentName)
        {
            switch (adjustmentName)
            {
                case "GainAverage":
                    return CurveInputLevel.Average;

                case "GainLoud":
                    return CurveInputLevel.Loud;

                case "GainSoft":
                    return CurveInputLevel.Soft;

                case "MaxOutput":
                    return CurveInputLevel.MaxOutput;
                default:
                    // Any name not listed above maps to None; for example "Foo" yields
                    // CurveInputLevel.None.
                    return CurveInputLevel.None;
            }
        }

        public VisualCuesMediator GetVisualCuesMediator(CurveInputLevel lvl)
        {
            if(_visualCuesMediators != null)
            {
                // Returns the first match in dictionary enumeration order, or null if none match.
                // Every unrecognized name added by the string overload has level None, so asking
                // for None can return any one of those.
                foreach (VisualCuesMediator vcm in _visualCuesMediators.Values)
                {
                    if (vcm.CurveInputLevel == lvl)
                        return vcm;
                }
            }
            return null;
        }

        //decouple VisualCuesMediatorManager and VisualCuesMediator from the controls and parse the adjustment name into CurveInputLevel enum
        public VisualCuesMediator GetVisualCuesMediator(string adjustmentName)
        {
            CurveInputLevel lvl = GetCurveInputLevelFromAdjustmentName(adjustmentName);

            // Unknown names still get a mediator, with level None. For example, "Foo" adds an
            // entry keyed "Foo" that is reused on the next call. A null name throws
            // ArgumentNullException from ContainsKey.
            if (!_visualCuesMediators.ContainsKey(adjustmentName))
            {
                _visualCuesMediators.Add(adjustmentName, new VisualCuesMediator(adjustmentName, lvl, State));
            }

            return _visualCuesMediators[adjustmentName];
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so entries callers add or remove here change
        /// what Dispose later disposes.
        /// </summary>
        public Dictionary<string, VisualCuesMediator> VisualCuesMediators
        {
            get { return _visualCuesMediators; }
        }

        public void Dispose()
        {
            foreach (VisualCuesMediator vcm in _visualCuesMediators.Values)
            {
                vcm.Dispose();
            }

            // After clearing, a later name lookup builds a fresh mediator even for the four seeded
            // names.
            _visualCuesMediators.Clear();
        }
    }
}
