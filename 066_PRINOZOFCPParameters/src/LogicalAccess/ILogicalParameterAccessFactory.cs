/*
 * Declares the asynchronous creation of a logical parameter access, which returns the access along
 * with its configuration.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Builds the logical parameter access of a device that speaks a logical parameter interface.
    /// </summary>
    public interface ILogicalParameterAccessFactory
    {
        /// <summary>
        /// Besides the protocol, metadata and interface version, callers decide whether to use the
        /// parameter definition cache and compressed communication. They also give an assembly
        /// directory and two discovery mechanisms: one for custom translator factories and one for
        /// parameter renaming translator factories.
        /// </summary>
        Task<ILogicalParameterAccessAndConfiguration> CreateParameterAccessAsync(
            IProtocol protocol,
            ILogicalFirmwareMetadataProvider metadataProvider,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            ICategorizedLogger logger,
            bool useParameterDefinitionCache,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            string assemblyDirectory,
            bool enableCompressedCommunication,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism);
    }
}
