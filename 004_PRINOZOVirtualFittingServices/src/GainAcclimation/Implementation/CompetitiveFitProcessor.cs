/*
 * Switches the star-normal preset between an Elroto-based target and the preset's own fitting
 * formula. Both directions generate a target for the chosen formula and match the preset's
 * response to it monaurally. If target generation fails, nothing is changed.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.VirtualFitting.Services.TargetMatch;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    /// <summary>
    /// Handles the competitive fit processing
    /// </summary>
    public class CompetitiveFitProcessor : ICompetitiveFitProcessor
    {
        #region Dependencies

        /// <summary>
        /// Both services are injected after construction, while the two features come through the
        /// constructor.
        /// </summary>
        [NeedsDependency]
        private ITargetGenerationService _targetGenerationService;

        [NeedsDependency]
        private ITargetMatchService _targetMatchService;

        private IEnvironmentsFeature _environmentsFeature;
        private IFittingConfigurationFeature _fittingConfigurationFeature;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CompetitiveFitProcessor"/> class.
        /// </summary>
        /// <param name="environments">Environment Feature.</param>
        /// <param name="fittingConfiguration">Fitting Configuration Feature.</param>
        public CompetitiveFitProcessor(IEnvironmentsFeature environments, IFittingConfigurationFeature fittingConfiguration)
        {
            _environmentsFeature = environments.ThrowIfNull("environments");
            _fittingConfigurationFeature = fittingConfiguration.ThrowIfNull("fittingConfiguration");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Triggers prescription to Elroto processing.
        /// </summary>
        public void EnterCompetitiveFit()
        {
            // Entering always targets the Elroto formula, whatever the preset's own formula is.
            var formula = FittingFormulaName.Elroto;

            DoCompetitiveFitProcessing(formula);
        }

        /// <summary>
        /// Leaves competitive fitting and reset prescription to the original.
        /// </summary>
        public void LeaveCompetitiveFit()
        {
            // Reads the formula stored for the star-normal preset, so leaving returns to whatever
            // that preset is configured with.
            int presetIndex = _environmentsFeature.GetStarNormalPresetIndex();
            var originalPrescription = _fittingConfigurationFeature.GetFittingFormulaForPreset(presetIndex);

            DoCompetitiveFitProcessing(originalPrescription);
        }

        #endregion

        #region Private Methods

        private void DoCompetitiveFitProcessing(FittingFormulaName fittingFormula)
        {
            // The preset index is read again on every call, so entering and leaving work on
            // whichever preset is star-normal at that moment.
            var presetIndex = _environmentsFeature.GetStarNormalPresetIndex();
            var target = GetTarget(fittingFormula, presetIndex);

            // A null target means generation threw, and the preset is left unmatched with no error
            // reported.
            if (target == null)
            {
                return;
            }

            // The purpose value asks for a match that keeps the experience level, and the context
            // limits it to one side.
            _targetMatchService.MatchResponseToTarget(presetIndex, target, TargetMatchPurpose.TargetMatchWithoutExperienceLevelReset, TargetMatchContext.Monaural);
        }

        private ITarget GetTarget(FittingFormulaName fittingFormula, int presetIndex)
        {
            // Fixed input levels are sent with every target request, for either formula.
            var inputLevels = new List<int> { 50, 65, 80, 200 };

            try
            {
                // Targets are requested in-situ, in Db50Vsl units, with the Soft stimulus.
                return _targetGenerationService.GenerateTargetForFittingFormula(fittingFormula, presetIndex, inputLevels, CouplerMode.InSitu, LevelUnit.Db50Vsl, InputStimulusType.Soft);
            }
            catch
            {
                // Every exception from target generation becomes null, which
                // DoCompetitiveFitProcessing treats as "do nothing".
                return null;
            }
        }

        #endregion
    }
}
