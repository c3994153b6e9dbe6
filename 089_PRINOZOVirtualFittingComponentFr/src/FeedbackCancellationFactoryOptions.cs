namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Tells an <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> how to
    /// <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule.AsAdjustment{TADefinition,TFeature}(PRINOZO.VirtualFitting.ComponentFramework.Factories.AdjustmentCalculationContext{TADefinition,TFeature})"/>.
    /// </summary>
    public record FeedbackCancellationFactoryOptions
    {
        /// <summary>
        /// If this option has been set, some Max Stable Gain parameters will be included in the resulting
        /// <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/>'s
        /// <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion.ExpansionParameters"/>.
        /// </summary>
        public bool IncludeMaxStableGainParameters { get; init; }
    }
}
