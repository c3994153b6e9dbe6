using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    internal class BatchedEventAdjustmentDecorator<TPosition> : IAdjustment<TPosition>, IBatchParticipant
    {
        private readonly IAdjustment<TPosition> _sourceAdjustment;
        private readonly AdjustmentEventBatcher _parent;
        private OptionalResult<TPosition> _positionAtTransactionStart = new OptionalResult<TPosition>();

        public BatchedEventAdjustmentDecorator(IAdjustment<TPosition> sourceAdjustment, AdjustmentEventBatcher parent)
        {
            _sourceAdjustment = sourceAdjustment;
            _parent = parent;

            _sourceAdjustment.PositionChanged += SourceAdjustment_PositionChanged;
            _sourceAdjustment.EnabledChanged += SourceAdjustment_EnabledChanged;
        }

        public event EventHandler EnabledChanged;
        public event EventHandler<PositionChangedEventArgs<TPosition>> PositionChanged;

        public bool Enabled
        {
            get { return _sourceAdjustment.Enabled; }
            set { _sourceAdjustment.Enabled = value; }
        }

        public TPosition Position
        {
            get { return _sourceAdjustment.Position; }
            set
            {
                if (object.Equals(_sourceAdjustment.Position, value))
                {
                    return;
                }

                using (_parent.CreateBatchedTransaction(this))
                {
                    _sourceAdjustment.Position = value;
                }
            }
        }

        public PositionMaps.IPositionMap<TPosition> PositionMap
        {
            get { return _sourceAdjustment.PositionMap; }
        }

        PositionMaps.IReadOnlyPositionMap<TPosition> IReadOnlyAdjustment<TPosition>.PositionMap
        {
            get { return PositionMap; }
        }

        public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment, IAdjustmentPositionDependencyRule<TIndependentPosition, TPosition> positionDependencyRule)
        {
            independentAdjustment.ThrowIfNull(nameof(independentAdjustment));
            positionDependencyRule.ThrowIfNull(nameof(positionDependencyRule));
            return independentAdjustment.SubscribeToPositionChanged((sender, args) =>
            {
                using (_parent.CreateBatchedTransaction(this))
                {
                    positionDependencyRule.Apply(independentAdjustment, args, _sourceAdjustment);
                }
            });
        }

        private void SourceAdjustment_EnabledChanged(object sender, EventArgs e)
        {
            EnabledChanged?.Invoke(sender, e);
        }

        private void SourceAdjustment_PositionChanged(object sender, PositionChangedEventArgs<TPosition> e)
        {
            if (!_parent.IsInAtomicTransaction)
            {
                PositionChanged?.Invoke(sender, e);
            }
            else
            {
                _parent.TrackAdjustmentForChanges(this);
                if (!_positionAtTransactionStart.HasValue)
                {
                    _positionAtTransactionStart = new OptionalResult<TPosition>(e.OldPosition);
                }
            }
        }

        public void HandleBatchedTransactionCompleted(bool isDeserializing)
        {
            if (_positionAtTransactionStart.HasValue)
            {
                PositionChanged?.Invoke(this, new PositionChangedEventArgs<TPosition>(_positionAtTransactionStart.Value, Position, isDeserializing));
                _positionAtTransactionStart = new OptionalResult<TPosition>();
            }
        }
    }
}
