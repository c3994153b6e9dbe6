using System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    /// <summary>
    /// An adjustment that maps named positions to parameter values and whose position can be set.
    /// </summary>
    public interface IAdjustment<TPosition> : IReadOnlyAdjustment<TPosition>
    {
        new bool Enabled { get; set; }
        new TPosition Position { get; set; }
        new IPositionMap<TPosition> PositionMap { get; }

        /// <summary>
        /// Applies the rule to this adjustment whenever the independent adjustment's position changes; disposing the
        /// result ends the dependency.
        /// </summary>
        IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment,
            IAdjustmentPositionDependencyRule<TIndependentPosition, TPosition> positionDependencyRule);
    }
}
