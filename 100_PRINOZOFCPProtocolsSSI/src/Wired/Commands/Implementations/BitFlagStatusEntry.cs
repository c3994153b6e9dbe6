/*
 * Binds one mask to the inherited multi-bit status storage, so each derived flag reads and writes
 * only its own bit.
 */
using System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public abstract class BitFlagStatusEntry : MultiBitFlagStatus
    {
        private readonly ulong _bit;

        protected BitFlagStatusEntry(ulong bit)
        {
            // Zero is rejected because a zero mask selects no bit and the flag could never read as
            // set.
            if (bit == 0)
                throw new ArgumentOutOfRangeException(nameof(bit), "Bit must not be 0.");
            _bit = bit;
        }

        protected bool IsStatusSet { get => IsStatusBitSet(_bit); set => SetStatusBit(_bit, value); }
    }
}
