using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareControl
{
    /// <summary>
    /// Factory to create <see cref="IFirmwareControl"/>
    /// </summary>
    public interface IFirmwareControlFactory
    {
        /// <summary>
        /// Creates the firmware control completely initialized for the given device where the firmware description and model is activated.
        /// </summary>
        /// <param name="protocol">defines the communication interface</param>
        /// <param name="serializationMode">defines the serialization of a parameter value with it's necessary meta data</param>
        /// <param name="enableHighSpeedModeIfAvailable">if wanted activate high speed, if available</param>
        /// <param name="fittingSessionType">maybe an specialized fitting session</param>
        /// <param name="parameterAccessFactory">the ability to process device parameter</param>
        /// <param name="writableDataPath">the path where nds/met files can be written.</param>
        /// <param name="logger">if wanted <see cref="Logger"/></param>
        /// <param name="commandProvider">strategy to use for service discovery. If not changed use the default command discovery mechanism.</param>
        /// <param name="dataAccess">if wanted a repository that is orthogonal to the control itself</param>
        /// <param name="assemblyDirectory">the directory of the binaries - does not need to be specified on .net core (will use NETStandard.Library)</param>
        /// <param name="isUsedForManufacturing">As long as Service doesn't separate between platform specific translators, telling the firmware control if it's used for manufacturing is required</param>
        /// <param name="parameterNameConflictResolver">As long as the device has short names that could be multiple resolved, this is necessary to identify used parameters</param>
        /// <param name="directoryService">a class that represents the user directory, where local settings should be able to be stored</param>
        /// <returns>A ready to use <see cref="IFirmwareControl"/></returns>
        Task<IFirmwareControl> CreateFirmwareControlForSsiAsync(IProtocol protocol,
                                       IFirmwareMetadataProvider ssiFirmwareMetadataProvider,
                                       ParameterSerializerFactory serializationMode,
                                       bool enableHighSpeedModeIfAvailable,
                                       FittingSessionType? fittingSessionType,
                                       IParameterAccessFactory parameterAccessFactory,
                                       IWritableDataPath writableDataPath,
                                       Logger logger = null,
                                       CommandDiscoveryMechanism commandProvider = null,
                                       RepositoryContainer dataAccess = null,
                                       string assemblyDirectory = null,
                                       ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>
                                           translatorFactoryDiscoveryMechanism = null,
                                       ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>
                                           structureTranslatorFactoryDiscoveryMechanism = null,
                                       bool isUsedForManufacturing = false,
                                       IParameterNameConflictResolver parameterNameConflictResolver = null,
                                       Func<IParameterDefinitionStorage, IParameterDefinitionStorage> parameterDefinitionTransformFunc = null,
                                       IDirectoryService directoryService = null);

        /// <summary>
        /// Creates the firmware control completely initialized for the given device where the firmware description and model is activated.
        /// </summary>
        /// <param name="protocol">defines the communication interface</param>
        /// <param name="serializationMode">defines the serialization of a parameter value with it's necessary meta data</param>
        /// <param name="enableHighSpeedModeIfAvailable">if wanted activate high speed, if available</param>
        /// <param name="fittingSessionType">maybe an specialized fitting session</param>
        /// <param name="piccoloParameterAccessFactory">the ability to parse device parameter, from the device specification and access the parameter meta data</param>
        /// <param name="writableDataPath">the path where nds/met/configversions files can be written.</param>
        /// <param name="commonDataPath">the path under which programData resources can be read.</param>
        /// <param name="piccoloFirmwareMetadataProvider">the path definition provider for configversions and according metric resources as fallback was toolboxes.</param>
        /// <param name="logger">if wanted <see cref="Logger"/></param>
        /// <param name="commandProvider">strategy to use for service discovery. If not changed use the default command discovery mechanism.</param>
        /// <param name="dataAccess">if wanted a repository that is orthogonal to the control itself</param>
        /// <param name="assemblyDirectory">the directory of the binaries - does not need to be specified on .net core (will use NETStandard.Library)</param>
        /// <param name="isUsedForManufacturing">As long as Service doesn't separate between platform specific translators, telling the firmware control if it's used for manufacturing is required</param>
        /// <param name="parameterNameConflictResolver">As long as the device has short names that could be multiple resolved, this is necessary to identify used parameters</param>
        /// <param name="directoryService">a class that represents the user directory, where local settings should be able to be stored</param>
        /// <param name="enableCompressedCommunication">not all firmware supports compressions</param>
        /// <returns>A ready to use <see cref="IFirmwareControl"/></returns>
        Task<IFirmwareControl> CreateFirmwareControlAsync(IProtocol protocol,
                                                ParameterSerializerFactory serializationMode,
                                                bool enableHighSpeedModeIfAvailable,
                                                FittingSessionType? fittingSessionType,
                                                ILogicalParameterAccessFactory piccoloParameterAccessFactory,
                                                IWritableDataPath writableDataPath,
                                                ICommonDataPath commonDataPath,
                                                ILogicalFirmwareMetadataProvider piccoloFirmwareMetadataProvider = null,
                                                Logger logger = null,
                                                CommandDiscoveryMechanism commandProvider = null,
                                                RepositoryContainer dataAccess = null,
                                                string assemblyDirectory = null,
                                                ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>
                                                    translatorFactoryDiscoveryMechanism = null,
                                                ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>
                                                    structureTranslatorFactoryDiscoveryMechanism = null,
                                                bool isUsedForManufacturing = false,
                                                IParameterNameConflictResolver parameterNameConflictResolver = null,
                                                Func<IParameterDefinitionStorage, IParameterDefinitionStorage> parameterDefinitionTransformFunc
                                                    = null,
                                                IDirectoryService directoryService = null, bool enableCompressedCommunication = true);
    }

    /// <summary>
    /// A firmware control is the interface to the firmware control toolbox.
    /// </summary>
    public interface IFirmwareControl: IComponentContainer, IDisposable
    {
        /// <summary>
        /// The protocol that is planned to initialize the control
        /// </summary>
        IProtocol Protocol { get; }

        /// <summary>
        /// The piccolo protocol is set for piccolo dependent device only. Otherwise <code>null</code>
        /// </summary>
        IPiccoloProtocol Piccolo { get; }
        /// <summary>
        /// Will activate the model and append additional model dependent commands, if a 2D Model is given. <code>SubModelCode.Invalid</code> is not supported any more.
        /// </summary>
        /// <remarks>If the landscape imitation algorithm is activate it will detect a switch automatically; don't call custom commands to handle a model switch.</remarks>
        /// <param name="eaModel">the model which specifies the new models target gain
        /// features. The processing is direction. For ALG fitting, please use a model with 37 frequencies</param>
        /// <param name="modelDependentComponentDiscoveryMechanism">identifies the components depending on the current model</param>
        void SetModelAndAppendModelDependentComponents(IElectroAcousticModel eaModel, ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null);
    }

    /// <summary>
    /// It defines the relevant firmware control commands concrete error handling wrt. queued commands.
    /// </summary>
    public enum TaskErrorBehavior
    {
        /// <summary>
        /// Declaration order gives the values 0, 1 and 2. Inserting or reordering members changes
        /// any stored or serialized values.
        /// </summary>
        Continue,
        CancelPendingTasks,
        PausePendingTasks,
    }
}
