using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
    /// <summary>
    ///     A simple wrapper over an immediate response to a Bluegiga command.
    /// </summary>
    internal class ImmediateResponseCommandTransaction : IImmediateResponseCommandTransaction
    {
        /// <summary>
        ///     The response code the target device returned.
        /// </summary>
        public int ImmediateReturnCode { get; set; }

        /// <summary>
        ///     The optional payload returned from the device that needs to persist past a temporary response buffer
        ///     being disposed of.
        /// </summary>
        public ReadOnlyMemory<byte> OptionalImmediateResponsePayload { get; set; }
    }
}
