/*
 * Builds a firmware control over a simulated protocol for a given firmware configuration. The
 * entry point creates the SimulatedProtocol and resolves the metadata directory. The private
 * builder then layers the metadata providers, creates a digital parameter access, seeds it with
 * default values and wraps everything in a FirmwareControl. If any step throws, the protocol is
 * disposed and the exception rethrown, so a failed build leaves no open protocol behind.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Protocols.SimulatorProtocol;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.FCP.Parameters.FirmwareMetadataProvider.Fixes;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.Translators;
using System.Linq;
using System.IO;

namespace PRINOZO.FCP.FirmwareControl.SimCreation
{
    public static class SimulatorFirmwareControlCreationExtension
    {
        public static IFirmwareControl CreateFirmwareControlForSimulation(FirmwareConfigurationVersion fwConfig,
            IWritableDataPath? writableDataPath,
            string? customFirmwareBaseDirectory = null,
            RepositoryContainer? dataAccess = null,
            CommandDiscoveryMechanism? commandProvider = null,
            Logger? logger = null)
        {
            logger = logger ?? Logger.Common();
            var protocol = new SimulatedProtocol(fwConfig, logger);

            try
            {
                // A null base directory gives the relative path Assets/FirmwareMetadata; a base of
                // "sim" gives sim/Assets/FirmwareMetadata, with the platform's separator.
                var mappingDirectory = customFirmwareBaseDirectory == null
                    ? DefaultFirmwareMappingDirectory
                    : Path.Combine(customFirmwareBaseDirectory,
                        DefaultFirmwareMappingDirectory);

                return CreateFirmwareControl(protocol, mappingDirectory, commandProvider, dataAccess, logger, writableDataPath);
            }
            catch
            {
                // Only the failure path disposes here; on success the protocol is handed to the
                // returned control.
                protocol.Dispose();
                throw;
            }
        }

        private static string DefaultFirmwareMappingDirectory => Path.Combine("Assets", "FirmwareMetadata");

        private static IFirmwareControl CreateFirmwareControl(SimulatedProtocol protocol,
            string firmwareMappingDirectory,
            CommandDiscoveryMechanism? commandProvider,
            RepositoryContainer? dataAccess,
            Logger logger,
            IWritableDataPath? writableDataPath)
        {
            // Without a provider, commands are found by reflection over assemblies matching the
            // pattern in all subdirectories, with no assembly directory given.
            commandProvider = commandProvider
                ?? new ReflectionCommandDiscoveryMechanism(false, null, "*FCP.FirmwareServices*.dll", SearchOption.AllDirectories);

            IFirmwareMetadataProvider ssiFirmwareMetadataProvider = new DefaultFirmwareMetadataProvider(
                firmwareMappingDirectory);
            // Each wrapper decorates the previous provider, so the pairing provider ends up
            // outermost, around the voice notification one, around the directory-based default.
            ssiFirmwareMetadataProvider = new VoiceNotificationMetadataProvider(ssiFirmwareMetadataProvider);
            ssiFirmwareMetadataProvider = new BluetoothPairingMetadataProvider(ssiFirmwareMetadataProvider);

            var fwConfig = protocol.GetComponent<IFirmwareConfigurationCommand>().GetFirmwareConfigurationVersion();

            var digitalParameterAccess = DigitalParameterAccess.Create(
                protocol,
                ssiFirmwareMetadataProvider,
                DefaultParameterNameResolver.Common,
                logger.BindCategory(typeof(DigitalParameterAccess)),
                new InstrumentValueTranslatorFactory(),
                new ParameterMapFactory(),
                null,
                null,
                null,
                "DPA",
                true,
                fwConfig);

            // Reads the default value of every simple parameter the access reports, writes them
            // all and commits, so the simulated device holds defaults before the control is
            // created.
            var defaultValues = digitalParameterAccess.GetDefaultValuesFor(digitalParameterAccess.AvailableSimpleParameterNames);
            digitalParameterAccess.WriteValues(defaultValues);
            digitalParameterAccess.CommitWrites(true);

            dataAccess = dataAccess ?? new RepositoryContainer(Enumerable.Empty<object>(),
                 logger.BindCategory(typeof(RepositoryBindingContext)));

            // No creation data is passed here, unlike the two device paths in
            // FirmwareControlFactory.
            return new FirmwareControl(protocol, commandProvider, digitalParameterAccess, CompiledParameterSerializerFactory.Common, ssiFirmwareMetadataProvider, writableDataPath,
                fwConfig, null, dataAccess, logger);
        }
    }
}
