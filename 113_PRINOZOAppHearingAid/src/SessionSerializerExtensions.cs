using System.IO;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Extension methods for string representation of FittingSession
    /// </summary>
    public static class SessionSerializerExtensions
    {
        /// <summary>
        /// Serializes a hearing aid controller to its string representation.
        /// </summary>
        /// <param name="cloudSessionSerializer">A <see cref="ISessionSerializer"/> to use for serialization.</param>
        /// <param name="marketedHearingAidControllerToSerialize"><see cref="IMarketedHearingAidController" /> to serialize.</param>
        /// <returns>The string representation of the serialized hearing aid controller object.</returns>
        public static string SerializeToString(this ISessionSerializer cloudSessionSerializer,
            IMarketedHearingAidController marketedHearingAidControllerToSerialize)
        {
            // Writes the session into memory first so it can be returned as a single string.
            using (var outputStream = new MemoryStream())
            {
                cloudSessionSerializer.Serialize(marketedHearingAidControllerToSerialize, outputStream);
                // Serialize leaves the stream position at the end. The stream is rewound before
                // its bytes are decoded as UTF-8, the inverse of the encoding used in
                // DeserializeFromString.
                return outputStream.ResetPosition().Utf8ToString();
            }
        }

        /// <summary>
        /// Deserializes a hearing aid controller from its string representation.
        /// </summary>
        /// <param name="SessionSerializer">A <see cref="ISessionSerializer"/> to use for deserialization.</param>
        /// <param name="serializedMarketedHearingAidController"> The string representation of the serialized hearing aid controller</param>
        /// <param name="virtualHearingAidFactory">Factory for producing virtual hearing aid objects as need by serialization strategy</param>
        /// <param name="patientData">patient data</param>
        /// <param name="targetPreferences">target preferences.</param>
        /// <param name="commonDataPath">Resolves data paths to things like FDL / FCP files.</param>
        /// <param name="logger">logger</param>
        /// <param name="serializerOverride">virtual hearing aid serializer override.</param>
        /// <param name="fittingServiceDiscoveryMechanism">fitting services discovery mechanism</param>
        /// <param name="firmwareMetadataProviderOverride">firmware metadata provider</param>
        /// <param name="directoryService">directory service</param>
        /// <param name="quantizableParametersProvider">quantizable parameters provider</param>
        /// <returns><see cref="IMarketedHearingAidController"/> deserialized from the string representation.</returns>
        public static IMarketedHearingAidController DeserializeFromString(this ISessionSerializer SessionSerializer,
            string serializedMarketedHearingAidController,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            ICommonDataPath commonDataPath,
            Logger logger = null, ISerializer<IVirtualHearingAid> serializerOverride = null,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
            IDirectoryService directoryService = null,
            IQuantizableParametersProvider quantizableParametersProvider = null)
        {
            // The string is encoded back to UTF-8 bytes, matching how SerializeToString decoded
            // them. The stream is disposed once Deserialize returns.
            using (var inputStream = new MemoryStream(serializedMarketedHearingAidController.GetUtf8Bytes(true)))
            {
                // The stream is only read inside Deserialize, which passes byte arrays rather than
                // the stream to the controller factory. Disposing it afterwards therefore does not
                // affect the returned controller.
                return SessionSerializer.Deserialize(inputStream, virtualHearingAidFactory, patientData, targetPreferences, commonDataPath, logger, serializerOverride,
                    fittingServiceDiscoveryMechanism, firmwareMetadataProviderOverride, directoryService, quantizableParametersProvider);
            }
        }
    }
}
