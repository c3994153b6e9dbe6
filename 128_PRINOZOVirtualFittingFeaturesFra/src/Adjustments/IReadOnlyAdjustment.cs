using System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    /// <summary>
    /// An adjustment whose position and enabled state can be read and observed.
    /// </summary>
    public interface IReadOnlyAdjustment<TPosition>
    {
        event EventHandler EnabledChanged;
        event EventHandler<PositionChangedEventArgs<TPosition>> PositionChanged;

        bool Enabled { get; }
        TPosition Position { get; }
        IReadOnlyPositionMap<TPosition> PositionMap { get; }
    }
}
