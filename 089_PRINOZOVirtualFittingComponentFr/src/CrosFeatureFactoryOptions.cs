namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Tells an <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> how to
    /// <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule.AsAdjustment{TADefinition,TFeature}(PRINOZO.VirtualFitting.ComponentFramework.Factories.AdjustmentCalculationContext{TADefinition,TFeature})"/>.
    /// </summary>
    public record CrosFeatureFactoryOptions
    {
        /// <summary>
        /// If this option has been set, the resulting <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/>'s
        /// <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion.Feature"/> will have a balance adjustment.
        /// </summary>
        public bool IncludeBalanceAdjustment { get; init; }
    }
}
