using System;
using System.IO;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols.Exceptions;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Provides common mechanism for generating a protocol.
    /// </summary>
    public class FirmwareProtocolFactory : IFirmwareProtocolFactory
    {
        /// <summary>
        /// Provides a lazy-instantiated instance of this class.
        /// </summary>
        private static FirmwareProtocolFactory _common;

        /// <summary>
        /// Gets this common, thread-safe instance.
        /// </summary>
        public static IFirmwareProtocolFactory Common => ThreadSafe.LazyInit(ref _common);

        /// <summary>
        /// Asynchronously creates a Wired Piccolo Protocol layer.
        /// </summary>
        /// <param name="deviceConnection">The interface providing access to the raw device.</param>
        /// <param name="applicationId">The supplied firmware application code for validation.</param>
        /// <param name="protocolVersion">The supplied Piccolo Protocol version, which will be retrieved if null.</param>
        /// <param name="logger">The logger to use, if any.</param>
        /// <returns>A Task that when complete will provide an IPiccoloProtocol.</returns>
        /// <exception cref="ArgumentNullException">When any member is null.</exception>
        /// <exception cref="ApplicationIdMissingProtocolException">When the provided firmware application ID does not appear to be applicable to a Wired Piccolo Protocol layer.</exception>
        /// <exception cref="ObjectDisposedException">When the connection has been disposed.</exception>
        public async Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IWiredDeviceConnection deviceConnection, int applicationId, Version protocolVersion = null,
            ICategorizedLogger logger = null)
        {
            deviceConnection.ThrowIfNull(nameof(deviceConnection));
            // The application ID is checked before any transport is built, so an unsupported ID
            // opens nothing.
            ThrowIfNotASupportedPiccoloAppId(applicationId, deviceConnection.GetType());

            if (logger == null)
            {
                logger = Logger.Common().BindCategory(this);
            }
            IPacketTransport packetTransport = null;

            try
            {
                // The checksum wrapper sits between the raw wired connection and the packet
                // transport, so every packet passes through it.
                var checksumProtectedDeviceConnection = deviceConnection.ProtectWithChecksum(logger.ParentLogger);
                // Assigned inside the try so the catch below can dispose it if any later step
                // fails.
                packetTransport = new WiredPacketTransport(checksumProtectedDeviceConnection, PiccoloProtocol.SupportedServicePriorities, logger);

                var commandProcessor = CreatePiccoloCommandProcessor(packetTransport, logger);

                // If the version number is null, retrieve it.
                if (protocolVersion == null)
                {
                    protocolVersion = await GetProtocolVersionAsync(commandProcessor, logger).ConfigureAwait(false);
                }

                // Capabilities are queried after the version is known, using the same command
                // processor.
                var protocolCapabilities = await PiccoloProtocolServices.GetCapabilitiesAsync(commandProcessor).ConfigureAwait(false);
                var returnProtocol = new PiccoloProtocol(deviceConnection, protocolVersion, packetTransport, commandProcessor, protocolCapabilities, logger);

                await SubscribeToPiccoloErrorEventsAsync(returnProtocol, logger).ConfigureAwait(false);
                return returnProtocol;
            }
            catch
            {
                // On any failure the transport is disposed here; on success its ownership passes
                // to the returned protocol.
                packetTransport?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Asynchronously creates a Piccolo Protocol layer for a wireless connection.
        /// </summary>
        /// <param name="deviceConnection">The interface providing access to the raw device.</param>
        /// <param name="applicationId">The supplied firmware application code for validation.</param>
        /// <param name="packetTransport">Contains the concrete behavior for transmitting Piccolo packets.</param>
        /// <param name="resetPiccoloServices">Whether the service queue should be flushed during setup.</param>
        /// <param name="protocolVersion">The supplied Piccolo Protocol version, which will be retrieved if null.</param>
        /// <param name="logger">The logger to use, if any.</param>
        /// <returns>A Task that when complete will provide an IPiccoloProtocol.</returns>
        /// <exception cref="ArgumentNullException">When any member is null.</exception>
        /// <exception cref="ApplicationIdMissingProtocolException">When the provided firmware application ID does not appear to be applicable to a Wireless Piccolo Protocol layer.</exception>
        /// <exception cref="ObjectDisposedException">When the connection has been disposed.</exception>
        public async Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IBleDeviceConnection deviceConnection, int applicationId, IPacketTransport packetTransport, bool resetPiccoloServices,
            Version protocolVersion = null, ICategorizedLogger logger = null)
        {
            deviceConnection.ThrowIfNull(nameof(deviceConnection));
            // The caller supplies the transport and this overload never disposes it, even when
            // setup fails.
            packetTransport.ThrowIfNull(nameof(packetTransport));
            ThrowIfNotASupportedPiccoloAppId(applicationId, deviceConnection.GetType());

            if (logger == null)
            {
                logger = Logger.Common().BindCategory(this);
            }

            var commandProcessor = CreatePiccoloCommandProcessor(packetTransport, logger);

            if (resetPiccoloServices)
            {
                // Reset runs before the version query so that query goes to a flushed service
                // queue.
                await ResetPiccoloServicesAsync(commandProcessor, logger).ConfigureAwait(false);
            }

            if (protocolVersion == null)
            {
                protocolVersion = await GetProtocolVersionAsync(commandProcessor, logger).ConfigureAwait(false);
            }

            var protocolCapabilities = await PiccoloProtocolServices.GetCapabilitiesAsync(commandProcessor).ConfigureAwait(false);
            // false marks the transport as caller-owned; the GATT overload passes true for a
            // transport it created itself.
            var returnProtocol = new PiccoloProtocol(deviceConnection, protocolVersion, packetTransport, false, commandProcessor, protocolCapabilities, logger);
            return await SubscribeToPiccoloErrorEventsAsync(returnProtocol, logger).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously creates a Piccolo Protocol layer for a wireless connection.
        /// </summary>
        /// <param name="deviceConnection">The interface providing access to the raw device.</param>
        /// <param name="applicationId">The supplied firmware application code for validation.</param>
        /// <param name="piccoloAccessPointGattCharacteristic">The GATT endpoint to use to communicate with the device.</param>
        /// <param name="resetPiccoloServices">Whether the service queue should be flushed during setup.</param>
        /// <param name="protocolVersion">The supplied Piccolo Protocol version, which will be retrieved if null.</param>
        /// <param name="logger">The logger to use, if any.</param>
        /// <returns>A Task that when complete will provide an IPiccoloProtocol.</returns>
        /// <exception cref="ArgumentNullException">When any member is null.</exception>
        /// <exception cref="ApplicationIdMissingProtocolException">When the provided firmware application ID does not appear to be applicable to a Wireless Piccolo Protocol layer.</exception>
        /// <exception cref="ObjectDisposedException">When the connection has been disposed.</exception>
        public async Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IBleDeviceConnection deviceConnection, int applicationId, Uuid piccoloAccessPointGattCharacteristic,
            bool resetPiccoloServices, Version protocolVersion = null, ICategorizedLogger logger = null)
        {
            deviceConnection.ThrowIfNull(nameof(deviceConnection));
            piccoloAccessPointGattCharacteristic.ThrowIfNull(nameof(piccoloAccessPointGattCharacteristic));
            ThrowIfNotASupportedPiccoloAppId(applicationId, deviceConnection.GetType());

            if (logger == null)
            {
                logger = Logger.Common().BindCategory(this);
            }
            // Tracks whether ownership of the transport passed to the returned protocol; the
            // finally block disposes it only when it did not.
            var taken = false;

            // Created outside the try, so a failure here has nothing to dispose.
            var packetTransport = await WirelessPacketTransport.CreateAsync(deviceConnection, piccoloAccessPointGattCharacteristic, logger).ConfigureAwait(false);
            try
            {
                var commandProcessor = CreatePiccoloCommandProcessor(packetTransport, logger);

                if (resetPiccoloServices)
                {
                    await ResetPiccoloServicesAsync(commandProcessor, logger).ConfigureAwait(false);
                }

                if (protocolVersion == null)
                {
                    protocolVersion = await GetProtocolVersionAsync(commandProcessor, logger).ConfigureAwait(false);
                }

                var protocolCapabilities = await PiccoloProtocolServices.GetCapabilitiesAsync(commandProcessor).ConfigureAwait(false);
                var returnProtocol = new PiccoloProtocol(deviceConnection, protocolVersion, packetTransport, true, commandProcessor, protocolCapabilities, logger);

                await SubscribeToPiccoloErrorEventsAsync(returnProtocol, logger).ConfigureAwait(false);
                // Set only after subscribing succeeds; if subscribing fails, the protocol is
                // already disposed by the helper, and the transport is disposed again here.
                taken = true;
                return returnProtocol;
            }
            finally
            {
                if (!taken)
                {
                    packetTransport?.Dispose();
                }
            }
        }

        /// <summary>
        /// Throws an exception if the provided application ID is not one of the supported Piccolo formats.
        /// </summary>
        /// <param name="piccoloAppId">The application ID.</param>
        /// <param name="connectionType">The type of the connection in use.</param>
        /// <exception cref="ApplicationIdMissingProtocolException">If the application ID is not supported.</exception>
        internal static void ThrowIfNotASupportedPiccoloAppId(int piccoloAppId, Type connectionType)
        {
            // Only the wired and wireless Piccolo IDs pass; any other value throws, whatever the
            // connection type.
            if (piccoloAppId != (int) ApplicationId.PiccoloWired &&
                piccoloAppId != (int) ApplicationId.PiccoloWireless)
            {
                throw new ApplicationIdMissingProtocolException(FormattableString.Invariant($"Piccolo firmware application ID {piccoloAppId} is not supported by this version of PRINOZO."), connectionType, piccoloAppId);
            }
        }

        /// <summary>
        /// Creates an Protocol instance based on a FCP application ID.
        /// </summary>
        /// <param name="deviceConnection">The raw HID access wrapper communicates with the device.</param>
        /// <param name="assemblyDirectoryOverride">Identifies the directory to search for assemblies. If null the executing folder will be used.</param>
        /// <param name="logger">The logger to use to log messages.</param>
        /// <param name="directoryService">The directory service that will manage file discovery.</param>
        /// <param name="availableSsiProtocols">Indicates a hard-coded set of assemblies that should be pre-loaded into the process. Use this to support class trimming.</param>
        /// <returns>An IProtocol instance.</returns>
        /// <exception cref="ArgumentNullException">When any argument is null.</exception>
        /// <exception cref="IOException">Occurs when the ID can't be retrieved, typically because bootlader is present.</exception>
        /// <exception cref="System.InvalidOperationException">Any result from an invalid operation in the conversion. This step is not cancelable.</exception>
        [Obsolete("This method will be removed in the future. Please use CreateProtocolAsync instead.", true)]
        public IProtocol CreateProtocol(IDeviceConnection deviceConnection, string assemblyDirectoryOverride = null, ICategorizedLogger logger = null, IDirectoryService directoryService = null,
            System.Collections.Generic.HashSet<Type> availableSsiProtocols = null)
        {
            // Blocks the calling thread on async work; it is marked obsolete with error enabled,
            // so it cannot be called from compiled code.
            var appId = deviceConnection.IdentifyApplicationIdAsync(logger).AwaitSynchronously();
            return CreateProtocolAsync(deviceConnection, appId, ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid, false, assemblyDirectoryOverride, logger, directoryService, availableSsiProtocols).AwaitSynchronously();
        }

        /// <summary>
        /// Creates an Protocol instance based on a FCP application ID.
        /// </summary>
        /// <param name="deviceConnection">The raw HID access wrapper communicates with the device.</param>
        /// <param name="applicationId"> The supplied FCP application ID.</param>
        /// <param name="assemblyDirectoryOverride">Identifies the directory to search for assemblies. If null the executing folder will be used.</param>
        /// <param name="logger">The logger to use to log messages.</param>
        /// <param name="directoryService">The directory service that will manage file discovery.</param>
        /// <param name="availableSsiProtocols">Indicates a collection of Protocol-inheritor types that should be used, as opposed to discovering Protocols via reflection.</param>
        /// <returns>An IProtocol instance.</returns>
        /// <exception cref="ArgumentNullException">When any argument is null.</exception>
        /// <exception cref="System.InvalidOperationException">Any result from an invalid operation in the conversion. This step is not cancelable.</exception>
        [Obsolete("This method will be removed in the future. Please use CreateProtocolAsync instead.", true)]
        public IProtocol CreateProtocol(IDeviceConnection deviceConnection, int applicationId, string assemblyDirectoryOverride = null, ICategorizedLogger logger = null, IDirectoryService directoryService = null, 
            System.Collections.Generic.HashSet<Type> availableSsiProtocols = null)
        {
            return CreateProtocolAsync(deviceConnection, applicationId, ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid,false, assemblyDirectoryOverride, logger, directoryService, availableSsiProtocols).AwaitSynchronously();
        }

        /// <summary>
        /// Creates an Protocol instance based on a FCP application ID.
        /// </summary>
        /// <param name="deviceConnection">The raw HID access wrapper communicates with the device.</param>
        /// <param name="applicationId"> The supplied FCP application ID.</param>
        /// <param name="piccoloAccessPointGattCharacteristic">The GATT endpoint to use to communicate with the device.</param>
        /// <param name="resetPiccoloServices">Whether the service queue should be flushed during setup.</param>
        /// <param name="assemblyDirectoryOverride">Identifies the directory to search for assemblies. If null the executing folder will be used.</param>
        /// <param name="logger">The logger to use to log messages.</param>
        /// <param name="directoryService">The directory service that will manage file discovery.</param>
        /// <param name="availableSsiProtocols">Indicates a collection of Protocol-inheritor types that should be used, as opposed to discovering Protocols via reflection.</param>
        /// <returns>A task that when complete provides an IProtocol instance.</returns>
        /// <exception cref="ArgumentNullException">When any argument is null.</exception>
        /// <exception cref="System.InvalidOperationException">Any result from an invalid operation in the conversion. This step is not cancelable.</exception>
        public async Task<IProtocol> CreateProtocolAsync(IDeviceConnection deviceConnection, int applicationId, Uuid piccoloAccessPointGattCharacteristic, bool resetPiccoloServices, string assemblyDirectoryOverride = null,
            ICategorizedLogger logger = null, IDirectoryService directoryService = null,
            System.Collections.Generic.HashSet<Type> availableSsiProtocols = null)
        {
            deviceConnection.ThrowIfNull(nameof(deviceConnection));
            if (logger == null)
            {
                logger = Logger.Common().BindCategory(typeof(FirmwareProtocolFactory));
            }

            // Piccolo IDs take the Piccolo path; every other ID goes to SSI protocol discovery
            // below.
            if (Protocol.IsPiccoloProtocolApplicationId(applicationId))
            {
                if (deviceConnection is IBleDeviceConnection bleDeviceConnection)
                {
                    // A null characteristic falls back to the first Piccolo access point UUID.
                    return await CreatePiccoloProtocolAsync(bleDeviceConnection, applicationId, piccoloAccessPointGattCharacteristic ?? ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid, resetPiccoloServices, null, logger).ConfigureAwait(false);
                }

                // Any non-BLE connection is cast to the wired interface; a connection implementing
                // neither throws InvalidCastException here.
                return await CreatePiccoloProtocolAsync((IWiredDeviceConnection) deviceConnection, applicationId, null, logger).ConfigureAwait(false);
            }
   
            // An explicit type set skips directory and reflection discovery, which keeps trimmed
            // builds working.
            var factory = availableSsiProtocols == null
                ? new SsiFirmwareProtocolFactory(directoryService, null, assemblyDirectoryOverride)
                : new SsiFirmwareProtocolFactory(availableSsiProtocols);
            return factory.CreateFirmwareSpecificProtocolFor(applicationId, deviceConnection, logger);
        }

        /// <summary>
        /// Creates and initializes a PiccoloCommandProcessor instance for a given PacketTransport object.
        /// </summary>
        /// <param name="packetTransport">Contains the concrete transmission layer thatis used to issue commands.</param>
        /// <param name="logger">The logger to use for logging, if any.</param>
        /// <returns> A PiccoloCommandProcessor instance for these device classes.</returns>
        private static IPiccoloCommandProcessor CreatePiccoloCommandProcessor(IPacketTransport packetTransport, ICategorizedLogger logger)
        {
            // Upper bound, in bytes, handed to the packet factory as the file packet size.
            const int MaxPiccolFilePacketSizeSupported = 493;
            var packetFactory = new PacketFactory(PiccoloProtocol.MaxPayloadPerServiceSizes, MaxPiccolFilePacketSizeSupported);
            return new PiccoloCommandProcessor(packetTransport, packetFactory, logger);
        }

        /// <summary>
        /// Asynchronously reset Piccolo services.
        /// </summary>
        /// <param name="commandProcessor">The command processor used to issue commands.</param>
        /// <param name="logger">The logger to use for logging, if any.</param>
        /// <returns> completion indicator for the task.</returns>
        private static Task ResetPiccoloServicesAsync(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            // The command is limited to Piccolo version 3.
            var command = new SupResetServicesV1Command(commandProcessor, capabilities: new System.Collections.Generic.HashSet<int> { (int)PiccoloVersions.Version3 }, logger: logger);
            return command.ResetServicesAsync();
        }

        /// <summary>
        /// Asynchronously retrieves the Piccolo Protocol version number from the device.
        /// </summary>
        /// <param name="commandProcessor">The command processor used to issue commands.</param>
        /// <param name="logger">The logger to use for logging, if any.</param>
        /// <returns> Protocol version which firmware uses.</returns>
        private static Task<Version> GetProtocolVersionAsync(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            // Limited to Piccolo version 3, like the reset command.
            IDevGetProtocolVersionV1Command command = new DevGetProtocolVersionV1Command(commandProcessor, capabilities: new System.Collections.Generic.HashSet<int> { (int)PiccoloVersions.Version3 }, logger: logger);
            return command.GetProtocolVersionAsync();
        }

        /// <summary>
        /// Subscribes to the common set of Error events.
        /// </summary>
        /// <param name="piccoloProtocol">The services protocol on which to subscribe.</param>
        /// <param name="logger">The logger to use, if any.</param>
        /// <returns>The original protocol.</returns>
        private static async Task<IPiccoloProtocol> SubscribeToPiccoloErrorEventsAsync(IPiccoloProtocol piccoloProtocol, ICategorizedLogger logger)
        {
            try
            {
                // The boolean flags select which device event groups to subscribe to; on failure
                // the protocol is disposed before the rethrow.
                await piccoloProtocol.SubscriptionManager.Device.SubscribeManyAsync(false, true, false, false, false, false, true).ConfigureAwait(false);
                return piccoloProtocol;
            }
            catch (Exception e)
            {
                logger.Error("Caught exception attempting to subscribe to Piccolo error events.", e);
                piccoloProtocol?.Dispose();
                throw;
            }
        }

        #region Builder Stuff

        /// <inheritdoc />
        public IProtocolParametersBuilder GetProtocolBuilder(ICategorizedLogger logger)
        {
            return new ProtocolParametersBuilder(this, logger);
        }

        #endregion
    }
}
