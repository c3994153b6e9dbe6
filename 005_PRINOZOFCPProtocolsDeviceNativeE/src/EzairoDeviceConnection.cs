/*
 * Wraps a wired device connection so that every send, receive and connection check runs on the
 * shared device task queue, with the I2C address defaulting to the debug port when the caller
 * gives none. Before each send, if the last known status says the DSP is running and the bytes are
 * not the status-read command, the status is refreshed first. Status reads take two bytes, store
 * them in the injected status buffer and build an EzairoStatus from that buffer, so other
 * components reading the buffer see the same state. The dependency fields are filled by
 * attribute-driven injection, not by the constructor.
 */
namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Protocols.Commands;

    public class EzairoDeviceConnection : IEzairoDeviceConnection
    {
        /// <summary>
        /// The wrapped connection, owned by this object and disposed in Dispose.
        /// </summary>
        private readonly IWiredDeviceConnection _deviceConnection;

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;

        [NeedsDependency]
        private readonly IStatusBuffer _statusBuffer;

        [NeedsDependency]
        private readonly IRefreshStatusCommand _refreshStatusCommand;

        [NeedsDependency]
        private readonly IDspRunningStatusToggle _dspRunningStatusCommand;

        private bool _disposed;

        public EzairoDeviceConnection(IWiredDeviceConnection wrappedConnection)
        {
            // A null connection is rejected here, so the forwarding members below can use the
            // field without a null check.
            this._deviceConnection = wrappedConnection.ThrowIfNull(nameof(wrappedConnection));
        }

        #region IWiredDeviceConnection
        /// <summary>
        /// Identity and limit properties are forwarded directly by casting to the interface that
        /// declares each one, without going through the task queue.
        /// </summary>
        public Side Side => ((IPhysicalDeviceConnection)this._deviceConnection).Side;

        public bool IsWireless => ((IPhysicalDeviceConnection)this._deviceConnection).IsWireless;

        public DeviceAddress DeviceAddress => ((IHasDeviceAddress)this._deviceConnection).DeviceAddress;

        public DateTimeOffset ConnectionStartTime => ((IDeviceConnection)this._deviceConnection).ConnectionStartTime;

        public uint MaximumMessageLengthBytes => ((IConnectionMaximumMessageLengthTrait)this._deviceConnection).MaximumMessageLengthBytes;

        public IHasSerialNumber ProgrammerId => ((IPhysicalDeviceConnection)this._deviceConnection).ProgrammerId;

        public void Send(IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            this.SendAsync(buffer, i2CAddress).AwaitSynchronously();
        }

        public Task SendAsync(IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            return this._deviceQueue.RunTaskAsync(() =>
            {
                // The sequence is turned into an array once, because it is both compared with the
                // status-read command and sent.
                byte[] bytes = buffer.AsArray();

                // Zenrovio app does status case commands before sending the messages.
                if (this._dspRunningStatusCommand.IsDspRunning
                    && !bytes.SequenceEqual(EzairoStatusCommand.ReadStatusCommand))
                {
                    this._refreshStatusCommand.RefreshStatus();
                }
                
                // Address 0x60 (DebugPortI2cAddress) is used whenever i2CAddress is null.
                this._deviceConnection.Send(bytes, i2CAddress ?? EzairoProtocol.DebugPortI2cAddress);
            });
        }

        public byte[] Receive(int byteCount, int? i2CAddress = null)
        {
            return this.ReceiveAsync(byteCount, i2CAddress).AwaitSynchronously();
        }

        public Task<byte[]> ReceiveAsync(int byteCount, int? i2CAddress = null, bool allowLogging = true, CancellationToken cancellationToken = new CancellationToken())
        {
            // Queued like sends, with the same debug-port default for the I2C address.
            return this._deviceQueue.RunTaskAsync(() => this._deviceConnection.ReceiveAsync(byteCount, i2CAddress ?? EzairoProtocol.DebugPortI2cAddress, allowLogging, default(CancellationToken)));
        }
        #endregion

        public EzairoStatus ReceiveEzairoStatus()
        {
            return this.ReceiveEzairoStatusAsync().AwaitSynchronously();
        }

        public Task<EzairoStatus> ReceiveEzairoStatusAsync()
        {
            return this._deviceQueue.RunTaskAsync(() => 
            {
                // Exactly two bytes are read, matching the two-byte StatusBuffer that
                // EzairoProtocol registers.
                byte[] bytes = this.Receive(2);
                this._statusBuffer.SetBufferState(bytes);

                // The status is built from the buffer's state after the update rather than from
                // the raw bytes.
                return new EzairoStatus(this._statusBuffer.BufferState);
            });
        }

        public bool IsConnected()
        {
            return this.IsConnectedAsync().AwaitSynchronously();
        }

        public Task<bool> IsConnectedAsync()
        {
            return this._deviceQueue.RunTaskAsync(() => ((IDeviceConnection)this._deviceConnection).IsConnectedAsync());
        }
        #region IDisposable implementation
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls dispose the wrapped connection only once; the
        /// disposing argument does not change what happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            this._disposed = true;
            this._deviceConnection.Dispose();
        }
        #endregion

        public Task<bool> IsZenrovioAidAsync()
        {
            return this._deviceQueue.RunTaskAsync(() => ((IDeviceConnection)this._deviceConnection).IsZenrovioAidAsync());
        }
    }
}
