using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
    /// <summary>
    /// An ordered map from positions to the parameter values of each position.
    /// </summary>
    public interface IReadOnlyPositionMap<TPosition>
    {
        event EventHandler AnyPositionItemChanged;

        int Count { get; }
        int NumberOfValuesPerItem { get; }
        IReadOnlyList<ParameterIdentifier> ParameterIdentifiers { get; }
        IReadOnlyList<TPosition> OrderedPositions { get; }
        IReadOnlyList<IReadOnlyPositionItem> OrderedPositionItems { get; }
        IReadOnlyPositionItem this[TPosition position] { get; }

        bool ContainsPosition(TPosition position);
        bool TryGetPositionItem(TPosition position, out IReadOnlyPositionItem positionItem);

        /// <summary>
        /// Finds the position whose parameter values match the given values best.
        /// </summary>
        TPosition FindBestPositionForValues(IEnumerable<object> parameterValues);
    }
}
