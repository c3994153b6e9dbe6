/*
 * Declares how a fitting session is saved to a stream and restored as a marketed hearing aid
 * controller. Deserializing needs the virtual hearing aid factory, patient data, target
 * preferences and common data path. Logging, serializer, service discovery, firmware metadata,
 * directory, quantizable parameters and controller factory can each be overridden, and they
 * default to null.
 */
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Writes a fitting session to a stream and reads it back as a marketed hearing aid controller.
    /// </summary>
    public interface ISessionSerializer
    {
        /// <summary>
        /// Writes the given controller to the target stream.
        /// </summary>
        void Serialize(IMarketedHearingAidController marketedHearingAidControllerToSerialize, Stream target);

        /// <summary>
        /// Reads the source stream. Optional dependencies left null are passed as null.
        /// </summary>
        IMarketedHearingAidController Deserialize(Stream source,
            IVirtualHearingAidFactory virtualHearingAidFactory, IPatientData patientData,
            ITargetPreferences targetPreferences, ICommonDataPath commonDataPath,
            Logger logger = null, ISerializer<IVirtualHearingAid> serializerOverride = null,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
            IDirectoryService directoryService = null,
            IQuantizableParametersProvider quantizableParametersProvider = null,
            IHearingAidControllerFactory hearingAidControllerFactoryOverride = null);
    }
}
