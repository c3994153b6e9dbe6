/*
 * Base class that reads and writes single bits of the injected status buffer, each bit given as a
 * one-hot ulong mask. Both methods find the byte that holds the bit and shift the mask down to a
 * mask within that byte.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public abstract class MultiBitFlagStatus
    {
        [NeedsDependency]
        private readonly IStatusBuffer _statusBuffer = null;

        protected bool IsStatusBitSet(ulong bit)
        {
            // A mask with no set bit has no index and is rejected below.
            int? bitIndex = bit.GetSingleNonZeroBitIndex();
            if (!bitIndex.HasValue)
            {
                throw new ArgumentOutOfRangeException(nameof(bit), "Bit must not be 0.");
            }

            // For example, bit 0x0800 has index 11, which gives byte index 1 and byte mask 0x08.
            int index = bitIndex.Value / 8;
            byte byteMask = (byte)(bit >> (8 * index));

            // True only when every bit of the byte mask is set in that byte.
            return ((this._statusBuffer[index] & byteMask) == byteMask);
        }

        protected void SetStatusBit(ulong bit, bool enable)
        {
            int? bitIndex = bit.GetSingleNonZeroBitIndex();
            if (!bitIndex.HasValue)
            {
                throw new ArgumentOutOfRangeException(nameof(bit), "Bit must not be 0.");
            }

            int index = bitIndex.Value / 8;
            byte byteMask = (byte)(bit >> (8 * index));

            if (enable)
            {
                this._statusBuffer[index] = (byte)(this._statusBuffer[index] | byteMask);
            }
            else
            {
                // Clearing ANDs the byte with the inverted mask, so the other bits of the same
                // byte keep their values.
                this._statusBuffer[index] = (byte)(this._statusBuffer[index] & ~byteMask);
            }
        }
    }

}
