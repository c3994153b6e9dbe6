namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Tells an <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> how to
    /// <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule.AsAdjustment{TADefinition,TFeature}(PRINOZO.VirtualFitting.ComponentFramework.Factories.AdjustmentCalculationContext{TADefinition,TFeature})"/>.
    /// </summary>
    public record AdaptiveTuningFactoryOptions
    {
        /// <summary>
        /// If this option has been set, Adaptive Tuning will be omitted from the resulting
        /// <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/>'s
        /// <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion.AdjustmentValue"/>.
        /// </summary>
        public bool SkipUpdatingAdaptiveTuningValues { get; init; }
    }
}
