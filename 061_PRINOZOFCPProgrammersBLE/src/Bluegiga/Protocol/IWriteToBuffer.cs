/*
 * Writes an item's bytes into a buffer sized by DataLength.
 */
using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    public interface IWriteToBuffer : IHasDataLength
    {
        void WriteToBuffer(in Span<byte> buffer);
    }
}
