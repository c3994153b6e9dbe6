/*
 * Defines the connection contracts shared by ports and peripherals. IConnectable opens, waits for
 * and closes a link, with optional timeouts and cancellation. IConnectionGate tracks live
 * peripheral connections behind a gate that can be shut or opened. Small enums describe GATT
 * attribute permissions, encryption needs and client characteristic configuration values.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Zenrovio.DALNOREN.NordicBLE.Peripheral;

namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
    public interface IConnectable : IAsyncDisposable
    {
        bool IsOpen { get; }

        Task WaitForOpen(CancellationToken token);

        Task OpenConnection(TimeSpan maxWait);
        Task OpenConnection(TimeSpan maxWait, CancellationToken token);

        Task CloseConnection();
        Task CloseConnection(CancellationToken token);
    }

    public interface IConnectionGate
    {
        Task CheckIsGateOpenAndWaitForAccess(CancellationToken token);

        Task AddLiveConnection(IBLEPeripheral peripheral);

        Task ReportConnectionClosedAsync(IBLEPeripheral peripheral);
        void ReportConnectionClosed(IBLEPeripheral peripheral);

        Task MarkGateAsShut(CancellationToken token);
        Task MarkGateAsOpen(CancellationToken token);

        Task CloseAllActiveConnections();

        Task ClearConnectionMapIfShut();
    }

    public interface IHasProgrammerIdentifier
    {
        string Name { get; }
    }

    public enum GATTAttributePermissions
    {
        None = 0,
        Readable = 1,
        Writable = 2,
        /// <summary>
        /// Equals 3, the bitwise OR of Readable (1) and Writable (2), so AND-ing it with either bit
        /// still gives a nonzero result.
        /// </summary>
        ReadAndWritable = Readable | Writable
    }

    public enum GATTAttributeEncryptReqs
    {
        None = 0,
        Encrypted = 1,
        AuthenticatedEncrypted = 2
    }

    public enum CCCDValues : byte
    {
        Off = 0,
        /// <summary>
        /// Notify and Indicate take the implicit values 1 and 2, so NotifyAndIndicate follows as 3,
        /// their bitwise OR.
        /// </summary>
        Notify, Indicate,
        NotifyAndIndicate
    }
}
