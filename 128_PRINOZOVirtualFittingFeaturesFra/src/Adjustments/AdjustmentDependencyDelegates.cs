/*
 * Defines the callback shape for reacting when an independent adjustment's position changes and a
 * dependent adjustment must respond to it.
 */
namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public delegate void AdjustmentDependencyHandler<TIndependentPosition, TDependentPosition>(
        IAdjustment<TIndependentPosition> independentAdjustment,
        PositionChangedEventArgs<TIndependentPosition> positionChangedEventArgs,
        IAdjustment<TDependentPosition> dependentAdjustment);
}
