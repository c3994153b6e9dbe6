/*
 * Entry point for building protocols. It holds the firmware protocol factory and logger, and its
 * For methods pick a transport-specific builder: SSI or one of three Piccolo variants. Each of
 * these is created around this instance, so it inherits the same factory and logger. Callers then
 * configure the returned builder and ask it to create the protocol.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols.Exceptions;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.Protocols
{
    public class ProtocolParametersBuilder: IProtocolParametersBuilder
    {
        protected readonly IFirmwareProtocolFactory Factory;
        protected readonly ICategorizedLogger Logger;

        public ProtocolParametersBuilder(IFirmwareProtocolFactory factory, ICategorizedLogger logger)
        {
            // Both dependencies are required here, and every derived builder reuses them without
            // checking them again.
            factory.ThrowIfNull(nameof(factory));
            logger.ThrowIfNull(nameof(logger));
            Factory = factory;
            Logger = logger;
        }

        /// <summary>
        /// Copy constructor used by the derived builders. It shares the source's factory and logger
        /// and runs the null checks again through the public constructor.
        /// </summary>
        protected ProtocolParametersBuilder(ProtocolParametersBuilder builder)
            : this(builder.Factory, builder.Logger)
        {
        }

        public ISsiProtocolParametersBuilder ForSsi(IDeviceConnection deviceConnection)
        {
            // Each For call returns a new builder; this instance is left unchanged and can be
            // reused.
            return new SsiProtocolParametersBuilder(deviceConnection, this);
        }

        public IPiccoloProtocolParametersBuilder ForPiccoloWired(IWiredDeviceConnection wiredDeviceConnection, bool resetPiccoloServices)
        {
            return new PiccoloProtocolParametersBuilderForWired(wiredDeviceConnection, resetPiccoloServices, this);
        }

        public IPiccoloProtocolParametersBuilder ForPiccoloBleWithPacketTransport(IBleDeviceConnection bleDeviceConnection, IPacketTransport packetTransport, bool resetPiccoloServices)
        {
            return new PiccoloProtocolParametersBuilderForBleWithPacketTransport(bleDeviceConnection, this, packetTransport, resetPiccoloServices);
        }

        public IPiccoloProtocolParametersBuilder ForPiccoloBleWithGattCharacteristic(IBleDeviceConnection bleDeviceConnection, Uuid piccoloAccessPointGattCharacteristic, bool resetPiccoloServices)
        {
            return new PiccoloProtocolParametersBuilderForBleWithGattCharacteristic(bleDeviceConnection, this, piccoloAccessPointGattCharacteristic, resetPiccoloServices);
        }
    }
}
