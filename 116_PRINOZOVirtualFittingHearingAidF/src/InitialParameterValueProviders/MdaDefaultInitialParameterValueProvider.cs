namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    using System.Collections.Generic;
    using System.Linq;
    using Common.ComponentFramework;
    using Common.ComponentFramework.Data;
    using Common.Definition.FirmwareStructures;
    using Common.EAModel.AcousticTranslations;
    using Common.Extensions.System;
    using Common.Logging;
    using Common.Parameters;
    using Common.Parameters.Translators;
    using TeldeLia.Parameters.ManufacturerDataArea;

    /// <summary>An implementation of an initial parameter value provider that returns MDA defaults</summary>
    public class MdaDefaultInitialParameterValueProvider : IInitialParameterValueProvider
    {
        #region Private member variables

        private readonly ICompatibleDefaultMdaValueProvider              _mdaValueProvider;
        private readonly ComponentFactory<InstrumentValueTranslatorCreationContext> _customTranslatorFactory;
        #endregion

        /// <summary>Initializes a new instance of the <see cref="MdaDefaultInitialParameterValueProvider" /> class.</summary>
        /// <param name="mdaValueProvider">The mda value provider.</param>
        /// <param name="customTranslatorFactory">The custom translator factory.</param>
        /// <exception cref="System.ArgumentNullException">Thrown by <code>ObjectExtensions.ThrowIfNull()</code> THis is thrown when any one of the following parameters is <code>null</code><list type="number"><item><description><code>mdaValueProvider</code></description></item><item><description><code>customTranslatorFactory</code></description></item></list></exception>
        public MdaDefaultInitialParameterValueProvider(ICompatibleDefaultMdaValueProvider mdaValueProvider, ComponentFactory<InstrumentValueTranslatorCreationContext> customTranslatorFactory)
        {
            _mdaValueProvider      = mdaValueProvider.ThrowIfNull(nameof(mdaValueProvider));
            _customTranslatorFactory = customTranslatorFactory.ThrowIfNull(nameof(customTranslatorFactory));
        }
        #region Implementation of IInitialParameterValueProvider

        /// <summary>Gets a dictionary of modeled parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            return GetDigitalMdaDefaults(virtualHearingAid, parameterIdentifiers).ToModeledValues(virtualHearingAid.ElectroAcousticModel);
        }

        /// <summary>Gets a dictionary of digital parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            return GetDigitalMdaDefaults(virtualHearingAid, parameterIdentifiers);
        }
        #endregion

        private DigitalInstrumentValues GetDigitalMdaDefaults(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            var logger = virtualHearingAid.VirtualHearingAidCreationData.Logger.BindCategory(this);
            // Defaults for every MDA identity are loaded and only then narrowed to the request,
            // since custom parameters must be deserialised from the full set.
            var mdaDefaults    = _mdaValueProvider.GetDefaultValuesForIdentities(MdaIdentity.All, virtualHearingAid.FirmwareConfigurationVersion, logger);
            // Custom parameters are deserialised before intersecting; intersecting first could
            // drop the raw entries they are built from.
            mdaDefaults = GetOrCreateInstrumentValueTranslator(virtualHearingAid, mdaDefaults, _customTranslatorFactory).DeserializeCustomParameters(mdaDefaults);
            // Requested parameters without an MDA default are left out rather than reported.
            return mdaDefaults.Intersect(parameterIdentifiers);
        }

        private static IInstrumentValueTranslator GetOrCreateInstrumentValueTranslator(IVirtualHearingAid virtualHearingAid, DigitalInstrumentValues mdaDefaults, ComponentFactory<InstrumentValueTranslatorCreationContext> customTranslatorFactory)
        {
            // One translator is cached per firmware configuration version; the mda defaults passed
            // here are used only when the first call for that version creates it.
            var instrumentValueTranslator = virtualHearingAid.VirtualHearingAidCreationData.ApplicationCache.GetCache<FirmwareConfigurationVersion, IInstrumentValueTranslator>(nameof(MdaDefaultInitialParameterValueProvider))
                                                             .AddOrGetExisting(virtualHearingAid.FirmwareConfigurationVersion, () => CreateInstrumentValueTranslator(virtualHearingAid, mdaDefaults, customTranslatorFactory));

            return instrumentValueTranslator;
        }

        private static IInstrumentValueTranslator CreateInstrumentValueTranslator(IVirtualHearingAid virtualHearingAid, DigitalInstrumentValues mdaDefaults, ComponentFactory<InstrumentValueTranslatorCreationContext> customTranslatorFactory)
        {
            var customTranslatorDiscoveryContext       = new CustomTranslatorDiscoveryContext(virtualHearingAid, mdaDefaults, virtualHearingAid.FirmwareConfigurationVersion);
            // The renaming translator behaves differently on the Piccolo platform, decided from
            // the firmware platform.
            var parameterRenamingTranslatorDiscoveryContext = new ParameterRenamingTranslatorDiscoveryContext(mdaDefaults, virtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo());
            var instrumentValueTranslatorCreationContext    = new InstrumentValueTranslatorCreationContext(customTranslatorDiscoveryContext, parameterRenamingTranslatorDiscoveryContext);
            // The cast throws InvalidCastException if the factory produces a component that is not
            // an IInstrumentValueTranslator.
            return (IInstrumentValueTranslator)customTranslatorFactory.CreateComponent(instrumentValueTranslatorCreationContext);
        }
    }
}
