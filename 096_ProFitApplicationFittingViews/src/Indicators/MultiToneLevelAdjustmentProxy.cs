using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Hides any sub <see cref="IAdjustment"/> for <see cref="IUpDownAdjustment"/>.
    /// Synchronizes the positions and enabled positions.
    /// Only enabled positions which are enabled for all subadjustments will be allowed to position (This can be relaxed to enabled positions on at least one adjustment only with <see cref="AllowUnsyncedAdjustments"/>).
    /// </summary>
    public class MultiToneLevelAdjustmentProxy : IAdjustment<int>, IUpDownAdjustment, IMinMaxMeasurableAdjustment
    {
        /// <summary>
        /// Enumerated again on every access, so the caller must pass a collection whose contents
        /// stay fixed for the proxy's lifetime.
        /// </summary>
        private readonly IEnumerable<IAdjustment<int>> _subAdjustments;
        private int _position;

        public MultiToneLevelAdjustmentProxy(IEnumerable<IAdjustment<int>> subAdjustments, bool allowUnsyncedAdjustments = true)
        {
            if (subAdjustments == null)
            {
                throw new ArgumentNullException("adjustments cannot be null.");
            }
            if (!subAdjustments.Any())
            {
                throw new ArgumentException("adjustments cannot be an empty list.");
            }

            AllowUnsyncedAdjustments = allowUnsyncedAdjustments;
            _subAdjustments = subAdjustments;
            // Positions and EnabledPositions must be filled before CreatePositionMap and before
            // any Position set, which checks EnabledPositions.
            RefreshPositions();
            RefreshEnabledPositions();
            CreatePositionMap();

            SetPositionChangeListener();

            // The first sub adjustment seeds the position; in unsynced mode the others keep their
            // own positions and nothing is written back.
            var newPosition = _subAdjustments.First().Position;

            if (AllowUnsyncedAdjustments)
            {
                UpdatePositionWithoutSubAdjustmentsUpdate(newPosition);
            }
            else
            {
                // if allowUnsyncedAdjustments is false we need to sync upon startup
                Position = newPosition;
            }
        }

        private void CreatePositionMap()
        {
            var positionInformation = new List<KeyValuePair<int, IFittingPositionItem>>();

            foreach (var position in Positions)
            {
                var posItem = new FittingPositionItem(position.ToString(CultureInfo.InvariantCulture), position.ToString(CultureInfo.InvariantCulture), false)
                {
                    Enabled = EnabledPositions.Contains(position)
                };
                positionInformation.Add(new KeyValuePair<int, IFittingPositionItem>(position, posItem));
            }

            PositionMap = new FittingPositionMap<int>(positionInformation, false);
        }

        /// <summary>
        /// Flag that allows unsynced adjustments.
        /// Each subadjustment can individually change the positions and enabled state of the positions but the 
        /// This MultiToneLevelAdjustmentProxy will be affected as follows:
        ///     The position of this Adjustment will be the max position of all subadjustments. For example for 3 Level subadjustments at 35 and 40 will result in Position = 40
        ///     The Positions and EnabledPositions will be the union of the subadjustment positions and enabled positions lists
        ///     This mode is meant for integration of adjustments from multiple channels. For example the IntegrationGain subadjustments have different enabledPositions.
        /// </summary>
        public bool AllowUnsyncedAdjustments { get; }

        public bool Enabled
        {
            get
            {
                return _subAdjustments.Any(adjustment => adjustment.Enabled);
            }
            set
            {
                SetEnabled(value);
            }
        }

        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                SetAdjustmentsToPosition(_subAdjustments, value);
            }
        }

        private void SetAdjustmentsToPosition(IEnumerable<IAdjustment<int>> adjustments, int position)
        {
            // Listeners are detached while writing to sub adjustments so their PositionChanged
            // events do not re-enter this proxy; the finally block always reattaches them, even
            // after a throw.
            UnSetPositionChangeListener();

            try
            {
                // Rejects positions outside the union (unsynced) or intersection (synced) of
                // enabled positions before any sub adjustment is touched.
                if (!EnabledPositions.Contains(position))
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"Cannot set the position to {position} because it is outside the range of enabled positions for these adjustments. Maybe you need to run {nameof(RefreshEnabledPositions)}()"));
                }

                // TrySetPosition is used so a sub adjustment that cannot take the position is left
                // unchanged; in synced mode the equality check below turns that into an exception.
                adjustments.ForEach(adjustment => adjustment.TrySetPosition(position));

                if (!AllowUnsyncedAdjustments && !AreAdjustmentPositionsEqual)
                {
                    throw new InvalidOperationException("Could not set all adjustments to the same position.");
                }

                // Only reached on success, so PositionChanged is raised only once per accepted
                // set.
                UpdatePositionWithoutSubAdjustmentsUpdate(position);

            }
            finally
            {
                SetPositionChangeListener();
            }
        }

        /// <summary>
        /// Enabled adjustments will be changed pairwise
        /// </summary>
        private void ChangeEnabledSubAdjustmentsByOneStep(bool isIncrement)
        {
            UnSetPositionChangeListener();
            try
            {
                var adjustmentsToChange = _subAdjustments
                    .Where(adjustment => adjustment.Enabled)
                    .ToList();

                if (adjustmentsToChange.Count > 0)
                {
                    adjustmentsToChange.ForEach(adjustment =>
                    {
                        // Each adjustment moves to its own nearest enabled neighbour, so sub
                        // adjustments at different positions stay offset; e.g. with enabled 30,
                        // 35, 40, one at 30 and one at 35 move to 35 and 40 on increment.
                        var possibleChangePositions = adjustment
                            .GetEnabledPositions()
                            .Where(x => (isIncrement ? x > adjustment.Position : x < adjustment.Position))
                            .ToList();
                        // An adjustment already at its own limit stays put while the others still
                        // move.
                        if (possibleChangePositions.Count > 0)
                        {
                            adjustment.Position = isIncrement ? possibleChangePositions.Min() : possibleChangePositions.Max();
                        }
                    });

                    if (!AllowUnsyncedAdjustments && !AreAdjustmentPositionsEqual)
                    {
                        throw new InvalidOperationException("Could not set all adjustments to the same position.");
                    }

                    // The proxy position is the highest of the changed adjustments, e.g. 35 and 40
                    // give 40; disabled adjustments are ignored.
                    UpdatePositionWithoutSubAdjustmentsUpdate(adjustmentsToChange.Select(x => x.Position).Max());
                }
            }
            finally
            {
                SetPositionChangeListener();
            }
        }

        private void UpdatePositionWithoutSubAdjustmentsUpdate(int position)
        {
            var oldPosition = _position;
            _position = position;
            // Raised even when the old and new positions are equal.
            PositionChanged?.Invoke(this, new PositionChangedEventArgs<int>(oldPosition, position, false));
        }

        private void SetPositionChangeListener()
        {
            foreach (var adjustment in _subAdjustments)
            {
                adjustment.PositionChanged += ChildAdjustmentPositionChange;
                adjustment.PositionMap.AnyPositionItemChanged += ChildAdjustmentPositionMap_AnyPositionItemChanged;
            }
        }

        private void UnSetPositionChangeListener()
        {
            foreach (var adjustment in _subAdjustments)
            {
                adjustment.PositionChanged -= ChildAdjustmentPositionChange;
                adjustment.PositionMap.AnyPositionItemChanged -= ChildAdjustmentPositionMap_AnyPositionItemChanged;
            }
        }

        private void ChildAdjustmentPositionChange(object sender, PositionChangedEventArgs<int> e)
        {
            // In synced mode any child change is pushed to all siblings; this throws if that
            // position is not enabled for all of them.
            if (!AllowUnsyncedAdjustments)
            {
                // case: sync on position changed
                Position = e.NewPosition;
            }
            else if (_subAdjustments.All(a => a.Position != _position))
            {
                // case when all subadjuments were changed individually: update calculated position
                UpdatePositionWithoutSubAdjustmentsUpdate(e.NewPosition);
            }
        }

        private void ChildAdjustmentPositionMap_AnyPositionItemChanged(object sender, System.EventArgs e)
        {
            // Positions must be refreshed before enabled positions so the map flags below are
            // computed from the current sets.
            RefreshPositions();
            RefreshEnabledPositions();
            // Only existing map entries are updated; positions new to the children since
            // construction get no entry here.
            foreach (var position in PositionMap.OrderedPositions)
            {
                PositionMap[position].Enabled = EnabledPositions.Contains(position);
            }
            // Old and new are the same so listeners re-read the enabled state without a position
            // change.
            PositionChanged?.Invoke(this, new PositionChangedEventArgs<int>(Position, Position, false));
        }

        private void SetEnabled(bool value)
        {
            var currentEnabled = Enabled;
            _subAdjustments.ForEach(adjustment =>
            {
                adjustment.Enabled = value;
            });
            // The event fires only when the any-child-enabled result actually flips.
            if (Enabled != currentEnabled)
            {
                EnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IEnumerable<int> EnabledPositions { get; private set; }

        /// <summary>
        /// Depending on <see cref="AllowUnsyncedAdjustments"/>: Synchronizes <see cref="EnabledPositions"/> with the <see cref="EnabledPositions"/> of all sub adjustments. AND or OR operator is used for refreshing
        /// </summary>
        public void RefreshEnabledPositions()
        {
            // Union or Intersect are lazy, so EnabledPositions is recomputed from the children
            // each time it is enumerated, not just at refresh.
            IEnumerable<int> newPositions = new List<int>();
            if (AllowUnsyncedAdjustments)
            {
                // we want to include positions from all adjustments if possible: union
                _subAdjustments.ForEach(adjustment =>
                {
                    newPositions = newPositions.Union(adjustment.GetEnabledPositions());
                });
            }
            else
            {
                // we want to set a common position that is enabled for all adjustments: intersect
                newPositions = _subAdjustments.First().GetEnabledPositions();
                _subAdjustments.Skip(1).ForEach(adjustment =>
                {
                    newPositions = newPositions.Intersect(adjustment.GetEnabledPositions());
                });
            }
            EnabledPositions = newPositions;
        }

        public IEnumerable<int> Positions { get; private set; }

        /// <summary>
        /// Depending on <see cref="AllowUnsyncedAdjustments"/>: Synchronizes <see cref="Positions"/> with the <see cref="IFittingPosition{TPosition}.OrderedPositions"/> List of all sub  adjustments.
        /// <see cref="IFittingPosition{TPosition}.OrderedPositions"/> is the List with all available positions as int. A position can exist but disabled as well.
        /// </summary>
        public void RefreshPositions()
        {
            IEnumerable<int> allPositions = new List<int>();
            if (AllowUnsyncedAdjustments)
            {
                _subAdjustments.ForEach(adjustment =>
                {
                    // Union keeps first-seen order; positions of later adjustments are appended,
                    // not sorted.
                    allPositions = allPositions.Union(adjustment.PositionMap.OrderedPositions);
                });
            }
            else
            {
                allPositions = _subAdjustments.First().PositionMap.OrderedPositions;
                _subAdjustments.Skip(1).ForEach(adjustment =>
                {
                    allPositions = allPositions.Intersect(adjustment.PositionMap.OrderedPositions);
                });
            }

            Positions = allPositions;
        }

        public bool AreAdjustmentPositionsEqual
        {
            get
            {
                var firstPosition = _subAdjustments.First().Position;
                // Count and ElementAt re-enumerate the sequence on every iteration.
                for (int i = 1; i < _subAdjustments.Count(); i++)
                {
                    var currentPosition = _subAdjustments.ElementAt(i).Position;
                    if (currentPosition != firstPosition)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public IPositionMap<int> PositionMap { get; private set; }
        IReadOnlyPositionMap<int> IReadOnlyAdjustment<int>.PositionMap => this.PositionMap;

        public event EventHandler EnabledChanged;
        public event EventHandler<PositionChangedEventArgs<int>> PositionChanged;

        public event EventHandler IsMaxChanged;

        public event EventHandler IsMinChanged;

        /// <summary>
        /// Subscribes to the position changes of the independent adjustment
        /// to perform auto changes according to <see cref="IAdjustmentPositionDependencyRule{TIndependentPosition, TDependentPosition}"/>.
        /// </summary>
        public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment, IAdjustmentPositionDependencyRule<TIndependentPosition, int> positionDependencyRule)
        {
            // The returned handle ends the subscription; disposing this proxy does not remove it.
            return independentAdjustment.SubscribeToPositionChanged((s, e) => positionDependencyRule.Apply(independentAdjustment, e, this));
        }

        public void Dispose() => UnSetPositionChangeListener();

        /// <summary>
        /// Depending on <see cref="AllowUnsyncedAdjustments"/>, performs a <see cref="CanIncrement(IAdjustment{int})"/> on each subadjustment (OR) [AllowUnsyncedAdjustments == true] or
        /// performs a CanIncrement for this <see cref="MultiToneLevelAdjustmentProxy"/>
        /// </summary>
        public bool CanIncrement()
        {
            if (!AllowUnsyncedAdjustments)
            {
                return CanIncrement(this);
            }
            // In unsynced mode one sub adjustment able to step is enough; Increment then moves
            // only those that can.
            return _subAdjustments.Any(CanIncrement);
        }

        /// <summary>
        /// Depending on <see cref="AllowUnsyncedAdjustments"/>, performs a <see cref="CanDecrement(IAdjustment{int})"/> on each subadjustment (OR) [AllowUnsyncedAdjustments == true] or
        /// performs a CanDecrement for this <see cref="MultiToneLevelAdjustmentProxy"/>
        /// </summary>
        public bool CanDecrement()
        {
            if (!AllowUnsyncedAdjustments)
            {
                return CanDecrement(this);
            }
            return _subAdjustments.Any(CanDecrement);
        }

        private static bool CanIncrement(IAdjustment<int> adjustment)
        {
            if (!adjustment.Enabled)
            {
                return false;
            }
            // Last throws if the adjustment's map has no enabled item.
            var posIndexOfLargestEnabled = adjustment.IndexOfPosition(adjustment.PositionMap.ToOrderedEnumerable().Where(kvPair => kvPair.Value.Enabled).Last().Key);
            return adjustment.IndexOfPosition(adjustment.Position) < posIndexOfLargestEnabled;
        }

        private static bool CanDecrement(IAdjustment<int> adjustment)
        {
            if (!adjustment.Enabled)
            {
                return false;
            }
            var posIndexOfSmallestEnabled = adjustment.IndexOfPosition(adjustment.PositionMap.ToOrderedEnumerable().Where(kvPair => kvPair.Value.Enabled).First().Key);
            return adjustment.IndexOfPosition(adjustment.Position) > posIndexOfSmallestEnabled;
        }

        public void Increment()
        {
            if (!CanIncrement())
            {
                throw new InvalidOperationException("The position is already set to the maximum and cannot be incremented further.");
            }

            if (AllowUnsyncedAdjustments)
            {
                ChangeEnabledSubAdjustmentsByOneStep(isIncrement: true);
            }
            else
            {
                var enabledPositions = this.GetEnabledPositions().ToList();
                var currentIndex = enabledPositions.IndexOf(Position);
                // Staying at the current position at the end of the list keeps Position valid;
                // IndexOf returning -1 would give the first enabled position here.
                var nextPosition = ((currentIndex + 1) == enabledPositions.Count()) ? Position : enabledPositions[currentIndex + 1];
                Position = nextPosition;
            }
        }

        public void Decrement()
        {
            if (!CanDecrement())
            {
                throw new InvalidOperationException("The position is already set to the minimum and cannot be decremented further.");
            }

            if (AllowUnsyncedAdjustments)
            {
                ChangeEnabledSubAdjustmentsByOneStep(isIncrement: false);
            }
            else
            {
                var enabledPositions = this.GetEnabledPositions().ToList();
                var currentIndex = enabledPositions.IndexOf(Position);
                // IndexOf of -1 makes currentIndex-1 negative, so the position is kept.
                var nextPosition = ((currentIndex - 1) < 0) ? Position : enabledPositions[currentIndex - 1];
                Position = nextPosition;
            }
        }

        /// <summary>
        /// IsMax and IsMin compare with the highest and lowest enabled positions, whatever the
        /// enumeration order.
        /// </summary>
        public bool IsMax => (Position == EnabledPositions.Max());

        public bool IsMin => (Position == EnabledPositions.Min());

        public void SetToMax()
        {
            Position = EnabledPositions.Max();
        }

        public void SetToMin()
        {
            Position = EnabledPositions.Min();
        }
    }
}
