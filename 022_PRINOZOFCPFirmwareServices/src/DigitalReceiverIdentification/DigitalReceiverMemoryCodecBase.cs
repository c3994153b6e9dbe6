using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification
{
    /// <summary>
    /// Base class containing members and methods shared between the encoder and decoder for Digital receiver identification
    /// </summary>
    public abstract class DigitalReceiverMemoryCodecBase
    {
        /// <summary>
        /// minimum TLV length field value length (2 byte field type, 2 byte field length,
        /// 1-byte field spare, and a data field of at least 1 byte).
        /// </summary>
        protected const int MinimumTLVFieldLength = 5;

        /// <summary>
        /// The command used to read memory from the system.
        /// </summary>
        protected readonly ISysReadMemoryV1Command ReadSystemMemoryCommand;

        /// <summary>
        /// The magic number required to determine whether the given memory offset has a valid keyword
        /// </summary>
        public int HeaderKeywordMagicValue { get; } = 0x64A9;


        /// <summary>
        /// Constructs a base class with the given CommandFactory
        /// </summary>
        /// <param name="readSystemMemoryCommand"></param>
        protected DigitalReceiverMemoryCodecBase(ISysReadMemoryV1Command readSystemMemoryCommand)
        {
            ReadSystemMemoryCommand =
                readSystemMemoryCommand.ThrowIfNull(nameof(readSystemMemoryCommand));
        }

        /// <summary>
        /// Reads a receiver data area header value from the given starting offset.
        /// </summary>
        /// <param name="startingOffset">The starting offset for the start of the receiver data area</param>
        /// <returns></returns>
        protected async Task<IReceiverDataAreaHeader> ReadReceiverDataAreaHeaderAsync(
            int startingOffset = 0)
        {
            // This is the byte count of the header read; the header keyword sits in the first two
            // bytes.
            const int recvDataOffset = 0x11;

            var rawHeaderBytes = await ReadSystemMemoryCommand
                .ReadMemoryAsync(MemoryTargetIdsV1.RicNvm, recvDataOffset, (ushort)startingOffset)
                .ConfigureAwait(false);
            var keyword = rawHeaderBytes.GetUInt16(0);
            // Any other keyword is treated as an absent or unprogrammed data area and aborts the
            // read.
            if (keyword != HeaderKeywordMagicValue)
            {
                throw new InvalidOperationException(
                    $"Receiver EEPROM returned value of {keyword} instead of {HeaderKeywordMagicValue} as the keyword value.");
            }

            return new ReceiverDataAreaHeader(rawHeaderBytes);
        }
    }
}
