/*
 * Wraps an int adjustment so that its position map exposes only the positions between a minimum
 * and a maximum, inclusive. Enabled, Position, both events and dependency setup all pass through
 * to the wrapped adjustment. Only the map is replaced. The filtered map is built once in the
 * constructor, so later changes to the wrapped map are not reflected.
 */
using System;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    public class OverrideMinMaxPositionAdjustment : IAdjustment<int>
    {
        public OverrideMinMaxPositionAdjustment(IAdjustment<int> adjustment, int minimum, int maximum)
        {
            _adjustment = adjustment;

            // The wrapper gets this instance plus add and remove lambdas, so handlers attached
            // here are attached to the wrapped adjustment's EnabledChanged. PositionChanged uses
            // the same pattern below.
            _enabledChangedEventWrapper = new EventForwardingWrapper(
                this,
                handler => _adjustment.EnabledChanged += handler,
                handler => _adjustment.EnabledChanged -= handler);

            _positionChangedEventWrapper = new EventForwardingWrapper<PositionChangedEventArgs<Int32>>(
                this,
                handler => _adjustment.PositionChanged += handler,
                handler => _adjustment.PositionChanged -= handler);

            var positionItems = new List<KeyValuePair<int, IPositionItem>>();
            // Both bounds are inclusive and the original order is kept. With positions 0 to 5, a
            // minimum of 1 and a maximum of 3, the map holds 1, 2 and 3. If the minimum is above
            // the maximum, the map is empty.
            foreach (int position in adjustment.PositionMap.OrderedPositions
                                               .Where(p => p >= minimum && p <= maximum))
            {
                IPositionItem positionItem = adjustment.PositionMap[position];
                positionItems.Add(new KeyValuePair<int, IPositionItem>(position, positionItem));
            }

            // The new map keeps the wrapped map's parameter identifiers and lists only the
            // filtered items.
            _positionMap = new PositionMap<int>(
                adjustment.PositionMap.ParameterIdentifiers,
                positionItems);
        }

        public event EventHandler<PositionChangedEventArgs<int>> PositionChanged
        {
            add { _positionChangedEventWrapper.Event += value; }
            remove { _positionChangedEventWrapper.Event -= value; }
        }

        public event EventHandler EnabledChanged
        {
            add { _enabledChangedEventWrapper.Event += value; }
            remove { _enabledChangedEventWrapper.Event -= value; }
        }

        public bool Enabled
        {
            get { return _adjustment.Enabled; }
            set { _adjustment.Enabled = value; }
        }

        public int Position
        {
            get { return _adjustment.Position; }
            // Writes go straight to the wrapped adjustment without being checked against the
            // narrowed map.
            set { _adjustment.Position = value; }
        }

        public IPositionMap<int> PositionMap
        {
            get { return _positionMap; }
        }

        bool IReadOnlyAdjustment<int>.Enabled
        {
            get { return _adjustment.Enabled; }
        }

        int IReadOnlyAdjustment<int>.Position
        {
            get { return _adjustment.Position; }
        }

        /// <summary>
        /// The explicit read-only members return the same state as the public ones, so both
        /// interface views agree.
        /// </summary>
        IReadOnlyPositionMap<int> IReadOnlyAdjustment<int>.PositionMap
        {
            get { return _positionMap; }
        }

        public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment, IAdjustmentPositionDependencyRule<TIndependentPosition, int> positionDependencyRule)
        {
            // The dependency is registered on the wrapped adjustment, and the returned IDisposable
            // removes it there.
            return _adjustment.DependsOn<TIndependentPosition>(independentAdjustment, positionDependencyRule);
        }

        private IAdjustment<int> _adjustment;

        private EventForwardingWrapper _enabledChangedEventWrapper;
        private EventForwardingWrapper<PositionChangedEventArgs<int>> _positionChangedEventWrapper;

        private IPositionMap<int> _positionMap;
    }
}
