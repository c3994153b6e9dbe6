/*
 * Reads a variable-length block from the device's receiver data area in two steps. The first read
 * fetches 5 bytes starting at address 5 and takes the first three as the block size, most
 * significant byte first. The second read fetches that many bytes starting at address 0. If either
 * read reports a non-zero status, the method returns null.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// A slave command that gets the Digital Receiver Data from the DUT.
    /// </summary>
    public class GetDigitalReceiverDataCommand : IGetDigitalReceiverDataCommand
    {
        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _processor;

        /// <inheritdoc />
        public byte[] GetDigitalReceiverData()
        {
            var size = ReadFromReceiverDataArea(5, 5);
            if (size == null)
            {
                return null;
            }

            // The three size bytes are reordered for BitConverter on a little-endian machine. For
            // example, size {0x00, 0x01, 0x00} becomes {0x00, 0x01, 0x00, 0x00}, which ToInt32
            // reads as 0x100, that is 256.
            var sizeInt = BitConverter.ToInt32(new[] { size[2], size[1], size[0], (byte)0x00 }, 0);
            return ReadFromReceiverDataArea(sizeInt, 0);
        }

        private byte[] ReadFromReceiverDataArea(int numberOfBytesToRead, uint startingAddress)
        {
            // Only the low three bytes of the count and of the address are placed in the command,
            // highest first. Values above 0xFFFFFF lose their top byte.
            var numberOfBytesToReadBytes = BitConverter.GetBytes(numberOfBytesToRead);
            
            var startingAddressBuffer = BitConverter.GetBytes(startingAddress);
            var commandBuffer = new[]
                                    {
                                        GetReceiverTypeCommand.ExecReceiverCommand,
                                        (byte)0x01, numberOfBytesToReadBytes[2],
                                        numberOfBytesToReadBytes[1],
                                        numberOfBytesToReadBytes[0],
                                        startingAddressBuffer[2],
                                        startingAddressBuffer[1],
                                        startingAddressBuffer[0]
                                    };

            // One extra byte is requested because the reply starts with a status byte ahead of the
            // data.
            var result = _processor.ProcessSlaveCommand(commandBuffer, numberOfBytesToRead + 0x01);

            // Returns a non zero value if an error has occurred.
            if (result[0] != 0x00)
            {
                return null;
            }

            // The status byte is dropped, so the caller receives only the numberOfBytesToRead data
            // bytes.
            return result.Skip(1).ToArray();
        }
    }
}
