/*
 * Holds the two results of a GATT procedure: its procedure-complete event and the transaction
 * returned by the agent.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    public class AsynchronousGattProcedureTransaction<TEvent> : IAsynchronousGattProcedureTransaction<TEvent> where TEvent : IBluegigaEventResponse
    {
        /// <summary>
        /// Leaves both properties at their default values; the setters are private, so nothing
        /// outside this class can fill them in later.
        /// </summary>
        public AsynchronousGattProcedureTransaction()
        {

        }

        public AsynchronousGattProcedureTransaction(GattProcedureCompleteEvent procedureCompleteEvent, IAsynchronousProcedureTransaction<TEvent> transactionResult)
        {
            ProcedureCompleteEvent = procedureCompleteEvent;
            TransactionResults = transactionResult;
        }

        public GattProcedureCompleteEvent ProcedureCompleteEvent { get; private set; }

        public IAsynchronousProcedureTransaction<TEvent> TransactionResults { get; private set; }
    }
}
