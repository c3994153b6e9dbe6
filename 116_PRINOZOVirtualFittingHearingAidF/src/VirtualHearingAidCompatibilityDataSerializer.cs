using System.IO;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid.Factory.Sessions;

// ReSharper disable once CheckNamespace
namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    /// <summary>
    /// Serializes <see cref="VirtualHearingAidCompatibilityData"/> by first serializing a
    /// <see cref="VirtualHearingAidCompatibilityDataEntityV2"/> and then crafting a V2
    /// <see cref="VirtualHearingAidCompatibilityData"/> from that instance.
    /// </summary>
    public class VirtualHearingAidCompatibilityDataSerializer :
        ISerializer<IVirtualHearingAidCompatibilityData>
    {
        /// <summary>The legacy serializer for V1 compatibility data.</summary>
        private readonly ISerializer<SerializedVirtualHearingAidV3> _serializerLegacy;

        /// <summary>The serializer for V2 compatibility data.</summary>
        private readonly ISerializer<VirtualHearingAidCompatibilityDataEntityV2> _serializer;

        /// <summary>The virtual hearingAid factory needed to deserialize.</summary>
        private readonly IVirtualHearingAidFactory _virtualHearingAidFactory;

        /// <summary>
        /// The constructor to use for V2 serialization.
        /// </summary>
        /// <param name="serializer">The serializer to use for V2 compatibility data.</param>
        /// <param name="virtualHearingAidFactory">The virtual hearingAid factory needed to deserialize.</param>
        internal VirtualHearingAidCompatibilityDataSerializer(
            ISerializer<VirtualHearingAidCompatibilityDataEntityV2> serializer,
            IVirtualHearingAidFactory virtualHearingAidFactory)
        {
            // Only the V2 serializer is set here and the legacy one stays null. Deserialize picks
            // its branch by testing the legacy field, so an instance made by this constructor
            // always reads V2 entities. The factory is not null-checked, but Deserialize reads
            // DataAccess and ApplicationCache from it.
            _serializer = serializer.ThrowIfNull(nameof(serializer));
            _virtualHearingAidFactory = virtualHearingAidFactory;
        }

        /// <summary>
        /// The constructor to use for V1 serialization.
        /// </summary>
        /// <param name="serializer">The serializer to use for V1 compatibility data.</param>
        /// <param name="virtualHearingAidFactory">The virtual hearingAid factory needed to deserialize.</param>
        internal VirtualHearingAidCompatibilityDataSerializer(
            ISerializer<SerializedVirtualHearingAidV3> serializer,
            IVirtualHearingAidFactory virtualHearingAidFactory)
        {
            // Only the legacy serializer is set here, which leaves _serializer null. Serialize
            // then always throws, so an instance built this way can only read data.
            _serializerLegacy = serializer.ThrowIfNull(nameof(serializer));
            _virtualHearingAidFactory = virtualHearingAidFactory;
        }

        /// <summary>
        /// Creates the serializer for <see cref="VirtualHearingAidCompatibilityData"/> V2.
        /// </summary>
        /// <param name="serializationStrategy">The serialization strategy.</param>
        /// <param name="virtualHearingAidFactory">The virtual hearingAid factory needed for the serializer.</param>
        /// <returns>The real serializer.</returns>
        public static ISerializer<IVirtualHearingAidCompatibilityData> CreateSerializer(
            ISerializationStrategy serializationStrategy,
            IVirtualHearingAidFactory virtualHearingAidFactory)
        {
            // V1 is listed as a known type alongside V2 so the strategy's serializer can handle
            // both entity types. Removing it may stop stored V1 entities from deserializing.
            return new VirtualHearingAidCompatibilityDataSerializer(serializationStrategy.GetSerializer<VirtualHearingAidCompatibilityDataEntityV2>(new[] { typeof(VirtualHearingAidCompatibilityDataEntityV2), typeof(VirtualHearingAidCompatibilityDataEntityV1) }), virtualHearingAidFactory);
        }

        /// <summary>
        /// Creates the serializer for <see cref="VirtualHearingAidCompatibilityData"/> V1.
        /// </summary>
        /// <param name="serializationStrategy">The serialization strategy.</param>
        /// <param name="virtualHearingAidFactory">The virtual hearingAid factory needed for the serializer.</param>
        /// <returns>The real serializer.</returns>
        public static ISerializer<IVirtualHearingAidCompatibilityData> CreateSerializerLegacy(
            ISerializationStrategy serializationStrategy,
            IVirtualHearingAidFactory virtualHearingAidFactory)
        {
#pragma warning disable 618
            // The legacy entity serializer is marked obsolete, so the 618 warning is silenced only
            // around this single call.
            return new VirtualHearingAidCompatibilityDataSerializer(VirtualHearingAidSerializer.GetEntitySerializer(serializationStrategy), virtualHearingAidFactory);
#pragma warning restore 618
        }

        /// <summary>Serializes the given instance to the target output stream.</summary>
        /// <param name="instanceToSerialize">The instance to serialize.</param>
        /// <param name="target">The output stream to serialize the instance to.</param>
        /// <exception cref="System.InvalidOperationException">
        /// The Serialize method is not supported for V1 serializations. If this is a V2 serialization you need to
        /// initialize the class with the other constructor.
        /// </exception>
        public void Serialize(
            IVirtualHearingAidCompatibilityData instanceToSerialize,
            Stream target)
        {
            // A null _serializer means the legacy constructor was used. That path has no V2 entity
            // format to write, so the method refuses before building anything.
            if (_serializer == null)
            {
                throw new System.InvalidOperationException("The Serialize method is not supported for V1 serializations. If this is a V2 serialization you need to initialize the class with the other constructor.");
            }
            // Only these fields are written, and they are what Deserialize needs to rebuild the
            // configuration key, the firmware version, the fit depth and the SCIF flag. A null
            // FitDepth is stored as null rather than as a number.
            var entityToSerialize = new VirtualHearingAidCompatibilityDataEntityV2
            {
                FirmwareConfigurationVersion = instanceToSerialize.FirmwareConfigurationVersion.String,
                CrosDeviceType = instanceToSerialize.HearingAidConfiguration.CrosDeviceType,
                HearingAidConfigurationId =
                    instanceToSerialize.HearingAidConfiguration.HearingAidConfigurationId,
                FitDepth = instanceToSerialize.FitDepth?.ToUnsignedInt(),
                Side = instanceToSerialize.HearingAidConfiguration.Side,
                HardwareParameterSetStyle =
                    instanceToSerialize.HearingAidConfiguration.HardwareParameterSetStyle,
                IsScifAllowed = instanceToSerialize.IsScifAllowed
            };
            _serializer.Serialize(entityToSerialize, target);
        }

        /// <summary>Deserializes the given input stream to a real instance of type T.</summary>
        /// <param name="source">The input stream to deserialize the instance from.</param>
        /// <returns>The deserialized instance.</returns>
        public IVirtualHearingAidCompatibilityData Deserialize(Stream source)
        {
            IHearingAidConfiguration hearingAidConfiguration;
            string firmwareConfigurationVersion;
            FitDepth fitDepth;
            // V1 data has no SCIF flag, so this starts as null and ends up false after
            // GetValueOrDefault below.
            bool? isScifAllowed = null;
            if (_serializerLegacy != null)
            {
                SerializedVirtualHearingAidV3 entityToDeserialize = _serializerLegacy.Deserialize(source);
                // The configuration is rebuilt from the four stored key parts through the shared
                // factory. The data access and cache come from the injected hearing-aid factory,
                // so that factory must not be a Null factory.
                hearingAidConfiguration = HearingAidConfigurationFactory.Common.CreateHearingAidConfiguration(
                    new HearingAidConfigurationKey(entityToDeserialize.HearingAidConfigurationId, entityToDeserialize.CrosDeviceType, entityToDeserialize.Side, entityToDeserialize.HardwareParameterSetStyle), _virtualHearingAidFactory.DataAccess, _virtualHearingAidFactory.ApplicationCache);
                firmwareConfigurationVersion = entityToDeserialize.FirmwareConfigurationVersion;
                // In V1, fit depth is not its own field. It is read from the stored "MDA_FitDepth"
                // parameter, and only when the style is Mds and the parameter is present.
                // Otherwise it stays null, and FromUnsignedInt gets null.
                uint? fitDepthUint = hearingAidConfiguration.Style == Style.Mds
                                     && entityToDeserialize.ParameterValues.Keys.Contains(
                                         new ParameterIdentifier("MDA_FitDepth"))
                                         ? (uint?)entityToDeserialize.ParameterValues[new ParameterIdentifier("MDA_FitDepth")]
                                         : default(uint?);
                fitDepth = FitDepth.FromUnsignedInt(fitDepthUint);
            }
            else
            {
                VirtualHearingAidCompatibilityDataEntityV2 entityToDeserialize = _serializer.Deserialize(source);
                hearingAidConfiguration = HearingAidConfigurationFactory.Common.CreateHearingAidConfiguration(
                    new HearingAidConfigurationKey(entityToDeserialize.HearingAidConfigurationId, entityToDeserialize.CrosDeviceType, entityToDeserialize.Side, entityToDeserialize.HardwareParameterSetStyle), _virtualHearingAidFactory.DataAccess, _virtualHearingAidFactory.ApplicationCache);
                firmwareConfigurationVersion = entityToDeserialize.FirmwareConfigurationVersion;
                // V2 stores fit depth directly as a nullable uint, the form Serialize writes
                // through ToUnsignedInt.
                fitDepth = FitDepth.FromUnsignedInt(entityToDeserialize.FitDepth);
                isScifAllowed = entityToDeserialize.IsScifAllowed;
            }


            // The version string is parsed only here, after both branches have run. A stored
            // string that does not parse fails at this point, not at read time.
            var virtualHearingAidCompatibilityData = new VirtualHearingAidCompatibilityData(
                hearingAidConfiguration,
                FirmwareConfigurationVersion.Parse(firmwareConfigurationVersion),
                fitDepth,
                isScifAllowed.GetValueOrDefault());
            return virtualHearingAidCompatibilityData;
        }
    }
}
