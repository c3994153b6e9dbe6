/*
 * Contract for GATT procedures tied to a connection handle. Executing one yields the transaction's
 * event results together with the procedure-complete event that closed it.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    public interface IAsynchronousGattProcedureCommand<TEvent> : IHasConnectionHandle, IAsynchronousCommand<TEvent> where TEvent : IBluegigaEventResponse
    {
        Task<IAsynchronousGattProcedureTransaction<TEvent>> ExecuteGattProcedureCommandAsync();
    }

    public interface IAsynchronousGattProcedureTransaction<TEvent> where TEvent : IBluegigaEventResponse
    {
        IAsynchronousProcedureTransaction<TEvent> TransactionResults { get; }
        GattProcedureCompleteEvent ProcedureCompleteEvent { get; }
    }
}
