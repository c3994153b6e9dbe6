/*
 * Builds a five-byte header: the command code, a zero byte where other strategies place the bank
 * id, then the byte count from To24BitBigEndianInt. Bank id, address and interrupt are ignored.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.Protocols.SSI.Wireless
{
    public class WirelessSetParametersSlaveCommandFormattingStrategy : ISlaveCommandFormattingStrategy
    {
        public byte[] CreateSlaveCommandBuffer(byte slaveCommandCode, byte memoryBankId, uint byteCount, int targetWordAddress, byte dspInterrupt = 0)
        {
            return new[] { slaveCommandCode, (byte)0 }.Concat(byteCount.To24BitBigEndianInt()).ToArray();
        }

        public int SlaveCommandHeaderByteLength => 5;

        /// <summary>
        /// Equals 0xffffff, the largest count that fits in three bytes.
        /// </summary>
        public int MaximumTransferLength => 16777215;
    }
}
