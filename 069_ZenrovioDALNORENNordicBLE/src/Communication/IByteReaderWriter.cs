/*
 * Declares the byte-level read, write and flush operations that IInterfaceToProgrammer inherits,
 * and opens this assembly's internal members to the UnitTesting.Utilities assembly.
 */
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

[assembly:InternalsVisibleTo("UnitTesting.Utilities")]

namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
    public interface IByteReaderWriter
    {
        /// <summary>
        /// Writes bytesToWrite bytes of writeBuffer starting at startWriteIdx; with startWriteIdx 4
        /// and bytesToWrite 10, bytes 4 through 13 are written.
        /// </summary>
        Task WriteToBuffer(byte[] writeBuffer, int bytesToWrite, int startWriteIdx = 0);

        Task WriteToBuffer(byte[] writeBuffer, int bytesToWrite, System.Threading.CancellationToken token, int startWriteIdx = 0);

        Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken);

        Task FlushBuffers(params Serial.Config.FlushBufferTarget[] targets);
        Task FlushBuffers(System.Threading.CancellationToken token, params Serial.Config.FlushBufferTarget[] targets);
    }
}
