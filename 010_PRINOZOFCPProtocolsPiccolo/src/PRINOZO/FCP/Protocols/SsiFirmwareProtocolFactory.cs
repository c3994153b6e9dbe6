/*
 * Finds SSI firmware protocol classes and creates the one that matches a device's application id
 * and connection. The candidate types either come from the caller or are discovered by loading the
 * SSI protocol assembly from disk and collecting every subclass of Protocol.
 * CreateFirmwareSpecificProtocolFor then filters those types by constructor shape against the
 * connection and instantiates each one through the assembly service using reflection. It keeps the
 * instances that accept the application id: exactly one match is returned, and other outcomes
 * either log and return null or throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Exceptions;
using ApplicationIdentifier = System.Int32;
using IDirectoryService = PRINOZO.Common.Serialization.IDirectoryService;

namespace PRINOZO.FCP.Protocols
{
    public class SsiFirmwareProtocolFactory
    {
        /// <summary>
        /// Fixed at construction; every later creation call searches only these types.
        /// </summary>
        private readonly ICollection<Type> _availableFirmwareProtocols;
        /// <summary>
        /// Falls back to AssemblyService.Common in both constructors when no service is given.
        /// </summary>
        private readonly IAssemblyService _assemblyServiceInstance;

        public SsiFirmwareProtocolFactory(
            HashSet<Type> availableFirmwareProtocols,
            IAssemblyService assemblyService = null)
        {
            availableFirmwareProtocols.ThrowIfNull(nameof(availableFirmwareProtocols));

            // An empty set would make every later lookup find nothing, so it is refused up front.
            if (availableFirmwareProtocols.Count == 0)
            {
                throw new InvalidOperationException("At least one firmware protocol type is expected.");
            }

            _availableFirmwareProtocols = availableFirmwareProtocols;
            _assemblyServiceInstance = assemblyService ?? AssemblyService.Common;
        }

        /// <summary>
        /// Discovery runs here, once, so a missing assembly throws from the constructor rather than
        /// when a protocol is requested.
        /// </summary>
        public SsiFirmwareProtocolFactory(
            IDirectoryService directoryService = null,
            IAssemblyService assemblyService = null,
            string assemblyDirectoryOverride = null,
            SearchOption searchDepth = SearchOption.AllDirectories)
        {
            directoryService = directoryService ?? DirectoryService.Common;
            _assemblyServiceInstance = assemblyService ?? AssemblyService.Common;

            // If caller is not setting a directory override, use the app's base directory.
            assemblyDirectoryOverride = assemblyDirectoryOverride ?? directoryService.GetCurrentDomainBaseDirectory();
            // A relative override is resolved against the app's base directory.
            if (!System.IO.Path.IsPathRooted(assemblyDirectoryOverride))
            {
                assemblyDirectoryOverride = System.IO.Path.Combine(directoryService.GetCurrentDomainBaseDirectory(), assemblyDirectoryOverride);
            }
            _availableFirmwareProtocols = GetAvailableFirmwareProtocols(directoryService, _assemblyServiceInstance, assemblyDirectoryOverride, searchDepth);
        }

        private static ICollection<Type> GetAvailableFirmwareProtocols(IDirectoryService directoryService, IAssemblyService assemblyService, string assemblyDirectoryOverride, SearchOption searchDepth)
        {
            // Only AllDirectories searches subfolders; any other SearchOption gives a flat search.
            bool recursive = (searchDepth == SearchOption.AllDirectories);

            var firmwareProtocolSearchPattern = "PRINOZO.FCP.Protocols.SSI.dll";
            // If several files match, only the first one enumerated is loaded.
            string firmwareProtocolAssembly = directoryService.EnumerateFiles(assemblyDirectoryOverride, firmwareProtocolSearchPattern, recursive).FirstOrDefault();
            if (firmwareProtocolAssembly == null)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Late binding is being used to discover available PRINOZO SSI firmware protocol types, but {0} was not found. The DLL may be missing.", firmwareProtocolSearchPattern));
            }
            // IsSubclassOf walks the whole inheritance chain, so indirect subclasses of Protocol
            // are kept too, while Protocol itself is not.
            return assemblyService.LoadAssembly(assemblyService.GetAssemblyName(firmwareProtocolAssembly)).GetTypes().Where(t => t.IsSubclassOf(typeof(Protocol))).ToList();
        }

        public IProtocol CreateFirmwareSpecificProtocolFor(ApplicationIdentifier applicationId, IDeviceConnection connection, ICategorizedLogger logger)
        {
            try
            {
                // this look complex, but it break down like this:
                // - Select the list of protocol implementations that support the requested connection type.
                // - For each one, create an instance of the protocol implementation class.
                // - In case any fails to instantiate, just log the exception and don't throw.
                // - Ignore all instances which don't report themselves as applicable to the application id.
                var createdProtocols = _availableFirmwareProtocols
                    .Where(p => p.GetConstructors().Any(ctor => IsConstructorCompatible(ctor, connection)))
                    .Select(t =>
                    {
                        try
                        {
                            // A failure here is logged and turned into null, so one broken
                            // protocol class does not stop the others from being tried.
                            return CreateProtocol(t, connection, logger, applicationId);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(FormattableString.Invariant($"Error loading protocol {t}."), ex);
                            return null;
                        }
                    })
                    .Where(r => r != null)
                    .ToList(); // Force immediate evaluation. Don't delay protocol instantiation until later.

                // Every created instance is asked. An exception thrown from
                // IsProtocolApplicableToApplicationId therefore reaches the outer catch.
                var applicableForAppId = createdProtocols
                    .Where(protocol => protocol.IsProtocolApplicableToApplicationId(applicationId))
                    .ToList();

                if (!applicableForAppId.Any())
                {
                    var msg = FormattableString.Invariant($"No firmware protocol implementations found for platform {applicationId}, connection type {connection.GetType()}.");
                    // If instances were created but none accepted the id, this is thrown as a
                    // missing protocol for that id. If no instances were created at all, the
                    // outcome is only logged and null is returned.
                    if (createdProtocols.Any())
                    {
                        logger.Error(msg);
                        throw new ApplicationIdMissingProtocolException(msg, connection.GetType(), applicationId);
                    }
                    logger.Error(msg + " Missing a protocol DLL?");
                    return null;
                }
                else if (applicableForAppId.Count() != 1)
                {
                    // Two or more matches are ambiguous, so their type names are logged and null
                    // is returned rather than picking one.
                    var protocolNames = string.Join(", ", applicableForAppId.Select(protocol => protocol.GetType().ToString()).ToArray());
                    logger.Error(FormattableString.Invariant($"Multiple protocol implementations found for platform {applicationId}, connection type {connection.GetType()}: {protocolNames}."));
                    return null;
                }
                else
                {
                    return applicableForAppId.First();
                }
            }
            catch (Exception ex)
            {
                // Also reached by the ApplicationIdMissingProtocolException thrown above, which is
                // logged a second time here and then rethrown unchanged.
                logger.Error(FormattableString.Invariant($"Exception while creating SSI protocol for App ID {applicationId} : {ex}"));
                throw;
            }
        }

        private static bool IsConstructorCompatible(ConstructorInfo constructor, IDeviceConnection connection)
        {
            var parameters = constructor.GetParameters();

            // The first parameter must accept this connection object at run time. The second must
            // be exactly the application id type (int). The third must be a type that
            // ICategorizedLogger can be assigned to, such as ICategorizedLogger itself or object.
            // The fourth must be optional, since CreateProtocol never supplies a value for it.
            return parameters.Length == 4
                   && parameters[0].ParameterType.IsInstanceOfType(connection)
                   && parameters[1].ParameterType == typeof(ApplicationIdentifier)
                   && parameters[2].ParameterType.IsAssignableFrom(typeof(ICategorizedLogger))
                   && parameters[3].IsOptional;
        }

        private IProtocol CreateProtocol(Type protocolType, IDeviceConnection connection, ICategorizedLogger logger, ApplicationIdentifier applicationId)
        {
            // Type.Missing together with OptionalParamBinding lets reflection fill the optional
            // fourth parameter with its declared default. The argument order matches the shape
            // checked in IsConstructorCompatible.
            return _assemblyServiceInstance.CreateInstance<Protocol>(
                protocolType,
                BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.OptionalParamBinding | BindingFlags.Public,
                null,
                new object[] { connection, applicationId, logger, System.Type.Missing },
                System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
