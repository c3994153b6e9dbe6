/*
 * Defines the native protocol for this DSP: three memory banks, a fixed debug-port I2C address, a
 * 16-bit word-address limit and a command set built on demand. CreateCommandSet wraps the raw
 * connection in an EzairoDeviceConnection and a transactional connection driven by a started
 * communication queue. It then hands those helper objects, together with the public commands, to
 * the dependency resolver, so that [NeedsDependency] fields on all of them are filled from one
 * another. Only the commands listed in CreateAndResolvePublicCommands are exposed through the
 * returned container, while the queue and the transactional connection are tracked and disposed by
 * this class.
 */
namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Protocols.BufferLength;

    public class EzairoProtocol : Protocol
    {
        /// <summary>
        /// Used by EzairoDeviceConnection whenever a caller passes no I2C address.
        /// </summary>
        public const int DebugPortI2cAddress = 0x60;

        /// <summary>
        /// Word addresses must fit in two bytes, and the read and execute commands check against
        /// this limit.
        /// </summary>
        public const uint MaximumWordAddress = 0xFFFF;

        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties { get; } = new Dictionary<MemoryIdentifier, MemoryProperties>
            {
                { MemoryIdentifier.Xram, new MemoryProperties(1, 3) },
                { MemoryIdentifier.Yram, new MemoryProperties(2, 3) },
                { MemoryIdentifier.Pram, new MemoryProperties(3, 4) }
            };

        private readonly ICategorizedLogger _logger;

        private readonly IWiredDeviceConnection _deviceConnection;

        private bool _disposed;

        /// <summary>
        /// Objects created in CreateCommandSet that this class owns; Dispose releases them in the
        /// order they were added, the queue first.
        /// </summary>
        private readonly List<IDisposable> _disposablePrivateInstances = new List<IDisposable>();

        public EzairoProtocol(IWiredDeviceConnection deviceConnection, ICategorizedLogger logger)
        {
            this._logger = logger;
            this._deviceConnection = deviceConnection;
        }

        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            // Returns false for every application id, so no application id selects this protocol.
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            // Set before the loop, so a second call returns early even if one of the disposals
            // threw.
            this._disposed = true;
            foreach (var disposableInstance in this._disposablePrivateInstances)
            {
                disposableInstance.Dispose();
            }
        }

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // Starts from a constant 500-byte buffer that is limited according to the connection.
            IProtocolBufferLengthTrait protocolBufferLength = new ConstantProtocolBufferLength(500).LimitBufferSizeDueToConnection(this._deviceConnection);

            var deviceConnection = new EzairoDeviceConnection(this._deviceConnection);
            // The queue is started here, before any command can put work on it.
            ICommunicationQueue queue = new CommunicationQueue(nameof(EzairoDeviceConnection), this._logger).Start();
            var transactionalConnection = new TransactionalEzairoDeviceConnection(deviceConnection, queue);
            this._disposablePrivateInstances.Add(queue);
            this._disposablePrivateInstances.Add(transactionalConnection);

            // These objects act as dependency providers but are not exposed in the returned
            // container, even though the local array is named publicCommands.
            object[] publicCommands = {
                transactionalConnection,
                protocolBufferLength,
                new StatusBuffer(2),
                new EzairoSecurityModeCommand(),
                new EzairoExecuteFromAddressCommand(),
                this._logger
            };

            return this.CreateAndResolvePublicCommands(publicCommands);
        }

        private DependencyResolvingContainer CreateAndResolvePublicCommands(object[] privateCommands)
        {
            // The boot loader is given this protocol instance as the container for the Cfx core.
            var cores = new Dictionary<EzarioCore, ComponentContainer> { { EzarioCore.Cfx, this } };
            var ezarioBootLoader = new EzarioBootLoader(cores, this._logger);

            var publicCommands = new object[]
            {
                ezarioBootLoader,
                new CoreBootLoader(),
                new EzairoRecoveryImageProvider(new CfxFileLoader(this.MemoryBankProperties)),
                new EzairoStatusCommand(),
                new EzairoReadCommand(),
                new EzairoWriteCommand(),
                new EzairoSystemIdentificationCommand(),
                new EzairoStartStopCfxCoreCommand(),
                new SuppliedMemoryBankPropertyProvider(this.MemoryBankProperties),
            };

            // Resolution runs over the public and private objects together, so a public command
            // can depend on a private one such as the transactional connection or the status
            // buffer.
            DependencyResolver.Resolve(publicCommands.Concat(privateCommands), null, null, null, this._logger);
            // The container is built from the public list alone.
            return new DependencyResolvingContainer(publicCommands, null, null, null, null, this._logger);
        }
    }
}
