namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    using System.Collections.Generic;
    using System.Linq;
    using Common.ComponentFramework.Data;
    using Common.EAModel;
    using Common.EAModel.AcousticTranslations;
    using Common.Extensions.System;
    using Common.Parameters;
    using VirtualFitting.ComponentFramework.Utils;
    using VirtualFitting.DataAccess;
    using VirtualFitting.Features.AEC;
    using VirtualFitting.Features.AEC.Implementation;
    using VirtualFitting.Features.AcousticOptions;
    using ThreadSafe = Common.Extensions.System.ThreadSafe;

    /// <summary>An implementation of an initial parameter value provider that returns simulated environmental detection parameters</summary>
    public class EnvironmentalDetectionSimulatingInitialParameterValueProvider : IInitialParameterValueProvider
    {
        #region Private member variables

        private readonly IEnvironmentalDetectionParameterValueGenerator _environmentalDetectionParameterValueGenerator;
        private readonly IEnvironmentalDetectionParameterIdentifierProvider _environmentalDetectionParameterIdentifierProvider;
        #endregion

        /// <summary>Initializes a new instance of the <see cref="EnvironmentalDetectionSimulatingInitialParameterValueProvider"/> class.</summary>
        /// <param name="environmentalDetectionParameterValueGenerator">(Optional) The environmental detection parameter value generator. Default is to generate using the global pool of environmental detection presets.</param>
        /// <param name="environmentalDetectionParameterIdentifierProvider">(Optional) The environmental detection parameter identifier provider. Default is to include all environmental detection parameters in the provider.</param>
        public EnvironmentalDetectionSimulatingInitialParameterValueProvider(IEnvironmentalDetectionParameterValueGenerator environmentalDetectionParameterValueGenerator = null, IEnvironmentalDetectionParameterIdentifierProvider environmentalDetectionParameterIdentifierProvider = null)
        {
            // Both may be null; the defaults are created on first use, not here.
            _environmentalDetectionParameterIdentifierProvider = environmentalDetectionParameterIdentifierProvider;
            _environmentalDetectionParameterValueGenerator     = environmentalDetectionParameterValueGenerator;
        }

        /// <summary>
        /// Created lazily and once even under concurrent access; a supplied generator always wins
        /// over the default.
        /// </summary>
        private IEnvironmentalDetectionParameterValueGenerator ParameterValueGenerator => ThreadSafe.LazyInit(ref _parameterValueGenerator, () => _environmentalDetectionParameterValueGenerator ?? new EnvironmentalDetectionParameterValueGenerator());

        private IEnvironmentalDetectionParameterValueGenerator _parameterValueGenerator;

        private IEnvironmentalDetectionParameterIdentifierProvider ParameterIdentifierProvider => ThreadSafe.LazyInit(ref _parameterIdentifierProvider, () => _environmentalDetectionParameterIdentifierProvider ?? new EnvironmentalDetectionParameterIdentifierProvider());

        private IEnvironmentalDetectionParameterIdentifierProvider _parameterIdentifierProvider;

        #region Implementation of IInitialParameterValueProvider

        /// <summary>Gets a dictionary of digital parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            // Only parameters the identifier provider lists as environmental detection are
            // generated; the rest are ignored, so they stay open for later providers in a chain.
            var environmentalDetectionParameterIdentifiers = parameterIdentifiers.Where(parameterIdentifier => ParameterIdentifierProvider.EnvironmentalDetectionParameters.Contains(parameterIdentifier)).ToArray();
            // With nothing to generate, returns empty instead of calling the generator, which also
            // avoids resolving the repository and acoustic options feature.
            if (environmentalDetectionParameterIdentifiers.Length < 1)
            {
                return new DigitalInstrumentValues();
            }

            // Requires the hearing aid to have an IAcousticOptionsFeature component and an
            // acoustic view conversion repository, as the values depend on fit depth and the
            // electro-acoustic model.
            return ParameterValueGenerator.GenerateParameterValues(environmentalDetectionParameterIdentifiers, virtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer.GetRepository<IAcousticViewConversionDataProvider>(), virtualHearingAid.GetComponent<IAcousticOptionsFeature>().GetFitDepth(), ParameterIdentifierProvider, virtualHearingAid.ElectroAcousticModel, virtualHearingAid.ChannelConfiguration, virtualHearingAid.HearingAidConfiguration);
        }

        /// <summary>Gets a dictionary of modeled parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            // Modeled values are the digital ones converted through the electro-acoustic model, so
            // both paths share one generation.
            return GetInitialDigitalInstrumentValues(virtualHearingAid, parameterIdentifiers, digitalParameterValuesQuantizer).ToModeledValues(virtualHearingAid.ElectroAcousticModel);
        }
        #endregion
    }
}
