namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Tells an <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> how to
    /// <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule.AsAdjustment{TADefinition,TFeature}(PRINOZO.VirtualFitting.ComponentFramework.Factories.AdjustmentCalculationContext{TADefinition,TFeature})"/>.
    /// </summary>
    public record EmergencyManagementFeatureFactoryOptions
    {
        /// <summary>
        /// If this option has been set, Patient Profile adjustments will be excluded from the resulting
        /// <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/>'s
        /// <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion.AdjustmentValue"/>.
        /// </summary>
        public bool ExcludePatientProfileAdjustment { get; init; }

        /// <summary>
        /// If this option has been set, adjustment rules are allowed for the resulting
        /// <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/>.
        /// </summary>
        public bool AllowAdjustmentRules { get; init; }
    }
}
