/*
 * Turns a legacy XML instrument record into a virtual hearing aid, or into just its marketed
 * configuration key. Each public method parses the string into a LegacySessionInstrumentEntity and
 * stores it in _deserialized. It then calls ExtractMarketingKeyFromDeserialized, which reads that
 * field rather than a parameter, so parsing must come first. The key is found by reading
 * manufacturer-area parameter values as V1 configuration IDs and converting them to V2 data
 * through an instrument configuration repository. CreateVirtualHearingAid then builds quantization
 * access and a start-value provider from the same record's parameters and hands everything to the
 * supplied factory.
 */
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.Common.Parameters.PhysicalDefinitions.Entity;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using System.IO;
using System.Xml.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Parameters.Conversion;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.Logging;
using System;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
    /// <summary>
    /// Root of the legacy record: the XML root element must be named InstrumentSerialization with
    /// an empty namespace, and it carries the serialization data and the builder inputs as child
    /// parts.
    /// </summary>
    [XmlRoot("InstrumentSerialization", Namespace = "", IsNullable = false)]
    [Serializable]
    public class LegacySessionInstrumentEntity
    {
        public LegacySessionInstrumentSerializationDataEntity SerializationData { get; set; }

        public LegacySessionInstrumentBuilderInputsEntity InstrumentBuilderInputs { get; set; }
    }

    [Serializable]
    public class LegacySessionInstrumentBuilderInputsEntity
    {
        /// <summary>
        /// Read from an XML attribute named version on this element, not from a child element.
        /// </summary>
        [XmlAttribute("version")]
        public int Version { get; set; }

        public string ProductFamilyID { get; set; }
    }

    /// <summary>
    /// Converts a legacy instrument serialization into a VirtualHearingAid.
    /// </summary>
    public class LegacyInstrumentConverter : ILegacyInstrumentConverter
    {
        /// <summary>
        /// Not checked in the constructor; passed unchanged to each
        /// LegacySessionInstrumentEntitiesWrapper built here, so a null value shows up only when a
        /// wrapper uses it.
        /// </summary>
        private readonly IParameterConverter _parameterConverter;
        /// <summary>
        /// May be null; passed unchanged to the default metadata provider, the default quantizable
        /// parameter provider and the definition map provider.
        /// </summary>
        private readonly IApplicationCache _applicationCacheOverride;
        private readonly IFirmwareMetadataProvider _firmwareMetadataProvider;
        private readonly IDirectoryService _directoryService;
        private readonly IQuantizableParametersProvider _quantizableParametersProvider;
        private readonly Logger _logger;
        private readonly ParameterSerializerFactory _parameterSerializerFactory;
        private readonly ISerializer<LegacySessionInstrumentEntity> _sessionInstrumentSerializer;
        /// <summary>
        /// Holds the last record parsed by either public method and persists on the instance
        /// between calls; each call overwrites it before ExtractMarketingKeyFromDeserialized reads
        /// it.
        /// </summary>
        private LegacySessionInstrumentEntity _deserialized;
        private string _sessionInstrument;

        /// <summary>
        /// Create.
        /// </summary>
        /// <param name="parameterConverter">Implementation of <see cref="IParameterConverter"/>.</param>
        /// <param name="commonDataPath">see <see cref="ICommonDataPath"/>.</param>
        /// <param name="parameterSerializerFactory">see <see cref="ParameterSerializerFactory"/>. Defaults to <see cref="CompiledParameterSerializerFactory"/>.</param>
        /// <param name="sessionInstrumentSerializerOverride">see <see cref="XmlSerializer{LegacySessionInstrumentEntity}"/>. Reference to Instrument Builder.</param>
        /// <param name="firmwareMetadataProviderOverride">see <see cref="IFirmwareMetadataProvider"/>.</param>
        /// <param name="quantizableParametersProvider">see <see cref="IQuantizableParametersProvider"/>.</param>
        /// <param name="applicationCacheOverride"><see cref="IApplicationCache"/>. Optional.</param>
        /// <param name="directoryService"><see cref="IDirectoryService"/>. Optional.</param>
        /// <param name="logger"><see cref="Logger"/>. Optional.</param>
        public LegacyInstrumentConverter(IParameterConverter parameterConverter, ICommonDataPath commonDataPath,
            ParameterSerializerFactory parameterSerializerFactory = null,
            ISerializer<LegacySessionInstrumentEntity> sessionInstrumentSerializerOverride = null,
            IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
            IQuantizableParametersProvider quantizableParametersProvider = null,
            IApplicationCache applicationCacheOverride = null,
            IDirectoryService directoryService = null,
            Logger logger = null
            )
        {
            // Only commonDataPath is checked for null, and only after the first three fields are
            // set; a null value throws before any default provider is built, and those defaults
            // need it.
            _parameterConverter = parameterConverter;
            _parameterSerializerFactory = parameterSerializerFactory ?? CompiledParameterSerializerFactory.Common;
            _sessionInstrumentSerializer = sessionInstrumentSerializerOverride ?? new XmlSerializer<LegacySessionInstrumentEntity>();
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            _logger = logger ?? Logger.Common();
            _applicationCacheOverride = applicationCacheOverride;
            // With no override, firmware metadata comes from the simulation MDA set, with a logger
            // bound to this class's category. The directoryService argument is used directly
            // because the field is assigned on the next statement.
            _firmwareMetadataProvider = firmwareMetadataProviderOverride
                                        ?? DefaultMdaSet.CreateForSimulation(
                                            commonDataPath,
                                            _logger.BindCategory(typeof(LegacyInstrumentConverter)),
                                            _applicationCacheOverride,
                                            directoryService
                                            );
            _directoryService = directoryService;
            // The default quantizable provider gets the unbound logger and null in its fourth
            // slot; its names are later passed to the definition map provider in
            // CreateVirtualHearingAid.
            _quantizableParametersProvider = quantizableParametersProvider
                                             ?? new QuantizableParametersProvider(
                                                 commonDataPath,
                                                 _logger,
                                                 _directoryService,
                                                 null,
                                                 _applicationCacheOverride);
        }

        /// <summary>
        /// Create a virtual hearing aid instance.
        /// </summary>
        /// <param name="serializedInstrument">The legacy instrument serialization. Required.</param>
        /// <param name="virtualHearingAidFactory">The Virtual Hearing Aid Factory. Required.</param>
        /// <param name="patientData">IPatientData Required.</param>
        /// <param name="targetPreferences">ITargetPreferences Required.</param>
        /// <param name="fallbackParameterValueProvider">Optional.</param>
        /// <returns><see cref="IVirtualHearingAid"/>.</returns>
        public IVirtualHearingAid CreateVirtualHearingAid(string serializedInstrument,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData, ITargetPreferences targetPreferences,
            IInitialParameterValueProvider fallbackParameterValueProvider = null)
        {
            // The factory is checked first and the string second, so a null factory is reported
            // even when the string is also bad; nothing is parsed until both pass.
            virtualHearingAidFactory.ThrowIfNull("virtualHearingAidFactory");

            _sessionInstrument = serializedInstrument.ThrowIfNullOrWhiteSpace("serializedInstrument");

            // Stores the parsed record in the shared field; the key lookup that follows reads that
            // field, so this must run first. The factory's DataAccess serves as the repository
            // container for that lookup.
            _deserialized = _sessionInstrumentSerializer.DeserializeFromString(_sessionInstrument);

            // Get marking key
            IHearingAidConfigurationKey key = ExtractMarketingKeyFromDeserialized(virtualHearingAidFactory.DataAccess);

            // parameters
            var entitiesWrapper = new LegacySessionInstrumentEntitiesWrapper(_deserialized, _parameterConverter);

            // Quantization access is built from a definition map over the quantizable parameter
            // names and tied to the configuration version found in the legacy record, under the
            // use case name ParameterQuantizer.
            var parameterPropertyAndQuantizationAccess = new ParameterPropertyAndQuantizationAccess(
                new SpecifiedParameterDefinitionMapProvider(_firmwareMetadataProvider, _quantizableParametersProvider.GetQuantizableParameterNames(),
                    null, _applicationCacheOverride, null, _logger),
                entitiesWrapper.ConfigurationVersion,
                useCaseName: "ParameterQuantizer",
                logger: _logger,
                firmwareMetadataProvider: _firmwareMetadataProvider);

            // Start values are taken from all parameter values in the record, read through a
            // second wrapper built over the same parsed record.
            IInitialParameterValueProvider virtualHearingAidInitialParameterValueProvider =
                new SimulationSpecifiedValueInitialParameterValueProvider(
                    entitiesWrapper.AllParameterValues);
            // With a fallback, both providers are combined, the record's values listed first and
            // the fallback second; without one, only the record's values are used.
            if (fallbackParameterValueProvider != null)
            {
                virtualHearingAidInitialParameterValueProvider = new CompositeInitialParameterValueProvider(
                    virtualHearingAidInitialParameterValueProvider,
                    fallbackParameterValueProvider);
            }

            // instance
            return virtualHearingAidFactory.CreateVirtualHearingAid(key,
                    entitiesWrapper.ConfigurationVersion,
                    null,
                    virtualHearingAidInitialParameterValueProvider,
                    parameterPropertyAndQuantizationAccess,
                    patientData,
                    targetPreferences);

        }

        //LegacySessionInstrument biz logic
        public IMarketedHearingAidConfigurationKey DeserializeMarketedHearingAidConfigurationKey(
            RepositoryContainer repositoryContainer, string serializedInstrument)
        {
            // Guards with ThrowIfNullOrEmpty before parsing, where CreateVirtualHearingAid guards
            // with ThrowIfNullOrWhiteSpace.
            _sessionInstrument = serializedInstrument.ThrowIfNullOrEmpty("serializedInstrument");
            // The string passed in is always parsed, replacing any record cached by an earlier
            // call, so the key comes from the instrument supplied here.
            _deserialized = _sessionInstrumentSerializer.DeserializeFromString(_sessionInstrument);
            // The container is passed through as given; a null container is reported by the helper
            // as an InvalidOperationException.
            return ExtractMarketingKeyFromDeserialized(repositoryContainer);
        }

        private IMarketedHearingAidConfigurationKey ExtractMarketingKeyFromDeserialized(RepositoryContainer repositoryContainer)
        {
            var entitiesWrapper = new LegacySessionInstrumentEntitiesWrapper(_deserialized, _parameterConverter);
            // A record with no CROS type yields the enum's default value instead of failing.
            CrosDeviceType crosDeviceType = entitiesWrapper.AudiologyIdentityValues.GetCrosDeviceType().GetValueOrDefault();
            // The manufacturer-area parameter values are mapped onto a
            // HearingAidConfigurationV1Serialization, which supplies the six V1 IDs used below.
            var hearingAidConfigurationIdsProvider =
                _parameterSerializerFactory.DeserializeFromParameters<
                    HearingAidConfigurationV1Serialization>(
                    entitiesWrapper.MdaParameterValues);
            // The null-conditional call folds a null container and a missing repository into the
            // single check on the next line.
            var instrumentConfig = repositoryContainer?.GetRepository<IInstrumentConfigurationProvider>();
            if (instrumentConfig == null) throw new InvalidOperationException(FormattableString.Invariant($"The repositoryContainer provided is null or does not contain an {nameof(IInstrumentConfigurationProvider)} instance."));
            // Each V1 ID is cast to int and passed in this order: product family, style, matrix
            // output, matrix gain, circuit feature package, product line include.
            HearingAidConfigurationV2Data hac = instrumentConfig.ConvertV1ConfigurationValuesIntoV2Values((int)hearingAidConfigurationIdsProvider.ProductFamilyID,
                (int)hearingAidConfigurationIdsProvider.StyleID, (int)hearingAidConfigurationIdsProvider.MatrixOutput, 
                (int)hearingAidConfigurationIdsProvider.MatrixGain, (int)hearingAidConfigurationIdsProvider.CircuitFeaturePackageID,(int)hearingAidConfigurationIdsProvider.ProductLineIncludeID);
            // A null result means no V2 configuration matches; the message lists the product
            // family, style, matrix output and gain, and circuit feature package IDs.
            if (hac == null)
                throw new InvalidDataException(
                    $"Cannot find HearingAidConfiguration with IDs of: (ProductFamilyID): {hearingAidConfigurationIdsProvider.ProductFamilyID}, " +
                    $"(StyleID): {hearingAidConfigurationIdsProvider.StyleID}, (MatrixOutput/Gain): {hearingAidConfigurationIdsProvider.MatrixOutput}/{hearingAidConfigurationIdsProvider.MatrixGain}, " +
                    $"(CircuitFeaturePackageID): {hearingAidConfigurationIdsProvider.CircuitFeaturePackageID}");
            // Legacy records carry no side, so the key is always created with Side.Unknown.
            return new MarketedHearingAidConfigurationKey(hac.CatalogId, hac.MasterMarketingLineId,
                hac.HearingAidConfigurationId, crosDeviceType, Side.Unknown);
        }
    }
}
