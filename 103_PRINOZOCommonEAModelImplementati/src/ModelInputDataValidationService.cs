using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Application level singleton, not cohesion is a dependency, call into Common during construction
    /// </summary>
    public class ModelInputDataValidationService : IModelDataValidationService
    {
        private static ModelInputDataValidationService _common;
        /// <summary>
        /// There is a single lazily created instance shared by all callers.
        /// </summary>
        public static IModelDataValidationService Common => ThreadSafe.LazyInit(ref _common);

        /// <summary>
        /// Validate the common external spectrum inputs to the ear and hybrid models: MSM, EM, IG, AGC
        /// </summary>
        /// <param name="spectrumToValidate">The data to be validated</param>
        /// <param name="expectedSpectrumDefinition">Expected frequencies in Hz</param>
        /// <param name="modelDataName">Name of the data being validated for error handling purposes</param>
        /// <param name="allowNull">Allows input spectrum to be null, modelling as a flat zero model input spectrum.</param>
        /// <returns>
        /// Returns the given spectrum or in the limit of the given spectrum being null, a zero spectrum of the correct expectedSpectrumDefinition.
        /// </returns>
        /// <exception cref="InvalidOperationException">Validation failure</exception>
        public Spectrum ValidateModeledInputSpectrum(
            Spectrum spectrumToValidate, SpectrumDefinition expectedSpectrumDefinition, string modelDataName, bool allowNull = false)
        {
            // Check null
            if ((spectrumToValidate == null) && allowNull)
            {
                // A null input with allowNull set is modelled as a flat zero spectrum.
                return new Spectrum(expectedSpectrumDefinition);
            }

            if ((spectrumToValidate == null) && !allowNull)
            {
                throw new FormatException($"{modelDataName} data count (NULL) does not match expected ({expectedSpectrumDefinition.Count}) for this model");
            }

            // check data count
            if (spectrumToValidate.Definition.Count != expectedSpectrumDefinition.Count)
            {
                // The count is checked first, so a mismatched length is reported before any
                // frequency comparison.
                throw new FormatException($"{modelDataName} data count ({spectrumToValidate.Definition.Count}) does not match expected ({expectedSpectrumDefinition.Count}) for this model");
            }

            // check frequencies
            if (spectrumToValidate.Definition != expectedSpectrumDefinition)
            {
                // The unexpected and missing frequencies are listed in the message, so the
                // differing bins can be identified.
                var unexpectedFrequencies = spectrumToValidate.Definition.Frequencies.Where(f => !expectedSpectrumDefinition.Frequencies.Contains(f)).ToArray();
                var missingFrequencies =
                    expectedSpectrumDefinition.Frequencies.Where(f => !spectrumToValidate.Definition.Frequencies.Contains(f)).ToArray();

                throw new FormatException($"{modelDataName} data frequencies ({string.Join(",", unexpectedFrequencies)}) do not match expected ({string.Join(",", missingFrequencies)}) for this model");
            }

            // Returning the same instance lets callers validate and assign in a single step.
            return spectrumToValidate;
        }
    }
}
