/*
 * Chooses which serial buffer a flush clears: incoming or outgoing bytes.
 */
using System.IO.Ports;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config
{
    public enum FlushBufferTarget
    {
        ReadBuffer,
        WriteBuffer
    }
}
