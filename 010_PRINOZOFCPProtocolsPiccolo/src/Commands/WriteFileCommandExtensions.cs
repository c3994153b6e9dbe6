/*
 * Writes a byte list to a device file in consecutive chunks, sending each with its starting offset
 * and awaiting every write before sending the next.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public static class WriteFileCommandExtensions
    {
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.WriteFileV1 instead.")]
        public static async Task WriteDataToFileAsync(this IWriteFileCommand writeFileCommand, IReadOnlyList<byte> dataBytesToWrite, IDeviceConnection connection)
        {
            // Chunks hold at most 493 bytes; over BLE the limit drops to the connection's MTU
            // minus 6 when that is smaller, so an MTU of 247 gives 241.
            var defaultMaximumPacketPayloadSize = 493;
            if(connection is IBleDeviceConnection bleConnection)
            {
                defaultMaximumPacketPayloadSize = Math.Min(bleConnection.MaximumTransmissionUnit - 6, defaultMaximumPacketPayloadSize);
            }
            
            int byteOffset = 0;
            int remainingBytesToWrite = dataBytesToWrite.Count;
            // For example, 1000 bytes over that BLE link go out at offsets 0, 241, 482, 723 and
            // 964, with the last chunk holding 36 bytes; an empty list sends nothing.
            while(remainingBytesToWrite > 0)
            {
                int numberOfBytesToWrite = Math.Min(remainingBytesToWrite, defaultMaximumPacketPayloadSize);
                var slicedFileBytes = dataBytesToWrite.Skip(byteOffset).Take(numberOfBytesToWrite).AsReadOnlyList();
                await writeFileCommand.WriteFileAsync(byteOffset, slicedFileBytes).ConfigureAwait(continueOnCapturedContext: false);
                byteOffset += numberOfBytesToWrite;
                remainingBytesToWrite -= numberOfBytesToWrite;
            }
        }
    }
}
