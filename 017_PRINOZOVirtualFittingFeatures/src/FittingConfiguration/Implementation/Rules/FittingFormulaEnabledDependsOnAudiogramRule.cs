using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using IAudiogram = PRINOZO.VirtualFitting.ComponentFramework.Data.IAudiogram;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Rules
{
    /// <summary>
    /// Defines logic for enabling and disabling fitting formulas based on the available audiogram.
    /// </summary>
    public class FittingFormulaEnabledDependsOnAudiogramRule
    {
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IPatientInformationFeature _patientInformationFeature;
        private readonly FittingFormulaName[] _audiogramDependentFittingFormulas =
        {
            FittingFormulaName.Dslio5Rule
        };

        /// <summary>
        /// Constructs the fitting formulaa enabled depends on audiogram rule.
        /// </summary>
        public FittingFormulaEnabledDependsOnAudiogramRule(IFittingConfigurationFeature fittingConfigurationFeature,
            IPatientInformationFeature patientInformationFeature)
        {
            _patientInformationFeature =
                patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));
            _fittingConfigurationFeature =
                fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
        }
        /// <summary>
        /// Enables or disables the audiogram-dependent formula positions on the adjustment, based
        /// on the audiogram for the current side. A missing audiogram counts the same as one that
        /// is not valid for the formula.
        /// </summary>
        public void Apply(IAdjustment<FittingFormulaName> affectedAdjustment)
        {
            affectedAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var currentSide = _fittingConfigurationFeature.Side.Position.AsEnum();
            IAudiogram audiogram = _patientInformationFeature.GetAudiogramForSide(currentSide);

            // if there's an audiogram, enable or disable the dependent position, otherwise disable it.
            foreach (FittingFormulaName fittingFormula in _audiogramDependentFittingFormulas)
            {
                var enableAudiogramDependentPosition = audiogram != null && audiogram.IsValidForFittingFormula(fittingFormula);

                if (affectedAdjustment.PositionMap.ContainsPosition(fittingFormula))
                {
                    // if there is an audiogram OR
                    // if there is no audiogram AND the current position is not the specified dependent position - 
                    // then the audiogram dependent fitting formula should be enabled/disabled.
                    if (enableAudiogramDependentPosition || affectedAdjustment.Position != fittingFormula)
                    {
                        // Formulas that are not in the position map are skipped, because the
                        // indexer would otherwise be used on a position that is absent.
                        affectedAdjustment.PositionMap[fittingFormula].Enabled = enableAudiogramDependentPosition;
                    }
                }
            }
        }
    }
}
