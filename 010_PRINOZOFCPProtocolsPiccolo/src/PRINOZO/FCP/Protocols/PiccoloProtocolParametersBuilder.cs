/*
 * Builds a Piccolo protocol for one kind of device connection. Each builder is layered on a base
 * ProtocolParametersBuilder and inherits its factory and logger. The abstract builder holds the
 * settings all variants share: a reset flag fixed at construction, plus an optional application id
 * and an optional protocol version, both set through chaining With methods before creation. Each
 * concrete builder supplies its connection. In CreatePiccoloProtocolAsync it resolves the
 * application id, checks it with FirmwareProtocolFactory.ThrowIfNotASupportedPiccoloAppId, and
 * then hands its connection-specific arguments to the matching factory overload.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols.Exceptions;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Derived builders must provide DeviceConnection, because GetApplicationId relies on it
    /// whenever no id was set explicitly.
    /// </summary>
    public abstract class PiccoloProtocolParametersBuilder : ProtocolParametersBuilder, IPiccoloProtocolParametersBuilder
    {
        protected readonly bool ResetPiccoloServices;
        /// <summary>
        /// Null until WithApplicationId is called; while it is null, the id is read from the device
        /// instead.
        /// </summary>
        private int? _applicationId;

        protected PiccoloProtocolParametersBuilder(ProtocolParametersBuilder baseBuilder, bool resetPiccoloServices)
            : base(baseBuilder)
        {
            ResetPiccoloServices = resetPiccoloServices;
        }

        /// <summary>
        /// Returns the same builder so calls can be chained; a later call overwrites the earlier
        /// id.
        /// </summary>
        public IPiccoloProtocolParametersBuilder WithApplicationId(int applicationId)
        {
            _applicationId = applicationId;
            return this;
        }

        /// <summary>
        /// An explicitly set id always wins and causes no device traffic. Only when it is null is
        /// the device asked through IdentifyApplicationIdAsync, and only that path uses
        /// identifyCommandFactory. The result is not stored, so each call without an explicit id
        /// queries the device again.
        /// </summary>
        protected async Task<int> GetApplicationId(IIdentifyCommandFactory identifyCommandFactory = null)
        {
            return _applicationId ?? await DeviceConnection.IdentifyApplicationIdAsync(Logger, identifyCommandFactory).ConfigureAwait(false);
        }

        public IPiccoloProtocolParametersBuilder WithPiccoloProtocolVersion(Version protocolVersion)
        {
            // Stays null unless this is called, and that null value is passed on to the factory as
            // is.
            PiccoloProtocolVersion = protocolVersion;
            return this;
        }

        protected abstract IDeviceConnection DeviceConnection { get; }
        protected Version PiccoloProtocolVersion { get; private set; }
        public abstract Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IIdentifyCommandFactory identifyCommandFactory = null);
    }

    /// <summary>
    /// Variant that reaches the device over BLE through a packet transport supplied by the caller.
    /// </summary>
    internal class PiccoloProtocolParametersBuilderForBleWithPacketTransport
        : PiccoloProtocolParametersBuilder
    {
        private readonly IBleDeviceConnection _bleDeviceConnection;
        private readonly IPacketTransport _packetTransport;

        internal PiccoloProtocolParametersBuilderForBleWithPacketTransport(IBleDeviceConnection bleDeviceConnection, ProtocolParametersBuilder baseBuilder, IPacketTransport packetTransport, bool resetServices)
            : base(baseBuilder, resetServices)
        {
            _bleDeviceConnection = bleDeviceConnection;
            // A null transport fails here at construction rather than later inside the factory.
            packetTransport.ThrowIfNull(nameof(packetTransport));
            _packetTransport = packetTransport;
        }

        protected override IDeviceConnection DeviceConnection => _bleDeviceConnection;

        public override async Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IIdentifyCommandFactory identifyCommandFactory = null)
        {
            // The id is resolved before it is validated. With no explicit id the device is queried
            // first, and an unsupported id throws before any protocol object is built.
            var applicationId = await GetApplicationId(identifyCommandFactory).ConfigureAwait(false);
            FirmwareProtocolFactory.ThrowIfNotASupportedPiccoloAppId(applicationId, DeviceConnection.GetType());
            return await Factory.CreatePiccoloProtocolAsync(_bleDeviceConnection, applicationId, _packetTransport, ResetPiccoloServices, PiccoloProtocolVersion, Logger).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Variant that addresses the device over BLE through the given GATT characteristic id instead
    /// of a packet transport.
    /// </summary>
    internal class PiccoloProtocolParametersBuilderForBleWithGattCharacteristic
        : PiccoloProtocolParametersBuilder
    {
        private readonly IBleDeviceConnection _bleDeviceConnection;
        private readonly Uuid _piccoloAccessPointGattCharacteristic;

        internal PiccoloProtocolParametersBuilderForBleWithGattCharacteristic(IBleDeviceConnection bleDeviceConnection, ProtocolParametersBuilder baseBuilder, Uuid piccoloAccessPointGattCharacteristic, bool resetServices)
            : base(baseBuilder, resetServices)
        {
            _bleDeviceConnection = bleDeviceConnection;
            _piccoloAccessPointGattCharacteristic = piccoloAccessPointGattCharacteristic;
        }

        protected override IDeviceConnection DeviceConnection => _bleDeviceConnection;

        public override async Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IIdentifyCommandFactory identifyCommandFactory = null)
        {
            var applicationId = await GetApplicationId(identifyCommandFactory).ConfigureAwait(false);
            FirmwareProtocolFactory.ThrowIfNotASupportedPiccoloAppId(applicationId, DeviceConnection.GetType());
            return await Factory.CreatePiccoloProtocolAsync(
                _bleDeviceConnection,
                applicationId,
                _piccoloAccessPointGattCharacteristic,
                ResetPiccoloServices,
                PiccoloProtocolVersion,
                Logger).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Variant for wired connections; it passes neither a transport nor a characteristic to the
    /// factory.
    /// </summary>
    internal class PiccoloProtocolParametersBuilderForWired : PiccoloProtocolParametersBuilder
    {
        private readonly IWiredDeviceConnection _wiredDeviceConnection;

        internal PiccoloProtocolParametersBuilderForWired(IWiredDeviceConnection wiredDeviceConnection, bool resetServices, ProtocolParametersBuilder baseBuilder) : base(baseBuilder, resetServices)
        {
            // The wired connection is checked eagerly because every later step, including the id
            // lookup, goes through it.
            wiredDeviceConnection.ThrowIfNull(nameof(wiredDeviceConnection));
            _wiredDeviceConnection = wiredDeviceConnection;
        }

        protected override IDeviceConnection DeviceConnection => _wiredDeviceConnection;

        public override async Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IIdentifyCommandFactory identifyCommandFactory = null)
        {
            var applicationId = await GetApplicationId(identifyCommandFactory).ConfigureAwait(false);
            FirmwareProtocolFactory.ThrowIfNotASupportedPiccoloAppId(applicationId, _wiredDeviceConnection.GetType());
            return await Factory.CreatePiccoloProtocolAsync(
                _wiredDeviceConnection,
                applicationId,
                PiccoloProtocolVersion,
                Logger).ConfigureAwait(false);
        }
    }
}
