/*
 * Decorator for an indexed adjustment that forwards every member to the wrapped one, but applies
 * position writes inside target-changed and model-changed suppression transactions. Wrapped events
 * are re-raised with this wrapper as sender, so listeners see the wrapper rather than the inner
 * adjustment.
 */
using System;
using System.Diagnostics;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    [DebuggerDisplay("Name = {Name}, Position = {Position}, Enabled = {Enabled}")]
    [DebuggerStepThrough]
    public class TransactionAwareIndexedAdjustmentWrapper<TPosition> : IIndexedAdjustment<TPosition>
    {
        /// <summary>
        /// Null unless the wrapped adjustment derives from AdjustmentBase; the debugger display
        /// uses it.
        /// </summary>
        protected string? Name => (_wrappedAdjustment as AdjustmentBase<TPosition>)?.Name;

        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;
        private readonly ITargetChangedEventSuppressor _targetChangedEventSuppressor;
        private readonly IIndexedAdjustment<TPosition> _wrappedAdjustment;

        public TransactionAwareIndexedAdjustmentWrapper(IIndexedAdjustment<TPosition> wrappedAdjustment,
                                                        IModelChangedEventSuppressor modelChangedEventSuppressor,
                                                        ITargetChangedEventSuppressor targetChangedEventSuppressor)
        {
            _wrappedAdjustment = wrappedAdjustment.ThrowIfNull(nameof(wrappedAdjustment));
            _modelChangedEventSuppressor =
                modelChangedEventSuppressor.ThrowIfNull(nameof(modelChangedEventSuppressor));
            _targetChangedEventSuppressor =
                targetChangedEventSuppressor.ThrowIfNull(nameof(targetChangedEventSuppressor));

            // The forwarding handlers replace the sender with this wrapper but pass the event args
            // unchanged.
            wrappedAdjustment.PositionChanged += (sender, e) => { PositionChanged?.Invoke(this, e); };
            wrappedAdjustment.PositionIndexChanged += (sender, e) => { PositionIndexChanged?.Invoke(this, e); };
            wrappedAdjustment.EnabledChanged += (sender, e) => { EnabledChanged?.Invoke(this, e); };
        }

        public int NumberOfPositions => _wrappedAdjustment.NumberOfPositions;

        public bool IsPositionIndexEnabled(int positionIndex) =>
            _wrappedAdjustment.IsPositionIndexEnabled(positionIndex);

        #region Raising Adjustment Change - Suppressed in transaction mode
        public event EventHandler? EnabledChanged;
        public event EventHandler<PositionChangedEventArgs<TPosition>>? PositionChanged;
        public event EventHandler<PositionIndexChangedEventArgs>? PositionIndexChanged;

        public TPosition Position
        {
            get => _wrappedAdjustment.Position;
            set
            {
                // An unchanged value skips the write and opens no transactions.
                if (!Equals(_wrappedAdjustment.Position, value))
                {
                    // Target suppression opens first and closes last, so the model transaction
                    // ends before the target one. Events raised by the write happen while both
                    // transactions are open.
                    using (_targetChangedEventSuppressor.BeginTransaction())
                    using (_modelChangedEventSuppressor.BeginTransaction())
                    {
                        _wrappedAdjustment.Position = value;
                    }
                }
            }
        }

        /// <summary>
        /// The explicit implementation returns the same writable map, seen through the read-only
        /// interface.
        /// </summary>
        IReadOnlyPositionMap<TPosition> IReadOnlyAdjustment<TPosition>.PositionMap => PositionMap;

        public IPositionMap<TPosition> PositionMap => _wrappedAdjustment.PositionMap;

        public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment,
                                                           IAdjustmentPositionDependencyRule<TIndependentPosition, TPosition> positionDependencyRule)
        {
            // The dependency is registered on the wrapped adjustment, and the returned disposable
            // comes from it.
            return _wrappedAdjustment.DependsOn(independentAdjustment, positionDependencyRule);
        }

        public bool Enabled
        {
            get => _wrappedAdjustment.Enabled;
            // Enabled writes pass straight through without suppression transactions.
            set => _wrappedAdjustment.Enabled = value;
        }

        public int PositionIndex
        {
            get => _wrappedAdjustment.PositionIndex;
            // Index writes also bypass the suppression transactions used by the Position setter.
            set => _wrappedAdjustment.PositionIndex = value;
        }
        #endregion
    }
}
