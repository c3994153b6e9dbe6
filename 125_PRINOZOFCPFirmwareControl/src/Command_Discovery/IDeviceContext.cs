using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    /// <summary>
    /// Given to each DeviceComponentFactory to decide whether it supports the device and to create
    /// its component.
    /// </summary>
    public interface IDeviceContext
    {
        /// <summary>
        /// Flag if the device context is for a device supporting the piccolo protocol
        /// </summary>
        bool IsPiccolo { get; }
        /// <summary>
        /// For Piccolo contexts DeviceContext stores an ILogicalParameterAccessAndConfiguration
        /// here. Its configuration also supplies ElementDefinitionStorage.
        /// </summary>
        IParameterAvailabilityProvider AvailableParameters { get; }
        System.Collections.Generic.IEnumerable<int> AvailableMemoryIndices { get; }
        /// <summary>
        /// The platform type defines PLC and interface interpretation and is bounded to the protocol type if there is one.
        /// Specifying the platform leads to a more specialized context of operation
        /// </summary>
        FirmwarePlatform FirmwarePlatform { get; }
        /// <summary>
        /// The protocol to be used. Depends on the given <see cref="FirmwarePlatform"/>
        /// </summary>
        IProtocol FirmwareProtocol { get; }
        /// <summary>
        /// Only set when <see cref="IsPiccolo"/> is <code>false</code>
        /// </summary>
        IFirmwareMetadataProvider SsiMetadataProvider { get; }
        /// <summary>
        /// Only set when <see cref="IsPiccolo"/> is <c><code>true</code></c>
        /// </summary>
        IPiccoloDeviceContext Piccolo { get; }
        /// <summary>
        /// The storage for versioned data
        /// </summary>
        IElementDefinitionStorage ElementDefinitionStorage { get; }
        /// <summary>
        /// The entity used for data access
        /// </summary>
        RepositoryContainer DataAccess { get; }
        /// <summary>
        /// The mode the parameters contained in the firmware configuration are serialized with.
        /// </summary>
        ParameterSerializerFactory SerializationMode { get; }
        /// <summary>
        /// The directory services that allows the application to specify where files should be (originally) written to.
        /// </summary>
        IDirectoryService DirectoryService { get; }
        /// <summary>
        /// Only set when <see cref="IsPiccolo"/> is <c><code>false</code></c>
        /// </summary>
        FirmwareConfigurationVersion SsiFirmwareConfigurationVersion { get; }
        /// <summary>
        /// the logger
        /// </summary>
        Logger Log { get; }
    }
}
