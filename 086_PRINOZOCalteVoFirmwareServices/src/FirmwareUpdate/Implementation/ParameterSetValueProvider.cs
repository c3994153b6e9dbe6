using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using JetBrains.Annotations;


using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// Provider for default parameter set values.
    /// </summary>
    public class ParameterSetValueProvider : IParameterSetValueProvider
    {
        /// <summary>
        /// An instance of <see cref="IParameterSetProvider" /> used to get parameter default values.
        /// </summary>
        private readonly IParameterSetProvider _parameterSetProvider;

        /// <summary>
        /// An instance of <see cref="IHearingAidConfiguration" /> used to create default parameter set values for.
        /// </summary>
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>
        /// Initializes a new instance of the<see cref="ParameterSetValueProvider" /> class.
        /// </summary>
        /// <param name="hearingAidConfiguration">An instance of <see cref="IHearingAidConfiguration" />.</param>
        /// <param name="parameterSetProvider">An instance of <see cref="IParameterSetProvider" />.</param>.
        /// <exception cref="ArgumentNullException">
        /// Thrown if hearingAidConfiguration or parameterSetProvider is null.
        /// </exception>
        public ParameterSetValueProvider(
            IHearingAidConfiguration hearingAidConfiguration,
            IParameterSetProvider parameterSetProvider)
        {
            // Both dependencies are required; a null throws ArgumentNullException at construction.
            _parameterSetProvider = parameterSetProvider.ThrowIfNull(nameof(parameterSetProvider));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
        }

        /// <summary>
        /// Gets the Parameter Value Set.
        /// </summary>
        /// <param name="parameters">The required parameters</param>
        /// <param name="targetFirmwareConfigurationVersion">
        /// The <see cref="FirmwareConfigurationVersion" /> that the Parameter
        /// Value Set should be generated for
        /// </param>
        /// <param name="targetElectroAcousticModel">The target EAM</param>
        /// <param name="digitalParameterAccess">The <see cref="IDigitalParameterAccess" /></param>
        /// <returns>A <see cref="DigitalInstrumentValues" /> object.</returns>
        public DigitalInstrumentValues GetDigitalParameterSetValues(
            [NotNull] IEnumerable<ParameterIdentifier> parameters,
            FirmwareConfigurationVersion targetFirmwareConfigurationVersion,
            IElectroAcousticModel targetElectroAcousticModel,
            IDigitalParameterAccess digitalParameterAccess)
        {
            // Defaults for the target firmware configuration version may come back only partly
            // filled.
            var partial = _parameterSetProvider.GetFirmwareUpdateDefaultParameterValues(
                _hearingAidConfiguration,
                targetFirmwareConfigurationVersion);

            // Partial values can only be completed from a device parameter access, so without one
            // this must fail early.
            if (digitalParameterAccess is null
                && partial.PartialInstrumentValues.Any()) // means that this guy doesn't have the 'full set'
            {
                throw new InvalidOperationException(
                    "Partial parameter values with no access to full parameter values to complete the partial values");
            }

            // Merges the partial defaults with the full values available through the access,
            // shaped by the target model.
            var fullDigitalParameterAccess = partial.ToDigitalValues(
                    digitalParameterAccess,
                    targetElectroAcousticModel);

            // Only the requested parameters are returned, not every value the merge produced.
            return CopyParameterDefaults(fullDigitalParameterAccess, parameters);
        }

        /// <summary>
        /// Gets the Parameter Value Set.
        /// </summary>
        /// <param name="parameters">The required parameters (this may be nested)</param>
        /// <param name="targetFirmwareConfigurationVersion">
        /// The <see cref="FirmwareConfigurationVersion" /> that the Parameter
        /// Value Set should be generated for
        /// </param>
        /// <returns>A <see cref="AnchoredInstrumentValues" /> object.</returns>
        public AnchoredInstrumentValues GetAnchoredParameterSetValues(
            IEnumerable<ParameterIdentifier> parameters,
            FirmwareConfigurationVersion targetFirmwareConfigurationVersion)
        {
            var partial = _parameterSetProvider.GetFirmwareUpdateDefaultParameterValues(
                _hearingAidConfiguration,
                targetFirmwareConfigurationVersion);

            // The anchored path has no device access at all, so any partial values make it
            // unusable.
            if (partial.PartialInstrumentValues.Any()) // means that this guy doesn't have the 'full set'
            {
                throw new InvalidOperationException(
                    "Partial parameter values with no access to full parameter values to complete the partial values");
            }

            var anchoredValues = partial.AnchoredInstrumentValues;

            return CopyParameterDefaults(anchoredValues, parameters);
        }

        /// <summary>
        /// Copies the values of the required parameters into a new instance.
        /// </summary>
        /// <typeparam name="T">The type of instrument values</typeparam>
        /// <param name="psmValues">The values to copy from</param>
        /// <param name="parameters">The required parameters</param>
        /// <returns>A new instance holding the required parameters found in <paramref name="psmValues" />.</returns>
        private static T CopyParameterDefaults<T>(T psmValues, IEnumerable<ParameterIdentifier> parameters)
            where T : InstrumentValues, new()
        {
            // Materialised once so a lazy sequence is not enumerated more than needed.
            var needed = parameters.AsCollection();
            var result = new T();
            foreach (var key in needed)
            {
                // Requested parameters missing from the source are skipped silently; the result
                // may hold fewer entries than requested.
                if (psmValues.Contains(key))
                {
                    result[key] = psmValues[key];
                }
            }

            return result;
        }
    }
}
