namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Tells an <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> how to
    /// <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule.AsAdjustment{TADefinition,TFeature}(PRINOZO.VirtualFitting.ComponentFramework.Factories.AdjustmentCalculationContext{TADefinition,TFeature})"/>.
    /// </summary>
    public record AudioInputFeatureFactoryOptions
    {
        /// <summary>
        /// If this option has been set, the targets are assumed not to change for the resulting
        /// <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/>.
        /// </summary>
        public bool AssumeTargetsDoNotChange { get; init; }
    }
}
