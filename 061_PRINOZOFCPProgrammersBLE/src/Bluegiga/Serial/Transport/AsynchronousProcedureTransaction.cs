/*
 * Holds the outcome of an asynchronous Bluegiga procedure: the immediate return code and payload
 * from the command's direct reply, the final status code, and the events collected in between.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
    public class AsynchronousProcedureTransaction<T> : IAsynchronousProcedureTransaction<T> where T : IBluegigaEventResponse
    {
        public int ImmediateReturnCode { get; set; } = 0;
        public ReadOnlyMemory<byte> OptionalImmediateResponsePayload { get; set; }
        public int FinalReturnCode { get; set; }
        /// <summary>
        /// Starts as an empty list so an instance whose events were never assigned exposes no null.
        /// </summary>
        public IReadOnlyList<T> EventResponses { get; set; } = new List<T>();
    }
}
