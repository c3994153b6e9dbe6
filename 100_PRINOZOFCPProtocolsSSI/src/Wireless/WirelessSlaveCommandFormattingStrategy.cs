/*
 * Builds an eight-byte header: the command code, the bank id, then the byte count and the word
 * address, each as 24-bit big-endian values. dspInterrupt is ignored.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.Protocols.SSI.Wireless
{
    public class WirelessSlaveCommandFormattingStrategy : ISlaveCommandFormattingStrategy
    {
        public byte[] CreateSlaveCommandBuffer(byte slaveCommandCode, byte memoryBankId, uint byteCount, int targetWordAddress, byte dspInterrupt = 0)
        {
            if (targetWordAddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(targetWordAddress));
            }

            // The address plus the count must stay within 0xffffff; for example, address 0xfffff0
            // with 0x20 bytes is rejected.
            if (targetWordAddress + byteCount > 0xffffff)
            {
                throw new ArgumentOutOfRangeException(nameof(byteCount));
            }

            return new[] { slaveCommandCode, memoryBankId }.Concat(byteCount.To24BitBigEndianInt()).Concat(targetWordAddress.To24BitBigEndianInt()).ToArray();
        }

        /// <summary>
        /// Two single bytes plus two three-byte fields make eight.
        /// </summary>
        public int SlaveCommandHeaderByteLength => 8;

        public int MaximumTransferLength => 0xffffff;
    }
}
