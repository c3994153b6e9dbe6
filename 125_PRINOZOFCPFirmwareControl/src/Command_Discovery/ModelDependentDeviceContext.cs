/*
 * Carries the subset of device settings that model-dependent components need: protocol, parameter
 * availability, serializer factory, platform, repository container and logger. It can be built
 * directly or, inside this assembly, from an IDeviceContext, whose values are forwarded as they
 * are, so the logger and repository are shared rather than recreated.
 */
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    public class ModelDependentDeviceContext
    {
        public ModelDependentDeviceContext(IProtocol firmwareProtocol, IParameterAvailabilityProvider availableParameters,
                                           ParameterSerializerFactory serializationMode, FirmwarePlatform firmwarePlatform, RepositoryContainer dataAccess = null, Logger log = null)
        {
            FirmwareProtocol = firmwareProtocol;
            FirmwarePlatform = firmwarePlatform;
            SerializationMode = serializationMode;
            AvailableParameters = availableParameters;
            Log = log ?? Logger.Common();
            // An empty repository container is created only when none is given, with a logger
            // bound to this context. Log is assigned first because it is needed here.
            DataAccess = dataAccess ?? new RepositoryContainer(System.Array.Empty<object>(), Log.BindCategory(this));
        }

        /// <summary>
        /// Copies the values through the public constructor, so a null DataAccess or Log on the
        /// source context would still be replaced by the defaults.
        /// </summary>
        internal ModelDependentDeviceContext(IDeviceContext deviceContext)
            : this(deviceContext.FirmwareProtocol, deviceContext.AvailableParameters, deviceContext.SerializationMode, deviceContext.FirmwarePlatform, deviceContext.DataAccess, deviceContext.Log)
        {
        }
        public IParameterAvailabilityProvider AvailableParameters { get; }

        public IProtocol FirmwareProtocol { get; }

        public ParameterSerializerFactory SerializationMode { get; }
        public RepositoryContainer DataAccess { get; }
        public FirmwarePlatform FirmwarePlatform { get; }
        public Logger Log { get; }


    }
}
