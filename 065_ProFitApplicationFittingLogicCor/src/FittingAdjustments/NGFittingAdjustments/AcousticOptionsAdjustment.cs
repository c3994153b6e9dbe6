/*
 * Wraps an inner IAdjustment<T> and adds one extra "incomplete" position at the end of its
 * position map, which stays disabled unless a caller asks the user to pick a new earbud, earpiece
 * or vent. Position and Enabled changes on the inner adjustment are mirrored here through its
 * events. Any position chosen here other than the incomplete one is pushed back with
 * TrySetPosition. ShouldSelectIncompletePosition moves onto or off the incomplete position. While
 * the adjustment is disabled, leaving the incomplete position is recorded in a flag and carried
 * out on the next enable. The three subclasses each supply their own static "Choose" value as the
 * incomplete position.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments.NGFittingAdjustments
{
    public abstract class AcousticOptionsAdjustment<T> : FittingAdjustmentBase<T>
    {
        private readonly T _incompletePosition;
        private readonly IAdjustment<T> _adjustment;
        /// <summary>
        /// Set only by ShouldSelectIncompletePosition when the adjustment is disabled and sitting
        /// on the incomplete position. It is read and cleared in AdjustmentOnEnabledChanged.
        /// </summary>
        private bool _incompleteStateChangedToFalseWhileAdjustmentDisabled;

        protected AcousticOptionsAdjustment(IAdjustment<T> adjustment, T incompletePosition)
        {
            this._adjustment = adjustment;
            _incompletePosition = incompletePosition;
            adjustment.PositionChanged += AdjustmentOnPositionChanged;
            this._position = adjustment.Position;
            this.Enabled = adjustment.Enabled;
            adjustment.EnabledChanged += AdjustmentOnEnabledChanged;
            UpdatePositionMap();
            // The incomplete item starts hidden; UpdatePositionMap only copies enabled flags for
            // the inner positions, so this item must be disabled separately.
            PositionMap[_incompletePosition].Enabled = false;
        }

        /// <summary>
        /// On re-enable, a deferred deselect moves the position to the inner adjustment's current
        /// value. The flag is cleared on every enable, whether or not it was used.
        /// </summary>
        private void AdjustmentOnEnabledChanged(object sender, EventArgs e)
        {
            Enabled = _adjustment.Enabled;

            if (Enabled)
            {
                if (Position.Equals(_incompletePosition) && _incompleteStateChangedToFalseWhileAdjustmentDisabled)
                {
                    Position = _adjustment.Position;
                }

                _incompleteStateChangedToFalseWhileAdjustmentDisabled = false;
            }
        }

        private void UpdatePositionMap()
        {
            // The inner positions keep their order, and the incomplete value is appended after all
            // of them, so it is always the last entry.
            var newPositions = _adjustment.PositionMap.OrderedPositions.ToList(1);
            newPositions.Add(_incompletePosition);

            var newPositionLabels = _adjustment.PositionMap.OrderedPositionItems.SelectToList(a => a.LabelStringKey);
            // Labels pair with positions by index, so the empty-option text key is added last to
            // match the incomplete position.
            newPositionLabels.Add(ProFitStringKeys.Inspire_Controls_FittingPanels_WPF_AcousticOptions_EmptyOptionText.ToString());

            UpdateAvailablePositions(newPositions.ToArray(), newPositionLabels.ToArray());
            UpdatePositionsBasedOnOriginalAdjustment();
        }

        /// <summary>
        /// Copies Enabled and LabelStringKey from each inner position onto the same position here.
        /// The incomplete item is not in the inner map, so its state is left as it is.
        /// </summary>
        public void UpdatePositionsBasedOnOriginalAdjustment()
        {
            foreach (var originalPosition in _adjustment.PositionMap.OrderedPositions)
            {
                var newPositionItem = this.PositionMap[originalPosition];
                var originalPositionItem = this._adjustment.PositionMap[originalPosition];
                newPositionItem.Enabled = originalPositionItem.Enabled;
                newPositionItem.LabelStringKey = originalPositionItem.LabelStringKey;
            }
        }

        /// <summary>
        /// Equal values are skipped. A change that started in this setter has already stored
        /// _position before calling TrySetPosition, so the echoed event stops here instead of
        /// looping.
        /// </summary>
        private void AdjustmentOnPositionChanged(object sender, PositionChangedEventArgs<T> e)
        {
            if (!e.NewPosition.Equals(Position))
            {
                Position = e.NewPosition;
            }
        }

        public override T Position
        {
            get { return _position; }
            set
            {
                if (!PositionMap.ContainsPosition(value))
                {
                    throw new ArgumentOutOfRangeException(
                        FormattableString.Invariant($"The value: {value} was not found in the adjustment {typeof(T).Name} {GetType().Name} (Min: {MinPosition}) (Max: {MaxPosition})"));
                }
                
                // A disabled target is not rejected. The enabled flags are first resynced from the
                // inner adjustment, which may have changed since the map was built.
                if(PositionMap[value].Enabled == false)
                {
                    UpdatePositionsBasedOnOriginalAdjustment();
                }

                // IsMax and IsMin are captured before the change, so their events fire only when
                // the value actually flips.
                var preMax = IsMax;
                var preMin = IsMin;

                var oldPosition = _position;
                if (!_position.Equals(value))
                {
                    _position = value;
                    // The incomplete value exists only in this map and is never forwarded to the
                    // inner adjustment.
                    if (value.Equals(_incompletePosition) == false)
                    {
                        _adjustment.TrySetPosition(value);
                    }

                    // Leaving the incomplete position hides it again, so the user can only reach
                    // it after ShouldSelectIncompletePosition(true).
                    if (oldPosition.Equals(_incompletePosition))
                    {
                        PositionMap[_incompletePosition].Enabled = false;
                    }

                    OnPositionChanged(new PositionChangedEventArgs<T>(oldPosition, this._position));
                }

                if (preMax != IsMax)
                {
                    OnIsMaxChanged();
                }

                if (preMin != IsMin)
                {
                    OnIsMinChanged();
                }
            }
        }

        /// <summary>
        /// This should be used when asking the user to select a new earbud/earpiece/vent. The new selection will no longer be the incomplete, but the selected position will be
        /// the incomplete until the user selects a new position.
        /// Calling this function with false will set the position back to the available positions
        /// </summary>
        public void ShouldSelectIncompletePosition(bool selectIncompletePosition)
        {
            // This is to make sure we are updated with the original service in case the earbud or ear piece or vent changed underneath
            UpdatePositionsBasedOnOriginalAdjustment();

            PositionMap[_incompletePosition].Enabled = selectIncompletePosition;

            // Pushes up the position to the selection screen.
            if (Enabled)
            {
                // If enabled, true moves onto the incomplete position and false returns to the
                // inner adjustment's current position.
                Position = selectIncompletePosition ? _incompletePosition : _adjustment.Position;
            }
            else
            { 
                //If adjustment disabled, we hide the Incomplete item and "remember" to change it when adjustment is re-enabled
                if (Position.Equals(_incompletePosition))
                {
                    // Stores the negation of the argument, so a later call with true cancels a
                    // pending deselect.
                    _incompleteStateChangedToFalseWhileAdjustmentDisabled = !selectIncompletePosition;
                }
            }
        }

        /// <summary>
        /// Detaches from the inner adjustment's events so it no longer calls back into this
        /// instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _adjustment.PositionChanged -= AdjustmentOnPositionChanged;
            _adjustment.EnabledChanged -= AdjustmentOnEnabledChanged;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Each subclass passes one static "Choose" instance, shared by all its instances, as the
    /// incomplete position.
    /// </summary>
    public class EarBudAdjustment : AcousticOptionsAdjustment<Earbud>
    {
        public static readonly Earbud IncompleteEarbud = new Earbud("Choose");

        public EarBudAdjustment(IAdjustment<Earbud> adjustment) : base(adjustment, IncompleteEarbud)
        {
        }
    }

    public class EarPieceAdjustment : AcousticOptionsAdjustment<Earpiece>
    {
        private static readonly Earpiece IncompletEarpiece = new Earpiece("Choose");

        public EarPieceAdjustment(IAdjustment<Earpiece> adjustment) : base(adjustment, IncompletEarpiece)
        {
        }
    }

    public class VentSizeAdjustment : AcousticOptionsAdjustment<ModelingVent>
    {
        private static readonly ModelingVent IncompletEarbud = new ModelingVent("Choose");

        public VentSizeAdjustment(IAdjustment<ModelingVent> adjustment) : base(adjustment, IncompletEarbud)
        {
        }
    }
}
