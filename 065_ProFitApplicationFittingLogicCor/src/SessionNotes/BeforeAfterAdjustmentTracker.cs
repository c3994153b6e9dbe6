using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// Tracker for handling before-and-after adjustment context.
    /// </summary>
    internal class BeforeAfterAdjustmentTracker : AdjustmentTracker
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeAfterAdjustmentTracker" /> class.
        /// </summary>
        /// <param name="context">The context to use to build the tracker.</param>
        /// <param name="virtualHearingAid">The virtual hearing aid.</param>
        /// <param name="adjustmentMap">The adjustment map.</param>
        /// <param name="isLinked">An optional value indicating whether the hearing aid is in a linked configuration.</param>
        public BeforeAfterAdjustmentTracker(
            BeforeAfterSessionNotesAdjustmentContext context,
            IVirtualHearingAid virtualHearingAid,
            Dictionary<int, string> adjustmentMap,
            bool isLinked)
            : base(context, virtualHearingAid, adjustmentMap, isLinked)
        {
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get
            {
                // Reads as "name: before » after". Both positions come from the same side of the
                // device, so a linked pair gives one entry per tracker's side.
                return $"{this.Details.LocalizedAdjustmentName}: {this.InitialLocalizedPosition} » {this.CurrentLocalizedPosition}";
            }
        }

        /// <summary>
        /// Gets the normalized description.
        /// </summary>
        public override string DescriptionNormalized
        {
            get
            {
                return $"{this.Details.NormalizedAdjustmentName}: {this.InitialNormalizedPosition} » {this.CurrentNormalizedPosition}";
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tracker contains traits worthy of notation.
        /// </summary>
        public override bool IsNotable
        {
            // The comparison uses the localized text, so two raw values that format to the same
            // string count as no change and are hidden.
            get
            {
                // If the initial and final values are different, the tracker is notable.
                return base.IsNotable &&
                    !string.Equals(this.InitialLocalizedPosition, this.CurrentLocalizedPosition, StringComparison.CurrentCulture);
            }
        }

        /// <summary>
        /// Gets the initial localized position.
        /// </summary>
        protected string InitialLocalizedPosition
        {
            get
            {
                // With no comparison context there is no baseline, and an empty string is shown
                // rather than a stale value.
                if (this._activeComparisonAdjustments.Count <= 0)
                {
                    return string.Empty;
                }

                // The top of the comparison stack holds the baseline. A context of another type,
                // for example a reset, yields an empty baseline.
                var context = this._activeComparisonAdjustments.Peek() as BeforeAfterSessionNotesAdjustmentContext;
                if (context == null)
                {
                    return string.Empty;
                }

                // Item1 of the pair is the value before the change; the dictionary is keyed by
                // side and throws if the side is absent.
                return context.LocalizedPositionChange[this.Side].Item1;
            }
        }

        /// <summary>
        /// Gets the current localized position.
        /// </summary>
        protected string CurrentLocalizedPosition
        {
            get
            {
                // With no recorded change, before and after are the same text, which keeps
                // IsNotable false.
                if (this._activeAdjustmentChanges.Count <= 0)
                {
                    return this.InitialLocalizedPosition;
                }

                // Only the latest change matters here: its Item2 is the value after the change,
                // and the changes in between are not shown.
                var context = this._activeAdjustmentChanges.Peek() as BeforeAfterSessionNotesAdjustmentContext;
                if (context == null)
                {
                    return string.Empty;
                }

                return context.LocalizedPositionChange[this.Side].Item2;
            }
        }

        /// <summary>
        /// Gets the initial normalized position.
        /// </summary>
        protected string InitialNormalizedPosition
        {
            get
            {
                // This mirrors InitialLocalizedPosition; the two must stay in step so the
                // localized and normalized entries agree.
                if (this._activeComparisonAdjustments.Count <= 0)
                {
                    return string.Empty;
                }

                var context = this._activeComparisonAdjustments.Peek() as BeforeAfterSessionNotesAdjustmentContext;
                if (context == null)
                {
                    return string.Empty;
                }

                return context.NormalizedPositionChange[this.Side].Item1;
            }
        }

        /// <summary>
        /// Gets the current normalized position.
        /// </summary>
        protected string CurrentNormalizedPosition
        {
            get
            {
                // Falling back to the initial value keeps the normalized text as "x » x" rather
                // than "x » " when nothing changed.
                if (this._activeAdjustmentChanges.Count <= 0)
                {
                    return this.InitialNormalizedPosition;
                }

                var context = this._activeAdjustmentChanges.Peek() as BeforeAfterSessionNotesAdjustmentContext;
                if (context == null)
                {
                    return string.Empty;
                }

                return context.NormalizedPositionChange[this.Side].Item2;
            }
        }
    }
}
