namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Tells an <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> how to
    /// <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule.AsAdjustment{TADefinition,TFeature}(PRINOZO.VirtualFitting.ComponentFramework.Factories.AdjustmentCalculationContext{TADefinition,TFeature})"/>.
    /// </summary>
    public record FrequencyTranslationFactoryOptions
    {
        /// <summary>
        /// If this option has been set, the resulting <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> will
        /// include the <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule{TADefinition,TFeature}.IsFrequencyTranslationEnabledAdjustment"/>
        /// <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion.AdjustmentValue"/> and no other adjustments.
        /// </summary>
        public bool LimitToIsFrequencyTranslationEnabledAdjustment { get; init; }
    }
}
