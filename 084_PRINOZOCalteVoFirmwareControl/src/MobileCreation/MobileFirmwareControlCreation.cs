/*
 * Builds a firmware control for a real device reached over a mobile connection. It first asks the
 * connection for its application id. That id then feeds two steps: creating the protocol object
 * and calling the shared creation extension. The caller's discovery mechanisms, data paths,
 * repositories and optional services all go into that last call. The id must be known before
 * either step runs, so the two awaits happen in this order.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.Parameters.Translators.StringEncoding;
using PRINOZO.Common.Serialization.Parameters.Reflection;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.FCP.Protocols.SimulatorProtocol;

namespace PRINOZO.CalteVo.FirmwareControl.MobileCreation
{
    public static class MobileFirmwareControlCreation
    {
        /// <summary>
        /// Extension on the device connection; it returns only after the id lookup, protocol
        /// creation and control creation have all finished. The two optional services default to
        /// null and are passed through unchanged to both creation calls.
        /// </summary>
        public static async Task<IFirmwareControl> CreateFirmwareControlForMobileAsync(
            this IDeviceConnection deviceConnection,
            HashSet<Type> hashSetOfProtocolTypes,
            Logger logger,
            CommandDiscoveryMechanism commandProvider,
            ICommonDataPath commonDataPath,
            RepositoryContainer repositoryContainer,
            FittingSessionType fittingSessionType,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism,
            IWritableDataPath writableDataPath,
            string assemblyDirectory,
            IDirectoryService directoryService = null,
            IParameterAccessFactory parameterAccessFactory = null)
        {
            // The id is read from the device first because both the protocol factory and the
            // firmware control creation need it. ConfigureAwait(false) lets each continuation run
            // without returning to the caller's synchronization context.
            var applicationId = await PRINOZO.FCP.Protocols.DeviceConnectionExtensions.IdentifyApplicationIdAsync(deviceConnection).ConfigureAwait(continueOnCapturedContext: false);
            // A null logger is replaced here, before any later call binds a category on it.
            logger = logger ?? Logger.Common();

            // The protocol is built from the connection, the id and a fixed characteristic UUID
            // constant. Log saving is switched off, and the logger is bound to a category for this
            // call.
            var protocol = await FirmwareProtocolFactory.Common.CreateProtocolAsync(deviceConnection, applicationId,
                PRINOZO.FCP.Programmers.Connection.ZenrovioBleUuids.PiccoloAccessPoint3CharacteristicUuid,
                saveLog: false,
                assemblyDirectory: assemblyDirectory,
                logger: logger.BindCategory(),
                directoryService: directoryService).ConfigureAwait(continueOnCapturedContext: false);

            // The already-created protocol is passed in so that creation reuses it. Both
            // createWritableDataPath and the caller's writableDataPath are supplied, test firmware
            // services are excluded, and a new reflection serializer factory is made on each call.
            return await DeviceConnectionExtensions.CreateFirmwareControlAsync(deviceConnection,
                    applicationRawId: applicationId,
                    serializerFactory: new ReflectionParameterSerializerFactory(),
                    createWritableDataPath: true,
                    fittingSessionType: fittingSessionType,
                    parameterAccessFactory: parameterAccessFactory,
                    logger: logger,
                    commandProvider: commandProvider,
                    commonDataPath: commonDataPath,
                    repositoryContainer: repositoryContainer,
                    assemblyDirectory: assemblyDirectory,
                    translatorFactoryDiscoveryMechanism: translatorFactoryDiscoveryMechanism,
                    structureTranslatorFactoryDiscoveryMechanism: structureTranslatorFactoryDiscoveryMechanism,
                    includeTestFirmwareServices: false,
                    writableDataPath: writableDataPath,
                    protocol: protocol,
                    directoryService: directoryService).ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
