using System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    /// <summary>
    /// An adjustment addressed by the index of its position in the ordered position map.
    /// </summary>
    public interface IIndexedAdjustment
    {
        event EventHandler EnabledChanged;
        event EventHandler<PositionIndexChangedEventArgs> PositionIndexChanged;

        bool Enabled { get; set; }
        int PositionIndex { get; set; }
        int NumberOfPositions { get; }
        bool IsPositionIndexEnabled(int positionIndex);
    }

    public interface IIndexedAdjustment<TPosition> : IAdjustment<TPosition>, IIndexedAdjustment
    {
        new event EventHandler EnabledChanged;
        new bool Enabled { get; set; }
    }
}
