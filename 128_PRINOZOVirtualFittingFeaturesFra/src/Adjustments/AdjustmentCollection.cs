/*
 * Pairs a list of indexed adjustments with a parameter value provider collection of the same
 * length, so the adjustment at index i belongs with provider i. The constructor subscribes to the
 * PositionChanged event of each non-null adjustment. It re-raises each change as a single
 * collection-level AdjustmentPositionChanged event that carries the adjustment, its old and new
 * positions, its index and the deserialization flag. Enumeration, the indexer and Count read the
 * adjustment list, while ParameterValues reads straight from the provider collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
  public class AdjustmentCollection<TPosition, TParameterValue> :
    IAdjustmentCollection<TPosition, TParameterValue>
    where TPosition : IComparable<TPosition>
    where TParameterValue : IConvertible
  {
    #region Private data

    private readonly IParameterValueProviderCollection<TParameterValue> _parameterValueProviderCollection;

    private readonly IReadOnlyList<IIndexedAdjustment<TPosition>> _adjustments;

    #endregion

    #region Constructors

    public AdjustmentCollection(IEnumerable<IIndexedAdjustment<TPosition>> adjustments,
      IParameterValueProviderCollection<TParameterValue> parameterValueProviderCollection)
    {
      adjustments.ThrowIfNull(nameof(adjustments));
      parameterValueProviderCollection.ThrowIfNull(nameof(parameterValueProviderCollection));

      _parameterValueProviderCollection = parameterValueProviderCollection;
      _adjustments = adjustments.AsReadOnlyList();

      // Pairing by index needs equal counts, so three adjustments with two providers are rejected
      // here.
      if (_adjustments.Count != _parameterValueProviderCollection.Count)
      {
        throw new ArgumentException("Must provide the same number of adjustments as parameter values", nameof(adjustments));
      }

      for (int i = 0; i < _adjustments.Count; i++)
      {
        // A for-loop variable is one variable shared by all iterations. Without this copy, every
        // handler would see i's final value (Count) and index out of range.
        var index = i;
        IAdjustment<TPosition> adjustment = _adjustments[i];
        // Null entries stay in the list and count toward Count, but they get no subscription and
        // never raise collection events.
        if (adjustment != null)
        {
          adjustment.PositionChanged += (_, e) => OnAdjustmentPositionChanged(e, index);
        }
      }
    }

    #endregion

    #region AdjustmentPositionChanged event

    public event EventHandler<CollectionPositionChangedEventArgs<TPosition>> AdjustmentPositionChanged;

    #endregion

    #region IAdjustmentCollection members

    public IReadOnlyList<TParameterValue> ParameterValues => _parameterValueProviderCollection.ParameterValue;

    #endregion

    #region IReadOnlyList members

    public IEnumerator<IAdjustment<TPosition>> GetEnumerator() => _adjustments.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    #endregion

    #region IAdjustmentCollection<TPosition> members

    public IReadOnlyList<IIndexedAdjustment<TPosition>> ToIndexedAdjustments() => _adjustments;

    #endregion

    #region IReadOnlyCollection members

    public int Count => _adjustments.Count;

    /// <summary>
    /// Gets the <see cref="IAdjustment{TPosition}"/> with the specified index.
    /// </summary>
    /// <param name="index">The dependency index.</param>
    /// <returns>The adjustment at the provided dependency index.</returns>
    public IAdjustment<TPosition> this[int index] => _adjustments[index];

    #endregion

    #region Private and protected methods

    private void OnAdjustmentPositionChanged(PositionChangedEventArgs<TPosition> e, int adjustmentIndex)
    {
      // Raised only when the collection has subscribers; the index passed in lets handlers tell
      // which item moved.
      AdjustmentPositionChanged?.Invoke(this,
        new CollectionPositionChangedEventArgs<TPosition>(
          _adjustments[adjustmentIndex],
          e.OldPosition, e.NewPosition,
          adjustmentIndex, e.IsDeserializing));
    }

    #endregion
  }
}
