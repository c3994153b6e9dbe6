/*
 * Supplies gain-acclimation offsets on the Broadband24 grid by scaling a generated target. For an
 * allowed experience level, it finds the star normal preset and asks the target generation service
 * for an output target at input level 65 in DbSplI units in Open1cc coupler mode. It takes the
 * Level3 broadband output spectrum, multiplies it by a coefficient for the level, and adapts the
 * result to Broadband24. If target generation throws, GetOffset returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    public class TargetBasedTwentyFourChannelOffsetProvider : IGainAcclimationOffsetProvider
    {
        /// <summary>
        /// The class never assigns this field and marks it NeedsDependency. The null-conditional
        /// call below leaves the target null when the field is unset.
        /// </summary>
        [NeedsDependency]
        private readonly ITargetGenerationService _targetGenerationService;

        private IEnvironmentsFeature _environments;

        public SpectrumDefinition SpectrumDefinition => PRINOZO.Common.ComponentFramework.Data.SpectrumDefinition.Broadband24;

        /// <summary>
        /// Only these four levels are accepted; any other GainExperience value makes GetOffset
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private List<GainExperience> _allowedLevels = new List<GainExperience>()
        {
            GainExperience.Novice,
            GainExperience.Familiar,
            GainExperience.Experienced,
            GainExperience.ExtraGain
        };

        public TargetBasedTwentyFourChannelOffsetProvider(IEnvironmentsFeature environments)
        {
            _environments = environments.ThrowIfNull(nameof(environments));
        }

        public Spectrum GetOffset(GainExperience experienceLevel)
        {
            if (!_allowedLevels.Contains(experienceLevel))
            {
                // Gain Experience level not allowed. Throw exception
                throw new ArgumentOutOfRangeException(nameof(experienceLevel));
            }

            // Valid gain level
            var preset = _environments.GetStarNormalPresetIndex();

            // Adaptation runs only on success; on failure the out value is null and is returned as
            // is.
            if (TryGetExperienceLevelSpectrum(preset, experienceLevel, out var Spectrum))
            {
                Spectrum = Spectrum.AdaptTo(SpectrumDefinition);
            }

            return Spectrum;
        }

        private bool TryGetExperienceLevelSpectrum(int preset, GainExperience experienceLevel, out Spectrum Spectrum)
        {
            // Get the moderate level target spectrum. This target spectrum is the basis for subsequent gain experience level calculations. 
            if (!TryGetModerateTargetSpectrum(preset, out Spectrum spectrum))
            {
                Spectrum = null;
                return false;
            }

            // The moderate target is scaled by the level's coefficient, so Experienced leaves it
            // unchanged at 1 while Novice applies 0.75.
            var scalingCoefficient = GetScalingCoefficient(experienceLevel);

            // Use the same spectrum offsets, regardless of input level category or couple type, to achieve the relative gain for the experience level setting.
            spectrum *= scalingCoefficient;

            Spectrum = spectrum;
            return true;
        }

        private bool TryGetModerateTargetSpectrum(int preset, out Spectrum spectrum)
        {
            ITarget target;

            // Only the generation call is guarded; any exception it throws becomes a false result
            // with a null spectrum.
            try
            {
                target = _targetGenerationService?.GenerateTarget(
                    inputStimulusType: InputStimulusType.OutputTarget,
                    presetIndex: preset,
                    couplerMode: CouplerMode.Open1cc,
                    inputLevels: new[] { 65 },
                    levelUnit: LevelUnit.DbSplI,
                    environmentOverride: null);
            }
            catch
            {
                spectrum = null;
                return false;
            }

            // The Level3 category's broadband output spectrum serves as the moderate base that the
            // caller scales.
            var targetSpectrum = target[InputLevelCategory.Level3].GetOutputSpectrum(Bandwidth.Broadband);
            spectrum = targetSpectrum;
            return true;
        }

        /// <summary>
        /// Novice gives 0.75, Familiar 0.85 and ExtraGain 1.1. Experienced and every other value
        /// fall through to 1.
        /// </summary>
        internal static double GetScalingCoefficient(GainExperience experienceLevel)
        {
            if (experienceLevel == GainExperience.Novice)
                return 0.75;
            if (experienceLevel == GainExperience.Familiar)
                return 0.85;
            if (experienceLevel == GainExperience.ExtraGain)
                return 1.1;

            return 1;
        }
    }
}
