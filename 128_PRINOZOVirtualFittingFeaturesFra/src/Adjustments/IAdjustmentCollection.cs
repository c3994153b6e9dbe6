/*
 * Read-only lists of adjustments with a collection-level position-changed event. The two-parameter
 * form also exposes parameter values, covariant in their type, and an indexed view of its
 * adjustments.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public interface IAdjustmentCollection<TPosition> : IReadOnlyList<IAdjustment<TPosition>>
    {
        event EventHandler<CollectionPositionChangedEventArgs<TPosition>> AdjustmentPositionChanged;
    }

    public interface IAdjustmentCollection<TPosition, out TParameterValue> :
        IAdjustmentCollection<TPosition>,
        IReadOnlyList<IAdjustment<TPosition>>
    {
        IReadOnlyList<TParameterValue> ParameterValues { get; }

        IReadOnlyList<IIndexedAdjustment<TPosition>> ToIndexedAdjustments();
    }
}
