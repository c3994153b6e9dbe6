/*
 * Presents an inner IAdjustment<T> as an on/off adjustment: true stands for one chosen inner value
 * and false for another. Reading Position checks the inner value live, while setting it writes the
 * matching inner value and updates the base. Inner position and enabled changes are mirrored here
 * through event handlers that are detached on dispose.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public class WrappedBooleanFittingAdjustment<T> : FittingAdjustmentBase<bool>
    {
        private readonly IAdjustment<T> _adjustment;
        private readonly T _trueValue;
        private readonly T _falseValue;

        public WrappedBooleanFittingAdjustment(IAdjustment<T> adjustment, T trueValue, ProFitStringKeys trueStringKey, T falseValue, ProFitStringKeys falseStringKey)
        {
            _adjustment = adjustment;
            _adjustment.PositionChanged += AdjustmentOnPositionChanged;
            _adjustment.EnabledChanged += AdjustmentOnEnabledChanged;
            _trueValue = trueValue;
            _falseValue = falseValue;
            this.Enabled = _adjustment.Enabled;
            
            // The map holds false first and true second, both enabled, and each item uses its
            // string key text as both label and tooltip.
            PositionMap = new FittingPositionMap<bool>(
                new List<KeyValuePair<bool, IFittingPositionItem>>
                {
                    new KeyValuePair<bool, IFittingPositionItem>(
                        false, new FittingPositionItem(
                            falseStringKey.ToString(),
                            falseStringKey.ToString())
                        { Enabled = true }),
                    new KeyValuePair<bool, IFittingPositionItem>(
                        true, new FittingPositionItem(
                            trueStringKey.ToString(),
                            trueStringKey.ToString())
                        { Enabled = true }),
                }, false);
        }

        private void AdjustmentOnEnabledChanged(object sender, EventArgs e)
        {
            this.Enabled = _adjustment.Enabled;
        }

        /// <summary>
        /// With trueValue B, an inner change from B to C sets base to false and raises a change
        /// from true to false.
        /// </summary>
        private void AdjustmentOnPositionChanged(object sender, PositionChangedEventArgs<T> e)
        {
            // Only the base bookkeeping is updated; the inner adjustment is not written back.
            // OnPositionChanged is then raised explicitly, with old and new values derived the same way.
            base.Position = Equals(e.NewPosition, _trueValue);
            OnPositionChanged(new PositionChangedEventArgs<bool>(Equals(e.OldPosition, _trueValue),
                Equals(e.NewPosition, _trueValue)));
        }

        public override bool Position
        {
            get
            {
                // Any inner value other than trueValue reads as false, not only falseValue.
                return Equals(_adjustment.Position, _trueValue);
            }
            set
            {
                // The inner adjustment is written first and the base bookkeeping second.
                _adjustment.Position = value ? _trueValue : _falseValue;
                base.Position = value;
            }
        }

        /// <summary>
        /// Two wrappers around the same inner adjustment produce the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return _adjustment.GetHashCode();
        }

        protected override void Dispose(bool disposing)
        {
            _adjustment.PositionChanged -= AdjustmentOnPositionChanged;
            _adjustment.EnabledChanged -= AdjustmentOnEnabledChanged;

            base.Dispose(disposing);
        }
    }
}
