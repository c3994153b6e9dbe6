namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    /// <summary>
    /// Decides the position of an affected adjustment when the position of another adjustment changes.
    /// </summary>
    public interface IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition>
    {
        void Apply(IReadOnlyAdjustment<TChangingPosition> changingAdjustment,
            PositionChangedEventArgs<TChangingPosition> positionChangeInfo,
            IAdjustment<TAffectedPosition> affectedAdjustment);
    }
}
