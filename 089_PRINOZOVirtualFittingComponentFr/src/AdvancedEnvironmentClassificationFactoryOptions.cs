namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Tells an <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> how to
    /// <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule.AsAdjustment{TADefinition,TFeature}(PRINOZO.VirtualFitting.ComponentFramework.Factories.AdjustmentCalculationContext{TADefinition,TFeature})"/>.
    /// </summary>
    public record AdvancedEnvironmentClassificationFactoryOptions
    {
        /// <summary>
        /// If this option has been set, Electro-Acoustic Model's
        /// (<see cref="PRINOZO.EnvironmentClassification.EnvironmentClassification.ElectroAcousticModels"/>) expansion rule
        /// will be included in the resulting <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/>.
        /// </summary>
        public bool IsElectroAcousticModelSupported { get; init; }

        /// <summary>
        /// If this option has been set, the resulting <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> will
        /// contain the <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule{TADefinition,TFeature}.GlobalAdjustments"/>
        /// for adjustments.
        /// </summary>
        public bool CreateGlobalAdjustments { get; init; }

        /// <summary>
        /// If this option has been set, the resulting <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> will
        /// contain the <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule{TADefinition,TFeature}.IsTransientNoiseReductionLevelAdjustment"/>
        /// for adjustments.
        /// </summary>
        public bool CreateTransientNoiseReductionLevelAdjustment { get; init; }

        /// <summary>
        /// If this option has been set, the resulting <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> will
        /// contain the <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule{TADefinition,TFeature}.IsBinauralSpeechInNoiseGainReductionEnabledAdjustment"/>
        /// for adjustments.
        /// </summary>
        public bool CreateIsBinauralSpeechInNoiseGainReductionEnabledAdjustment { get; init; }

        /// <summary>
        /// If this option has been set, the resulting <see cref="PRINOZO.VirtualFitting.Expansion.FittingExpansion"/> will
        /// contain the <see cref="PRINOZO.VirtualFitting.ComponentFramework.ARule{TADefinition,TFeature}.MusicAdaptationStrengthAdjustment"/>
        /// for adjustments.
        /// </summary>
        public bool CreateMusicAdaptationStrengthAdjustment { get; init; }
    }
}
