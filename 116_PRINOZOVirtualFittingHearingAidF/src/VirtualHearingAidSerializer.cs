/*
 * Writes a virtual hearing aid to a stream as a SerializedVirtualHearingAidV3 record and rebuilds
 * one from such a record. Static factory methods pick a JSON or XML strategy and supply either a
 * function or one fixed object for parameter quantization access; all of them end in the internal
 * constructor, which rejects null arguments. Serialize copies the key fields, parameter values and
 * optional fitting formula options into the record. Deserialize parses the firmware version and
 * key and enforces extra rules for Piccolo platforms. It then asks the factory for a new instance
 * whose start values combine the stored values with simulation defaults built from
 * GetDefaultMdaValueProvider.
 */
using System;
using System.IO;
using System.Linq;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.HearingAid.Factory.Sessions;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Logging;


namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    /// <summary>
    /// Serializes/Deserializes <see cref="IVirtualHearingAid"/> instances.
    /// </summary>
    public class VirtualHearingAidSerializer : ISerializer<IVirtualHearingAid>
    {
        /// <summary>
        /// Patient data and target preferences are held for the life of the serializer and passed
        /// to every instance Deserialize creates.
        /// </summary>
        private readonly IPatientData _patientData;
        private readonly ITargetPreferences _targetPreferences;
        /// <summary>
        /// Reads and writes the V3 record; every static factory builds it through
        /// GetEntitySerializer.
        /// </summary>
        private readonly ISerializer<SerializedVirtualHearingAidV3> _serializer;
        /// <summary>
        /// Creates instances in Deserialize and supplies DataAccess, CommonDataPath and
        /// DirectoryService for the lookups and default providers.
        /// </summary>
        private readonly IVirtualHearingAidFactory _virtualHearingAidFactory;
        /// <summary>
        /// Called once per Deserialize with the restored key and firmware version; the fixed-object
        /// overloads wrap their object in a function that ignores both.
        /// </summary>
        private readonly Func<IHearingAidConfigurationKey,FirmwareConfigurationVersion,IParameterPropertyAndQuantizationAccess>
            _getParameterPropertyAndQuantizationAccessFunc;

        /// <summary>
        /// Use the JSON serializer.
        /// </summary>
        /// <param name="virtualHearingAidFactory">see <see cref="IVirtualHearingAidFactory"/>. Required.</param>
        /// <param name="getParameterPropertyAndQuantizationAccessFunc">Func of <see cref="IHearingAidConfigurationKey"/>, <see cref="IParameterPropertyAndQuantizationAccess"/>Required.</param>
        /// <param name="patientData">see <see cref="IPatientData"/>. Required.</param>
        /// <param name="targetPreferences">see <see cref="ITargetPreferences"/>. Required.</param>
        /// <returns><see cref="ISerializer{SerializedVirtualHearingAidV3}"/>.</returns>
        public static ISerializer<IVirtualHearingAid> CreateJsonSerializer(
            IVirtualHearingAidFactory virtualHearingAidFactory,
            Func<IHearingAidConfigurationKey, FirmwareConfigurationVersion, IParameterPropertyAndQuantizationAccess> getParameterPropertyAndQuantizationAccessFunc,
            IPatientData patientData,
            ITargetPreferences targetPreferences)
        {
            return CreateSerializer(JsonSerializationStrategy.Common, virtualHearingAidFactory,
                getParameterPropertyAndQuantizationAccessFunc, patientData, targetPreferences);
        }

        /// <summary>
        /// Use the JSON serializer.
        /// </summary>
        /// <param name="virtualHearingAidFactory">see <see cref="IVirtualHearingAidFactory"/>. Required.</param>
        /// <param name="parameterPropertyAndQuantizationAccess">IParameterPropertyAndQuantizationAccess.</param>
        /// <param name="patientData">see <see cref="IPatientData"/>. Required.</param>
        /// <param name="targetPreferences">see <see cref="ITargetPreferences"/>. Required.</param>
        /// <returns><see cref="ISerializer{SerializedVirtualHearingAid3}"/>.</returns>
        public static ISerializer<IVirtualHearingAid> CreateJsonSerializer(
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData, ITargetPreferences targetPreferences)
        {
            return CreateSerializer(JsonSerializationStrategy.Common, virtualHearingAidFactory,
                parameterPropertyAndQuantizationAccess, patientData, targetPreferences);
        }

        /// <summary>
        /// Use the Xml serializer.
        /// </summary>
        /// <param name="virtualHearingAidFactory">see <see cref="IVirtualHearingAidFactory"/>. Required.</param>
        /// <param name="getParameterPropertyAndQuantizationAccessFunc">Func of <see cref="IHearingAidConfigurationKey"/>, <see cref="IParameterPropertyAndQuantizationAccess"/>. Required.</param>
        /// <param name="patientData">see <see cref="IPatientData"/>. Required.</param>
        /// <param name="targetPreferences">see <see cref="ITargetPreferences"/>. Required.</param>
        /// <returns></returns>
        public static ISerializer<IVirtualHearingAid> CreateXmlSerializer(
            IVirtualHearingAidFactory virtualHearingAidFactory,
            Func<IHearingAidConfigurationKey, FirmwareConfigurationVersion, IParameterPropertyAndQuantizationAccess> getParameterPropertyAndQuantizationAccessFunc,
            IPatientData patientData,
            ITargetPreferences targetPreferences)
        {
            return CreateSerializer(XmlSerializationStrategy.Common, virtualHearingAidFactory,
                getParameterPropertyAndQuantizationAccessFunc, patientData, targetPreferences);
        }

        /// <summary>
        /// Use the xml serializer.
        /// </summary>
        /// <param name="virtualHearingAidFactory">see <see cref="IVirtualHearingAidFactory"/>. Required.</param>
        /// <param name="parameterPropertyAndQuantizationAccess"><see cref="IParameterPropertyAndQuantizationAccess"/>.</param>
        /// <param name="patientData">see <see cref="IPatientData"/>. Required.</param>
        /// <param name="targetPreferences">see <see cref="ITargetPreferences"/>. Required.</param>
        /// <returns></returns>
        public static ISerializer<IVirtualHearingAid> CreateXmlSerializer(
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences)
        {
            return CreateSerializer(XmlSerializationStrategy.Common, virtualHearingAidFactory,
                parameterPropertyAndQuantizationAccess, patientData, targetPreferences);
        }

        /// <summary>
        /// Create the Serializer using the provided serialization strategy.
        /// </summary>
        /// <param name="serializationStrategy">see <see cref="ISerializationStrategy"/>.</param>
        /// <param name="virtualHearingAidFactory">see <see cref="IVirtualHearingAidFactory"/>. Required.</param>
        /// <param name="getParameterPropertyAndQuantizationAccessFunc">Func of <see cref="IHearingAidConfigurationKey"/>, <see cref="IParameterPropertyAndQuantizationAccess"/>. Required.</param>
        /// <param name="patientData">see <see cref="IPatientData"/>. Required.</param>
        /// <param name="targetPreferences">see <see cref="ITargetPreferences"/>. Required.</param>
        /// <returns><see cref="ISerializer{SerializedVirtualHearingAid3}"/>.</returns>
        public static ISerializer<IVirtualHearingAid> CreateSerializer(
            ISerializationStrategy serializationStrategy,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            Func<IHearingAidConfigurationKey, FirmwareConfigurationVersion, IParameterPropertyAndQuantizationAccess> getParameterPropertyAndQuantizationAccessFunc,
            IPatientData patientData,
            ITargetPreferences targetPreferences)
        {
            // The strategy is turned into a V3 record serializer before construction; the function
            // is stored as given.
            return new VirtualHearingAidSerializer(GetEntitySerializer(serializationStrategy), virtualHearingAidFactory,
                getParameterPropertyAndQuantizationAccessFunc, patientData, targetPreferences);
        }

        /// <summary>
        /// Create the Serializer using the provided serialization strategy.
        /// </summary>
        /// <param name="serializationStrategy">see <see cref="ISerializationStrategy"/>.</param>
        /// <param name="virtualHearingAidFactory">see <see cref="IVirtualHearingAidFactory"/>. Required.</param>
        /// <param name="parameterPropertyAndQuantizationAccess"><see cref="IParameterPropertyAndQuantizationAccess"/>.</param>
        /// <param name="patientData">see <see cref="IPatientData"/>. Required.</param>
        /// <param name="targetPreferences">see <see cref="ITargetPreferences"/>. Required.</param>
        /// <returns><see cref="ISerializer{SerializedVirtualHearingAid3}"/>.</returns>
        public static ISerializer<IVirtualHearingAid> CreateSerializer(
            ISerializationStrategy serializationStrategy,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences)
        {
            // The fixed object is wrapped in a lambda that ignores the key and firmware version,
            // so every deserialized instance gets the same access object. The lambda itself is not
            // null, so a null access object passes the constructor check and reaches the factory
            // as null at Deserialize.
            return new VirtualHearingAidSerializer(GetEntitySerializer(serializationStrategy), virtualHearingAidFactory,
                (hack, fcv) => parameterPropertyAndQuantizationAccess, 
                patientData, targetPreferences);
        }

        /// <summary>
        /// The result is typed to V3, so Serialize and Deserialize always work with
        /// SerializedVirtualHearingAidV3 objects.
        /// </summary>
        internal static ISerializer<SerializedVirtualHearingAidV3> GetEntitySerializer(
            ISerializationStrategy serializationStrategy)
        {
            // V3, V2 and V1 record types are all given to the strategy as known types for the
            // serializer it returns.
            Type[] knownTypes = {typeof(SerializedVirtualHearingAidV3), typeof(SerializedVirtualHearingAidV2), typeof(SerializedVirtualHearingAidV1)};
            return serializationStrategy.GetSerializer<SerializedVirtualHearingAidV3>(knownTypes);
        }

        internal VirtualHearingAidSerializer(
            ISerializer<SerializedVirtualHearingAidV3> serializer,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            Func<IHearingAidConfigurationKey, FirmwareConfigurationVersion, IParameterPropertyAndQuantizationAccess> getParameterPropertyAndQuantizationAccessFunc,
            IPatientData patientData,
            ITargetPreferences targetPreferences)
        {
            // Each argument is checked here and a null one throws, named after its parameter; the
            // static factories above pass their arguments through unchecked.
            _serializer = serializer.ThrowIfNull("serializer");
            _virtualHearingAidFactory = virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));
            _getParameterPropertyAndQuantizationAccessFunc = getParameterPropertyAndQuantizationAccessFunc
                .ThrowIfNull(nameof(getParameterPropertyAndQuantizationAccessFunc));
            _patientData = patientData.ThrowIfNull(nameof(patientData));
            _targetPreferences = targetPreferences.ThrowIfNull(nameof(targetPreferences));
        }

        /// <summary>
        /// Serialize an instance to a stream.
        /// </summary>
        /// <param name="instanceToSerialize">The item to serialize. Required.</param>
        /// <param name="target">The destination for the serialized output. Required.</param>
        public void Serialize(IVirtualHearingAid instanceToSerialize, Stream target)
        {
            // The record keeps the firmware version as its string form and the configuration ID,
            // CROS type, side and hardware style rather than the key object; Deserialize rebuilds
            // the key from these four values. Parameter values come from
            // SerializationOrchestrator.Serialize called with true and are converted to anchored
            // values. Fitting formula options are written only when the instance has that
            // component; otherwise the field is null.
            var serialized = new SerializedVirtualHearingAidV3
                {
                    CrosDeviceType = instanceToSerialize.GetCrosDeviceType(),
                    FirmwareConfigurationVersion = instanceToSerialize.FirmwareConfigurationVersion.String,
                    HearingAidConfigurationId = instanceToSerialize.HearingAidConfiguration.HearingAidConfigurationId,
                    ParameterValues = instanceToSerialize.SerializationOrchestrator.Serialize(true).ToAnchoredValues(),
                    FittingFormulaOptions = instanceToSerialize.GetComponent<IFittingFormulaOptions>()?.Serialize(),
                    Side = instanceToSerialize.HearingAidConfiguration.Side,
                    HardwareParameterSetStyle = instanceToSerialize.HearingAidConfiguration.HardwareParameterSetStyle
                };
            _serializer.Serialize(serialized, target);
        }

        /// <summary>
        /// Restore an instance from a stream.
        /// </summary>
        /// <param name="source">The source to read from. Required.</param>
        /// <returns>A deserialized instance.</returns>
        public IVirtualHearingAid Deserialize(Stream source)
        {
            // Reads the V3 record; FirmwareConfigurationVersion.Parse then turns the stored string
            // back into a version object, the reverse of the String property used in Serialize.
            var deserialized = _serializer.Deserialize(source);

            FirmwareConfigurationVersion fwVersion = FirmwareConfigurationVersion.Parse(deserialized.FirmwareConfigurationVersion);
            // The key is rebuilt from the four stored values written by Serialize.
            var key = new HearingAidConfigurationKey(deserialized.HearingAidConfigurationId, deserialized.CrosDeviceType, deserialized.Side, deserialized.HardwareParameterSetStyle);
            // For Piccolo platforms, a record with Side.Unknown or without a hardware parameter
            // set style is rejected with an InvalidOperationException before any lookup is made.
            if (fwVersion.FirmwarePlatform.IsPiccolo())
            {
                if (key.Side == Side.Unknown || key.HardwareParameterSetStyle == null)
                    throw new InvalidOperationException("This serialized session is no longer valid because Piccolo products now require Side and HardwareParameterSetStyle to be serialized.");
            }

            // Stays null for other platforms; only Piccolo looks up a logical parameter interface
            // version from the key, firmware version and the factory's DataAccess, and a failed
            // lookup throws InvalidDataException.
            ILogicalParameterInterfaceVersion lpiVersion = null;
            if (fwVersion.FirmwarePlatform.IsPiccolo())
            {
                lpiVersion = key.GetLogicalParameterInterfaceVersionWithFirmwareConfig(fwVersion, _virtualHearingAidFactory.DataAccess);
                if (lpiVersion == null)
                    throw new InvalidDataException($"Cannot find LpiVersion for HearingAidConfiguration ID {key.HearingAidConfigurationId}, FWConfig {fwVersion}");
            }

            // parameters
            var instance = _virtualHearingAidFactory.CreateVirtualHearingAid(
                key,
                fwVersion,
                lpiVersion,
                new CompositeInitialParameterValueProvider(
                    new SimulationSpecifiedValueInitialParameterValueProvider(deserialized.ParameterValues),
                    new SimulationDefaultInitialParameterValueProvider(
                        _virtualHearingAidFactory.DataAccess.GetRepository<IParameterSetProvider>(),
                        GetDefaultMdaValueProvider(),
                        new InstrumentValueTranslatorFactory(),
                        new SimulationIdentityProvider(),
                        fwVersion.FirmwarePlatform.IsPiccolo()
                        )
                    ),
                _getParameterPropertyAndQuantizationAccessFunc(key, fwVersion),
                _patientData,
                _targetPreferences);

            // CBx shim
            var cbx = instance.GetComponent<IFittingFormulaOptions>();
            // An instance without fitting formula options is returned as built, and any stored
            // options are ignored.
            if (cbx == null)
            {
                return instance;
            }
            // Stored options are applied after the factory has built the instance, so they go onto
            // the component the factory created; a null field written by Serialize is passed on as
            // is.
            cbx.Deserialize(deserialized.FittingFormulaOptions);

            return instance;
        }
        /// <summary>
        /// Builds a fresh set of providers on each call, and so on each Deserialize, from the
        /// factory's common data path and directory service.
        /// </summary>
        private ICompatibleDefaultMdaValueProvider GetDefaultMdaValueProvider()
        {
            var commonDataPath = _virtualHearingAidFactory.CommonDataPath;
            var directoryService = _virtualHearingAidFactory.DirectoryService;
            // One MDA block provider is shared by the version provider and the value provider
            // below; its logger is bound to this class's category.
            var mdaBlockProvider = new MdaBlockProvider(commonDataPath, 
                Logger.Common().BindCategory(GetType()), 
                directoryService);
            // Gets null in its second and third slots and is used only by the MDA version
            // provider.
            var firmwareMetadataProvider = new DefaultFirmwareMetadataProvider(commonDataPath,
                null, 
                null,
                directoryService);
            // Parameter names are resolved by a composite of the default resolver and the fully
            // qualified resolver, in that order.
            return
                new SimulationDefaultMdaValueProvider(
                    new SimulationMdaVersionProvider(
                        mdaBlockProvider,
                        commonDataPath,
                        firmwareMetadataProvider,
                        directoryService),
                    mdaBlockProvider,
                    new CompositeParameterNameResolver(
                        new[] {DefaultParameterNameResolver.Common, FullyQualifiedParameterNameResolver.Common}));
        }
    }
}
