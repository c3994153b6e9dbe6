/*
 * Slave command header of only two bytes, the command code and the bank id. Byte count, word
 * address and interrupt are ignored, and the transfer limit is Int32.MaxValue.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.Protocols.SSI.Wireless
{
    public class WirelessRadioCommandFormattingStrategy : ISlaveCommandFormattingStrategy
    {
        public byte[] CreateSlaveCommandBuffer(byte slaveCommandCode, byte memoryBankId, uint byteCount, int targetWordAddress, byte dspInterrupt = 0)
        {
            return new byte[] { slaveCommandCode, memoryBankId };
        }

        /// <summary>
        /// Matches the two bytes built above.
        /// </summary>
        public int SlaveCommandHeaderByteLength => 2;

        public int MaximumTransferLength => Int32.MaxValue;
    }
}
