/*
 * Carries every setting needed to create a firmware control, in one of two forms: an SSI form and
 * a Piccolo form. Both public constructors chain into a private constructor that stores the shared
 * settings. Each then sets IsPiccolo and its own metadata provider and parameter access factory.
 * The provider and factory of the other form stay null, as does CommonDataPath for SSI.
 * ToFirmwareControl reads IsPiccolo to choose the factory method, forwards the matching
 * properties, and waits synchronously for the resulting firmware control.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareControl
{
    public class FirmwareControlCreationData
    {
        /// <summary>
        /// SSI form: the SSI metadata provider and parameter access factory are stored, while
        /// PiccoloMetadataProvider, PiccoloParameterAccessFactory and CommonDataPath are left null.
        /// </summary>
        public FirmwareControlCreationData(
            Logger logger,
            string assemblyDirectory,
            bool isUsedForManufacturing, // Used in FirmwareControlFactory
            RepositoryContainer dataAccess,
            FittingSessionType? sessionType,
            IWritableDataPath writableDataPath,
            IParameterAccessFactory ssiParameterAccessFactory,
            bool enableHighSpeedModeIfAvailable,
            CommandDiscoveryMechanism commandProvider,
            IFirmwareMetadataProvider ssiMetadataProvider,
            ParameterSerializerFactory serializationMode,
            IParameterNameConflictResolver conflictResolver,
            Func<IParameterDefinitionStorage, IParameterDefinitionStorage> parameterDefinitionTransformFunc,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism,
            IDirectoryService directoryService) : this(logger, assemblyDirectory, isUsedForManufacturing, dataAccess, sessionType, writableDataPath, enableHighSpeedModeIfAvailable, commandProvider,
                serializationMode, conflictResolver, parameterDefinitionTransformFunc, translatorFactoryDiscoveryMechanism, structureTranslatorFactoryDiscoveryMechanism, directoryService)
        {
            // IsPiccolo is the only thing ToFirmwareControl checks to decide which provider and
            // factory properties it reads.
            IsPiccolo = false;
            SsiMetadataProvider = ssiMetadataProvider;
            SsiParameterAccessFactory = ssiParameterAccessFactory;
        }
        /// <summary>
        /// Piccolo form: it also takes a common data path. The Piccolo metadata provider and
        /// logical parameter access factory are stored, while the two SSI properties are left null.
        /// </summary>
        public FirmwareControlCreationData(
            Logger logger,
            string assemblyDirectory,
            bool isUsedForManufacturing, // Used in FirmwareControlFactory
            RepositoryContainer dataAccess,
            FittingSessionType? sessionType,
            IWritableDataPath writableDataPath,
            ICommonDataPath commonDataPath,
            ILogicalParameterAccessFactory piccoloParameterAccessFactory,
            bool enableHighSpeedModeIfAvailable,
            CommandDiscoveryMechanism commandProvider,
            ILogicalFirmwareMetadataProvider piccoloMetadataProvider,
            ParameterSerializerFactory serializationMode,
            IParameterNameConflictResolver conflictResolver,
            Func<IParameterDefinitionStorage, IParameterDefinitionStorage> parameterDefinitionTransformFunc,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism,
            IDirectoryService directoryService) : this(logger, assemblyDirectory, isUsedForManufacturing, dataAccess, sessionType, writableDataPath, enableHighSpeedModeIfAvailable, commandProvider,
                serializationMode, conflictResolver, parameterDefinitionTransformFunc, translatorFactoryDiscoveryMechanism, structureTranslatorFactoryDiscoveryMechanism, directoryService)
        {
            IsPiccolo = true;
            PiccoloMetadataProvider = piccoloMetadataProvider;
            PiccoloParameterAccessFactory = piccoloParameterAccessFactory;
            // CommonDataPath is the one argument passed through ThrowIfNull, with its parameter
            // name. All other arguments, in either form, are stored as given.
            CommonDataPath = commonDataPath.ThrowIfNull(nameof(commonDataPath));
        }

        /// <summary>
        /// Stores the settings both forms share, without checks. It is private, so IsPiccolo and
        /// the form-specific values are always set by one of the public constructors.
        /// </summary>
        private FirmwareControlCreationData(
            Logger logger,
            string assemblyDirectory,
            bool isUsedForManufacturing, // Used in FirmwareControlFactory
            RepositoryContainer dataAccess,
            FittingSessionType? sessionType,
            IWritableDataPath writableDataPath,
            bool enableHighSpeedModeIfAvailable,
            CommandDiscoveryMechanism commandProvider,
            ParameterSerializerFactory serializationMode,
            IParameterNameConflictResolver conflictResolver,
            Func<IParameterDefinitionStorage, IParameterDefinitionStorage> parameterDefinitionTransformFunc,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism,
            IDirectoryService directoryService)
        {
            Logger = logger;
            DataAccess = dataAccess;
            SessionType = sessionType;
            CommandProvider = commandProvider;
            WritableDataPath = writableDataPath;
            ConflictResolver = conflictResolver;
            SerializationMode = serializationMode;
            AssemblyDirectory = assemblyDirectory;
            IsUsedForManufacturing = isUsedForManufacturing;
            EnableHighSpeedModeIfAvailable = enableHighSpeedModeIfAvailable;
            ParameterDefinitionTransformFunc = parameterDefinitionTransformFunc;
            TranslatorFactoryDiscoveryMechanism = translatorFactoryDiscoveryMechanism;
            StructureTranslatorFactoryDiscoveryMechanism = structureTranslatorFactoryDiscoveryMechanism;
            DirectoryService = directoryService;
        }

        /// <summary>
        /// Set only in the public constructors; true means the Piccolo properties are filled and
        /// the SSI ones are null.
        /// </summary>
        public bool IsPiccolo { get; }
        public Logger Logger { get; }
        public string AssemblyDirectory { get; }
        public bool IsUsedForManufacturing { get; }
        public RepositoryContainer DataAccess { get; }
        public FittingSessionType? SessionType { get; }
        public IWritableDataPath WritableDataPath { get; }
        /// <summary>
        /// Non-null only in the Piccolo form, where the constructor checks it; ToFirmwareControl
        /// forwards it only on that branch.
        /// </summary>
        public ICommonDataPath CommonDataPath { get; }
        /// <summary>
        /// Exactly one of this and PiccoloParameterAccessFactory is assigned, depending on the
        /// constructor used.
        /// </summary>
        public IParameterAccessFactory SsiParameterAccessFactory { get; }
        public ILogicalParameterAccessFactory PiccoloParameterAccessFactory { get; }
        public bool EnableHighSpeedModeIfAvailable { get; }
        public CommandDiscoveryMechanism CommandProvider { get; }
        /// <summary>
        /// Exactly one of this and PiccoloMetadataProvider is assigned, depending on the
        /// constructor used.
        /// </summary>
        public IFirmwareMetadataProvider SsiMetadataProvider { get; }
        public ILogicalFirmwareMetadataProvider PiccoloMetadataProvider { get; }
        public ParameterSerializerFactory SerializationMode { get; }
        public IParameterNameConflictResolver ConflictResolver { get; }
        public Func<IParameterDefinitionStorage, IParameterDefinitionStorage> ParameterDefinitionTransformFunc { get; }
        public ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> TranslatorFactoryDiscoveryMechanism { get; }
        public ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> StructureTranslatorFactoryDiscoveryMechanism { get; }
        /// <summary>
        /// Stored for both forms but forwarded only on the Piccolo branch of ToFirmwareControl.
        /// </summary>
        public IDirectoryService DirectoryService { get; }
    }

    public static class FirmwareControlCreationDataExtensions
    {
        /// <summary>
        /// Chooses the Piccolo or SSI factory method by IsPiccolo, passing the matching properties
        /// in that method's order. It blocks on the asynchronous result through AwaitSynchronously,
        /// so the calling thread waits until the firmware control is built.
        /// </summary>
        public static IFirmwareControl ToFirmwareControl(this FirmwareControlCreationData creationData, IProtocol protocol, IFirmwareControlFactory firmwareControlFactory)
        {
            if (creationData.IsPiccolo)
            {
                // Piccolo creation also passes the common data path and the directory service,
                // which the other branch does not.
                return firmwareControlFactory.CreateFirmwareControlAsync(protocol,
                    creationData.SerializationMode,
                    creationData.EnableHighSpeedModeIfAvailable,
                    creationData.SessionType,
                    creationData.PiccoloParameterAccessFactory,
                    creationData.WritableDataPath,
                    creationData.CommonDataPath,
                    creationData.PiccoloMetadataProvider,
                    creationData.Logger,
                    creationData.CommandProvider,
                    creationData.DataAccess,
                    creationData.AssemblyDirectory,
                    creationData.TranslatorFactoryDiscoveryMechanism,
                    creationData.StructureTranslatorFactoryDiscoveryMechanism,
                    creationData.IsUsedForManufacturing,
                    creationData.ConflictResolver, 
                    creationData.ParameterDefinitionTransformFunc, 
                    creationData.DirectoryService).AwaitSynchronously();
            }

            // The directory service is not forwarded here.
            return firmwareControlFactory.CreateFirmwareControlForSsiAsync(protocol, 
                creationData.SsiMetadataProvider,
                creationData.SerializationMode,
                creationData.EnableHighSpeedModeIfAvailable,
                creationData.SessionType,
                creationData.SsiParameterAccessFactory,
                creationData.WritableDataPath,
                creationData.Logger,
                creationData.CommandProvider,
                creationData.DataAccess,
                creationData.AssemblyDirectory,
                creationData.TranslatorFactoryDiscoveryMechanism,
                creationData.StructureTranslatorFactoryDiscoveryMechanism,
                creationData.IsUsedForManufacturing,
                creationData.ConflictResolver, 
                creationData.ParameterDefinitionTransformFunc).AwaitSynchronously();
        }
    }
}
