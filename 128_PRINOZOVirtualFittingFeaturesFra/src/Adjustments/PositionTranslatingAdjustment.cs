/*
 * An adjustment whose position is derived from a primary adjustment through a value translator
 * rather than stored. Reads translate the primary's position. Primary changes are re-raised as
 * translated PositionChanged and PositionIndexChanged events through one notify helper, which
 * guards against echoing its own notification. Enabled combines a local flag with the primary's
 * state, and EnabledChanged subscribers are attached to both this object and the primary.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    // <TPrimaryPosition> will usually be a lower resolution int while <TPosition> will be a more precise float translated to the valid range, e.g.
    // GlobalGain, for which the Known Adjustment Features settings uses floats for EnergyLoss, although the internal firmware values are integers.
    public class PositionTranslatingAdjustment<TPrimaryPosition, TPosition> : AdjustmentBase<TPosition>
    {
        public IAdjustment<TPrimaryPosition> PrimaryAdjustment { get; }

        private readonly IValueTranslator<TPrimaryPosition, TPosition> _positionTranslator;
        private readonly ISerializationTransactionFactory _serializationTransactionFactory;

        public PositionTranslatingAdjustment(IAdjustment<TPrimaryPosition> primaryAdjustment,
                                             IPositionMap<TPosition> positionMap,
                                             IValueTranslator<TPrimaryPosition, TPosition> positionTranslator,
                                             ISerializationTransactionFactory serializationTransactionFactory,
                                             string name)
            : base(positionMap, name)
        {
            PrimaryAdjustment = primaryAdjustment.ThrowIfNull(nameof(primaryAdjustment));
            _positionTranslator = positionTranslator.ThrowIfNull(nameof(positionTranslator));
            _serializationTransactionFactory = serializationTransactionFactory.ThrowIfNull(nameof(serializationTransactionFactory));

            // The subscription is made in the constructor, so translated events flow as soon as
            // the object exists.
            PrimaryAdjustment.PositionChanged += OnPrimaryAdjustmentPositionChanged;
        }

        #region Position
        public override event EventHandler<PositionIndexChangedEventArgs>? PositionIndexChanged;

        public override event EventHandler<PositionChangedEventArgs<TPosition>>? PositionChanged;

        public override TPosition Position
        {
            get => _positionTranslator.Translate(PrimaryAdjustment.Position);
            set
            {
                // Compares with the translated current value; an equal value raises no events.
                if (Equals(Position, value))
                {
                    return;
                }

                // The setter writes nothing to the primary. It raises the change events inside a
                // serialization transaction, with the current translated position as old, the
                // given value as new, and isDeserializing false.
                using (_serializationTransactionFactory.BeginSerializationTransaction())
                {
                    NotifyPositionChanged(Position, value, isDeserializing: false);
                }
            }
        }

        private void OnPrimaryAdjustmentPositionChanged(object? sender, PositionChangedEventArgs<TPrimaryPosition> args)
        {
            var newPosition = _positionTranslator.Translate(args.NewPosition);

            // Echo guard: while a notification is running, a primary change that translates to the
            // value just announced is dropped. Example: if the setter announces 1.5 and a handler
            // sets the primary to a value that translates to 1.5, no second event is raised.
            if (_isNotifyingPositionChanged && Equals(_lastNotifiedPosition, newPosition))
            {
                return;
            }

            // Both the old and new primary positions are translated, and the deserializing flag is
            // passed through unchanged.
            NotifyPositionChanged(oldPosition: _positionTranslator.Translate(args.OldPosition),
                                  newPosition,
                                  args.IsDeserializing);
        }

        private void NotifyPositionChanged(TPosition oldPosition, TPosition newPosition, bool isDeserializing)
        {
            _isNotifyingPositionChanged = true;
            _lastNotifiedPosition = newPosition;

            try
            {
                // PositionChanged fires before PositionIndexChanged; the indexes come from
                // GetIndexOfPosition on the translated values.
                PositionChanged?.Invoke(this,
                                        new PositionChangedEventArgs<TPosition>(oldPosition,
                                                                                newPosition,
                                                                                isDeserializing));

                PositionIndexChanged?.Invoke(this,
                                             new PositionIndexChangedEventArgs(GetIndexOfPosition(oldPosition),
                                                                               GetIndexOfPosition(newPosition),
                                                                               isDeserializing));
            }
            finally
            {
                // The flag is reset in finally so a throwing handler cannot leave the guard on and
                // suppress later primary changes.
                _isNotifyingPositionChanged = false;
            }
        }

        private bool _isNotifyingPositionChanged;
        private TPosition? _lastNotifiedPosition;
        #endregion

        #region Enabled
        public override event EventHandler EnabledChanged
        {
            add
            {
                // A subscriber gets this object's own enable changes and every change raised by
                // the primary, since either side can flip the combined Enabled value.
                EnabledChangedEventPrivate += value;
                PrimaryAdjustment.EnabledChanged += value;
            }
            remove
            {
                EnabledChangedEventPrivate -= value;
                PrimaryAdjustment.EnabledChanged -= value;
            }
        }

        private event EventHandler? EnabledChangedEventPrivate;

        public override bool Enabled
        {
            // Enabled is true only when both the local flag and the primary are enabled.
            get => _enabled && PrimaryAdjustment.Enabled;
            set
            {
                var previousValue = Enabled;
                _enabled = value;

                // Prevent notification when the value has not changed, namely when the value is disabled, or
                // true but PrimaryAdjustment is disabled.
                if (Enabled != previousValue)
                {
                    // Example: with the primary disabled, setting the local flag from true to
                    // false leaves Enabled false before and after, so no event is raised.
                    EnabledChangedEventPrivate?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private bool _enabled = true;
        #endregion
    }
}
