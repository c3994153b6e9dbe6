namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using System;
    using System.Linq;

    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Used for building byte buffers for slave command version 2 format.
    /// </summary>
    /// <remarks>
    /// Slave command version 2 format
    ///  =======================================
    /// +-----------+------+-------------+-----------+---------+---------------------------+
    /// | CommandId | dspID|  LSB        |  LSB      | LSB     | LSB                       |
    /// |           |      |  (count[2]) | (count[1])| (count[0])|                       |
    /// | LSB       |      | (1 byte)    |  (1 byte) | (1 byte)|                           |
    /// +-----------+------+-------------+-----------+---------+---------------------------+
    ///
    /// +-----------------+-----------------+----------+
    /// |  LSB            |  LSB            | 0x0A     |
    /// |    (addr2)      |   (addr1)       | (addr0)  |
    /// |    (1 byte)     |    (1 byte)     | (1 byte) |
    /// +---------------------------------- +----------+
    ///  Byte1  Byte2  Byte3  Byte4  Byte5  Byte6 Byte7  Byte8
    /// </remarks>
    public class SlaveCommandFormattingStrategyV2 : ISlaveCommandFormattingStrategy
    {
        /// <summary>The byte length for the slave command header.</summary>
        private const int CommandHeaderByteLength = 10;

        /// <summary>The maximum number of words this command can transfer.</summary>
        private const long MaximumTransferWordCount = 0xFFFFFF;

        /// <summary>Gets the maximum number of words this formatting strategy can process in a single transfer.</summary>
        /// <value>The maximum transfer length for this strategy.</value>
        public int MaximumTransferLength
        {
            // Returns 0xFFFFFF, which is 16777215, the largest value a 3-byte count can hold.
            get { return (int)MaximumTransferWordCount; }
        }

        /// <summary>Gets the command header byte length.</summary>
        /// <value>The command header byte length.</value>
        public int SlaveCommandHeaderByteLength
        {
            get { return CommandHeaderByteLength; }
        }

        /// <summary>Creates the slave command version buffer. Throws when input is invalid.</summary>
        /// <param name="slaveCommandCode">The slave command code.</param>
        /// <param name="memoryBankId">The memory bank identifier.</param>
        /// <param name="byteCount">The byte count.</param>
        /// <param name="targetWordAddress">The target word address.</param>
        /// <param name="dspInterrupt">if true the SSI slave interrupt is generated when the operation is complete.</param>
        /// <returns>
        /// A byte buffer containing the slave command buffer.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if targetWordAddress is negative or too large for this protocol version.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if byteCount is too large for this protocol version.
        /// </exception>
        public byte[] CreateSlaveCommandBuffer(byte slaveCommandCode, byte memoryBankId, uint byteCount, int targetWordAddress, byte dspInterrupt = 0)
        {
            if (targetWordAddress < 0 || targetWordAddress > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException(nameof(targetWordAddress));
            }

            // The count is written as 24 bits, so values above 0xFFFFFF would not fit.
            if (byteCount > MaximumTransferWordCount)
            {
                throw new ArgumentOutOfRangeException(nameof(byteCount));
            }

            // The header is 10 bytes: code, bank, 3-byte count, 3-byte address, and 2 zero bytes.
            // dspInterrupt is ignored here as well.
            return new[] { slaveCommandCode, memoryBankId }         // Command + memory bank
                .Concat(byteCount.To24BitBigEndianInt())            // Address range (count[2]+count[1]+count[0])
                .Concat(targetWordAddress.To24BitBigEndianInt())    // Address Internal/External
                .Concat(new byte[2]).ToArray();                     // Reserved
        }
    }
}
