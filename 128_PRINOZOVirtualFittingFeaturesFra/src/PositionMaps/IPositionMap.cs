using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
    /// <summary>
    /// A position map whose items can be changed (enabled, relabelled) and cloned.
    /// </summary>
    public interface IPositionMap<TPosition> : IReadOnlyPositionMap<TPosition>
    {
        new IReadOnlyList<IPositionItem> OrderedPositionItems { get; }
        new IPositionItem this[TPosition position] { get; }

        bool TryGetPositionItem(TPosition position, out IPositionItem positionItem);

        IPositionMap<TPosition> Clone();
    }
}
