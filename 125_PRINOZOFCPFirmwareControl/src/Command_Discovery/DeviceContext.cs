/*
 * Holds the per-device settings handed to discovered command factories, in one of two shapes
 * chosen by which public constructor runs: an SSI context with a metadata provider and
 * configuration version, or a Piccolo context wrapping logical metadata and a Piccolo view of the
 * protocol. Both public constructors chain to one private constructor that stores the shared
 * values and fills in defaults for the logger, repository container and directory service. Every
 * property is get-only, so a context cannot change after construction, and the members that belong
 * to the other protocol are left unset.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    public class DeviceContext : IDeviceContext
    {
        /// <summary>
        /// Initializes a context for normal communication against the SSI protocol.
        /// </summary>
        public DeviceContext(IProtocol firmwareProtocol,
                                           IParameterAvailabilityProvider availableParameters,
                                           ParameterSerializerFactory serializationMode,
                                           IFirmwareMetadataProvider ssiMetadataProvider,
                                           IEnumerable<int> availableMemoryIndices,
                                           FirmwareConfigurationVersion firmwareConfigurationVersion,
                                           RepositoryContainer dataAccess = null, Logger log = null,
                                           IDirectoryService directoryService = null)
            : this(firmwareProtocol, availableParameters, serializationMode, availableMemoryIndices,
                   firmwareConfigurationVersion.FirmwarePlatform, dataAccess, log, directoryService)
        {
            // FirmwarePlatform was already taken from this configuration version in the chained
            // call, so for SSI contexts the platform and SsiFirmwareConfigurationVersion come from
            // the same object.
            IsPiccolo = false;
            SsiMetadataProvider = ssiMetadataProvider;
            SsiFirmwareConfigurationVersion = firmwareConfigurationVersion;
        }

        /// <summary>
        /// Initializes a context for normal communication against the Piccolo protocol.
        /// </summary>
        public DeviceContext(IProtocol firmwareProtocol,
                                           ILogicalParameterAccessAndConfiguration availableParameters,
                                           ParameterSerializerFactory serializationMode,
                                           ILogicalFirmwareMetadata firmwareMetadata,
                                           ILogicalFirmwareMetadataProvider piccoloMetadataProvider,
                                           IEnumerable<int> availableMemoryIndices, FirmwarePlatform firmwarePlatform,
                                           ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
                                           RepositoryContainer dataAccess = null, Logger log = null,
                                           IDirectoryService directoryService = null)
            : this(firmwareProtocol, availableParameters, serializationMode, availableMemoryIndices, firmwarePlatform, dataAccess, log, directoryService)
        {
            IsPiccolo = true;
            // The Piccolo sub-context gets the Piccolo view of the protocol through
            // AsPiccoloProtocol, while FirmwareProtocol keeps the original IProtocol.
            Piccolo = new PiccoloDeviceContext(firmwareMetadata, piccoloMetadataProvider, firmwareProtocol.AsPiccoloProtocol(), logicalParameterInterfaceVersion);
            // Element definitions are read from the Piccolo parameter configuration, so an SSI
            // context leaves ElementDefinitionStorage null.
            ElementDefinitionStorage = availableParameters.Configuration.ElementDefinitions;
        }

        /// <summary>
        /// Shared initialisation for both protocols. The Piccolo constructor passes its
        /// ILogicalParameterAccessAndConfiguration here as IParameterAvailabilityProvider, so that
        /// type must convert to it for the code to compile.
        /// </summary>
        private DeviceContext(IProtocol firmwareProtocol, IParameterAvailabilityProvider availableParameters,
                              ParameterSerializerFactory serializationMode, IEnumerable<int> availableMemoryIndices,
                              FirmwarePlatform firmwarePlatform, RepositoryContainer dataAccess, Logger log,
                              IDirectoryService directoryService)
        {
            // Log must be assigned before DataAccess, because the default repository container
            // below binds its logger category to this instance.
            Log = log ?? Logger.Common();
            FirmwareProtocol = firmwareProtocol;
            FirmwarePlatform = firmwarePlatform;
            SerializationMode = serializationMode;
            AvailableParameters = availableParameters;
            // The caller's enumerable is stored without materialising it, so a lazy sequence is
            // evaluated again on every enumeration of AvailableMemoryIndices.
            AvailableMemoryIndices = availableMemoryIndices;
            // When no repository container is supplied, a new one is built for this context from
            // an empty object array, with a logger bound to this context.
            DataAccess = dataAccess ??
                         new RepositoryContainer(Array.Empty<object>(),
                                                 Log.BindCategory(this));
            // Without a directory service argument, the context falls back to
            // DirectoryService.Common.
            DirectoryService = directoryService ?? PRINOZO.Common.Serialization.DirectoryService.Common;
        }

        /// <summary>
        /// Flag if the device context is for a device supporting the piccolo protocol
        /// </summary>
        public bool IsPiccolo { get; }

        public IParameterAvailabilityProvider AvailableParameters { get; }
        public IEnumerable<int> AvailableMemoryIndices { get; }
        public FirmwarePlatform FirmwarePlatform { get; }
        public IProtocol FirmwareProtocol { get; }
        /// <summary>
        /// Only set when <see cref="IsPiccolo"/> is <code>false</code>
        /// </summary>
        public IFirmwareMetadataProvider SsiMetadataProvider { get; }
        /// <summary>
        /// Only set when <see cref="IsPiccolo"/> is <c><code>true</code></c>
        /// </summary>
        public IPiccoloDeviceContext Piccolo { get; }
        /// <summary>
        /// Set only by the Piccolo constructor.
        /// </summary>
        public IElementDefinitionStorage ElementDefinitionStorage { get; }
        public RepositoryContainer DataAccess { get; }
        public ParameterSerializerFactory SerializationMode { get; }
        public IDirectoryService DirectoryService { get; }
        /// <summary>
        /// Only set when <see cref="IsPiccolo"/> is <c><code>false</code></c>
        /// </summary>
        public FirmwareConfigurationVersion SsiFirmwareConfigurationVersion { get; }
        public Logger Log { get; }
    }
}
