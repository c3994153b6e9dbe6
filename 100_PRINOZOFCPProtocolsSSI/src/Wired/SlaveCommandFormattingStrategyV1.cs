namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using System;
    using System.Linq;

    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Used for building byte buffers for slave command version 1 format.
    /// </summary>
    /// <remarks>
    /// Slave command version 1 format
    /// ========================================
    /// +-----------+------+-------------+-------------+---------+---------------------------+
    /// | CommandId | dspID|      BCCH   |  BCCL/BCML  | BIEH    | LSB                       |
    /// |           |      |  (count[1]) | (count[0])  | (addr1) |                           |
    /// | LSB       |      | (1 byte)    |  (2 bytes)  |         | TAH/TAM/TAL               |
    /// +-----------+------+-------------+-------------+---------+---------------------------+
    ///                                                           Byte1  Byte2  Byte3  Byte4
    /// </remarks>
    public class SlaveCommandFormattingStrategyV1 : ISlaveCommandFormattingStrategy
    {
        /// <summary>The byte length for the slave command header.</summary>
        private const int CommandHeaderByteLength = 10;

        /// <summary>The maximum number of words this command can transfer.</summary>
        private const long MaximumTransferWordCount = 0xFFFF;

        /// <summary>Gets the maximum length for this command.</summary>
        /// <value>The maximum transfer length for this command.</value>
        public int MaximumTransferLength
        {
            // Returns the word-count limit of 0xFFFF, which is 65535.
            get { return (int)MaximumTransferWordCount; }
        }

        /// <summary>Gets the command header byte length.</summary>
        /// <value>The command header byte length.</value>
        public int SlaveCommandHeaderByteLength
        {
            get { return CommandHeaderByteLength; }
        }

        /// <summary>Creates the slave command buffer for version 1 formatting. Throws when input is invalid.</summary>
        /// <param name="slaveCommandCode">The slave command code.</param>
        /// <param name="memoryBankId">The memory bank identifier.</param>
        /// <param name="byteCount">The byte count.</param>
        /// <param name="targetWordAddress">The target word address.</param>
        /// <param name="dspInterrupt">if set to <c>true</c> the SSI slave interrupt is generated when the operation is complete.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Throws when a targetWordAddress has value not in range 0-0xFFFFFF(specified only with 3 bytes) or
        ///  byteCount is higher than 0xFFFF(maximum supported transfer by the command).
        /// </exception>
        /// <returns>
        /// A byte buffer containing the slave command buffer.
        /// </returns>
        public byte[] CreateSlaveCommandBuffer(byte slaveCommandCode, byte memoryBankId, uint byteCount, int targetWordAddress, byte dspInterrupt = 0)
        {
            // The address must fit in 24 bits because it is sent as three bytes.
            if(targetWordAddress < 0 || targetWordAddress > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException(nameof(targetWordAddress));
            }

            // The count is sent as two bytes, so anything above 0xFFFF would be truncated by the
            // ushort cast below.
            if(byteCount > MaximumTransferWordCount)
            {
                throw new ArgumentOutOfRangeException(nameof(byteCount));
            }

            // The header is 10 bytes: code, bank, count high then low, 24-bit big-endian address,
            // and 3 zero bytes. dspInterrupt is not written into the buffer.
            return new[] { slaveCommandCode, memoryBankId }
                            .Concat(new[] { ((ushort)byteCount).HighByte(), ((ushort)byteCount).LowByte() })
                            .Concat(IntExtensions.To24BitBigEndianInt(targetWordAddress))
                            .Concat(new byte[] { 0, 0, 0 }).ToArray();
        }
    }
}
