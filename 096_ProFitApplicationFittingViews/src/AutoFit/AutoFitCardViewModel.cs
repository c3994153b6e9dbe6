/*
 * View model for one card on the automatic fitting screen, holding the card's layout, the owning
 * AutoFitViewModel and the fitting side the card shows. Each string property asks the parent for
 * that side's text on every read, so this class keeps no copy of the strings and simply follows
 * the parent's current answers. Equality compares the layout, the parent by reference and the
 * side.
 */
using System;

using ProFit.Framework.Components;

using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AutoFit
{
    public class AutoFitCardViewModel : PropertyChangedViewModel
    {
        #region Private Data

        /// <summary>
        /// The side passed to every parent string lookup; it also takes part in Equals.
        /// </summary>
        private readonly FittingSide _cardSide;

        #endregion

        #region Constructors

        public AutoFitCardViewModel(AutoFitCardLayout layout,
            AutoFitViewModel parent,
            FittingSide cardSide)
        {
            Layout = layout;
            Parent = parent;
            _cardSide = cardSide;
        }

        #endregion

        #region Public Interface

        #region Public Properties

        public AutoFitCardLayout Layout { get; }

        public AutoFitViewModel Parent { get; }

        public string SidedFeedbackMissingTitle => Parent.GetSidedFeedbackMissingTitle(_cardSide);

        public string SidedLeakFirstString => Parent.GetSidedLeakFirstString(_cardSide);

        public string SidedUnreliableMeasurementFirstString =>
            Parent.GetSidedUnreliableMeasurementFirstString(_cardSide);

        public string SidedUnreliableMeasurementRepeatString =>
            Parent.GetSidedUnreliableMeasurementRepeatString(_cardSide);

        public string SidedWearDetectionFirstString => Parent.GetSidedWearDetectionFirstString(_cardSide);

        public string SidedWearOrLeakRepeatString => Parent.GetSidedWearOrLeakRepeatString(_cardSide);

        public string SidedDisconnectionString => Parent.GetSidedDisconnectionString(_cardSide);

        #endregion

        #region System.Object Overrides

        public override bool Equals(object obj)
        {
            return obj is AutoFitCardViewModel other &&
                   Layout == other.Layout &&
                   ReferenceEquals(Parent, other.Parent) &&
                   _cardSide == other._cardSide;
        }

        /// <summary>
        /// Hashes only Layout. This stays consistent with Equals, because equal cards always share
        /// a layout, but cards that differ only in side or parent get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Layout);
        }

        #endregion

        #endregion
    }
}
