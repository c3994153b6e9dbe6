using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// Tracker for combining up/down adjustment context.
    /// </summary>
    internal class UpDownAdjustmentTracker : AdjustmentTracker
    {
        private readonly string _localizedDeltaLabel;
        private readonly string _normalizedDeltaLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpDownAdjustmentTracker" /> class.
        /// </summary>
        /// <param name="context">The context to use to build the tracker.</param>
        /// <param name="virtualHearingAid">The virtual hearing aid.</param>
        /// <param name="adjustmentMap">The adjustment map.</param>
        /// <param name="isLinked">An optional value indicating whether the hearing aid is in a linked configuration.</param>
        public UpDownAdjustmentTracker(
            UpDownSessionNotesAdjustmentContext context,
            IVirtualHearingAid virtualHearingAid,
            Dictionary<int, string> adjustmentMap,
            bool isLinked)
            : base(context, virtualHearingAid, adjustmentMap, isLinked)
        {
            // Attempt to set the delta string labels from the adjustment details.
            if (this.Details is UpDownSessionNotesAdjustmentDetails details)
            {
                // When the details are not up/down details the labels stay null, and the
                // descriptions then leave out the label and its leading space.
                this._localizedDeltaLabel = details.LocalizedDeltaLabel;
                this._normalizedDeltaLabel = details.NormalizedDeltaLabel;
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get
            {
                // A zero delta is printed as "-0"; IsNotable filters zero out, so only nonzero
                // totals reach a note. For example, delta -3 with label "steps" gives "-3 steps
                // Treble".
                return $"{(this.Delta > 0 ? '+' : '-')}{Math.Abs(this.Delta)}" +
                    $"{(string.IsNullOrEmpty(this._localizedDeltaLabel) ? string.Empty : ' ' + this._localizedDeltaLabel)} " +
                    $"{this.Details.LocalizedAdjustmentName}";
            }
        }

        /// <summary>
        /// Gets the normalized description.
        /// </summary>
        public override string DescriptionNormalized
        {
            get
            {
                // This must stay the same shape as Description, with only the label and name
                // sources differing.
                return $"{(this.Delta > 0 ? '+' : '-')}{Math.Abs(this.Delta)}" +
                    $"{(string.IsNullOrEmpty(this._normalizedDeltaLabel) ? string.Empty : ' ' + this._normalizedDeltaLabel)} " +
                    $"{this.Details.NormalizedAdjustmentName}";
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tracker contains traits worthy of notation.
        /// </summary>
        public override bool IsNotable
        {
            get
            {
                // If the delta is 0, it is not notable.
                return base.IsNotable && this.Delta != 0;
            }
        }

        /// <summary>
        /// Gets the delta between up-down adjustment counts.
        /// </summary>
        protected int Delta
        {
            get
            {
                // Without a root comparison context there is no group to count, so the delta is 0.
                if (this._activeComparisonAdjustments.Count > 0)
                {
                    // Get all the up/down session note adjustments referenced by the tracker.
                    Guid groupId = this._activeComparisonAdjustments.Peek().Id;
                    // Only changes that share the group ID of the top comparison context are
                    // counted, so steps made before a reset started a new group are excluded.
                    var upDownAdjustments = this._activeAdjustmentChanges
                        .Where(x => x is UpDownSessionNotesAdjustmentContext u && u.GroupId == groupId);

                    // Get all the increments.
                    var increments = upDownAdjustments
                        .Where(x => x is UpDownSessionNotesAdjustmentContext u &&
                            u.UpDownAdjustmentType.Equals(UpDownSessionAdjustmentType.Increment));

                    // Get all the decrements.
                    var decrements = upDownAdjustments
                        .Where(x => x is UpDownSessionNotesAdjustmentContext u &&
                            u.UpDownAdjustmentType.Equals(UpDownSessionAdjustmentType.Decrement));

                    // Calculate the delta, value is squelched if there aren't any changes being tracked, as this is a root comparison context.
                    var increasesCount = increments.Sum(x => (x as UpDownSessionNotesAdjustmentContext)?.AdjustmentCount ?? 0);
                    // Null-safe casts count a non-up/down entry as 0 steps; the Where filters
                    // already exclude such entries.
                    var decreasesCount = decrements.Sum(x => (x as UpDownSessionNotesAdjustmentContext)?.AdjustmentCount ?? 0);
                    // The root context is pushed onto both stacks, so an empty change stack means
                    // nothing belongs to this group yet.
                    var delta = this._activeAdjustmentChanges.Count > 0 ? increasesCount - decreasesCount : 0;
                    // The multiplier scales the signed step total, for example 2 up, 5 down and
                    // multiplier 2 gives (2 - 5) * 2 = -6.
                    if (this.Details is UpDownSessionNotesAdjustmentDetails upDownDetails && upDownDetails.DeltaMultiplier.HasValue)
                    {
                        // Apply delta multiplier, if one exists.
                        delta = delta * upDownDetails.DeltaMultiplier.Value;
                    }

                    return delta;
                }

                return 0;
            }
        }

        /// <summary>
        /// Indicates whether the tracker can combine the specified comparison context.
        /// </summary>
        /// <param name="adjustment">The context to investigate.</param>
        /// <param name="isLinked">Indicates whether the comparison context was created in linked mode.</param>
        /// <returns><see langword="true" /> if the comparison context can be added to the tracker; otherwise, <see langword="false" />.</returns>
        /// <remarks>
        /// For comparison contexts, in order for it to be combinable with the tracker instance, its
        /// details must match existing details in the instance, and it must be tagged as part of the
        /// same link state as its peers.
        /// </remarks>
        public override bool TryCombineAdjustment(SessionNotesAdjustmentContext adjustment, bool isLinked)
        {
            // Require the link states to match, and the adjustment to be combinable.
            if (this._isLinked.Equals(isLinked) && this.IsCombinableWith(adjustment))
            {
                // Trackers of this type only accepts UpDownSessionNotesAdjustmentContext objects.
                if (adjustment is UpDownSessionNotesAdjustmentContext u)
                {
                    // Put initial or combined contexts into the active comparison/changes stacks.
                    if (this._activeComparisonAdjustments.Count > 0 &&
                        this._activeComparisonAdjustments.Peek() is not ResetSessionNotesAdjustmentContext)
                    {
                        // Peek first adjustment from the comparison stack.
                        // The group ID will point to the first adjustment created.
                        u.GroupId = this._activeComparisonAdjustments.Peek().Id;
                    }
                    else
                    {
                        // Combination should only occur when it's the result of a deferment.
                        // Set the group ID to its own ID, and add it to the comparison stack.
                        u.GroupId = u.Id;
                        // A new group starts here, either the first adjustment or the first after
                        // a reset. Its own ID is the group ID that later adjustments will copy.
                        this._activeComparisonAdjustments.Push(u);
                    }

                    // At this point, the adjustment can be combined.
                    this._activeAdjustmentChanges.Push(u);
                    // Every accepted adjustment, including a group root, also goes on the changes
                    // stack, so its AdjustmentCount is included in Delta.
                    return true;
                }
            }

            // This is reached when the link state differs, the details do not combine, or the
            // context is not an up/down context. The caller then has to use another tracker.
            return false;
        }
    }
}
