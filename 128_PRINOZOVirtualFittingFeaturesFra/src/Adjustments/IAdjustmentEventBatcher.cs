namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    /// <summary>
    /// IAdjustmentEventBatcher is a class that provides the ability to decorate an IReadOnlyAdjustment to BatchEvents.
    /// This class batches both Position and Enabled events from the sourceAdjustment and until it has finished flushing and the
    /// IAdjustmentEventBatcher's IDisposable interface has been disposed.
    /// An example of when this class is used is when there is an IAdjustment that has a dependency the case when it depends on another
    /// IAdjustment's position. In the case of SemiAuto the Autologous Ear Adjustment position depends on the Tube setting and Vent Position.
    /// This Autologous adjustment's position becomes overriden.
    /// We use an IAdjustmentEventBatcher to stop the Autologous Adjustment's IndependentAdjustmentPositionChanged events from being triggered
    /// to update the feature and coefficients, VCs, adjustment locks if switching for SetAsShappi. We want to know that the the Autologous
    /// position overriddensessd when the preset is actually and ParameterHandler.Flush is called.
    /// </summary>
    public interface IAdjustmentEventBatcher
    {
        /// <summary>
        /// Generic per call, so one batcher can decorate adjustments of different position types.
        /// </summary>
        BatchedAdjustmentObjects<T> DecorateAdjustmentForBatch<T>(IAdjustment<T> sourceAdjustment);
    }
}
