namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Tells an <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> how to
    /// <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule.AsAdjustment{TADefinition,TFeature}(PRINOZO.VirtualFitting.ComponentFramework.Factories.AdjustmentCalculationContext{TADefinition,TFeature})"/>.
    /// </summary>
    public record ExpansionFactoryOptions
    {
        /// <summary>
        /// If this option has been set, the resulting <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> will
        /// have a <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion.Feature"/>.
        /// </summary>
        public bool CreateFeature { get; init; }
    }
}
