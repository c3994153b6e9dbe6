namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Tells an <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> how to
    /// <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule.AsAdjustment{TADefinition,TFeature}(PRINOZO.VirtualFitting.ComponentFramework.Factories.AdjustmentCalculationContext{TADefinition,TFeature})"/>.
    /// </summary>
    public record EnvironmentsFactoryOptions
    {
        /// <summary>
        /// If this option has been set, the binaural partner is allowed to be null.
        /// </summary>
        public bool AllowBinauralPartnerToBeNull { get; init; }
    }
}
