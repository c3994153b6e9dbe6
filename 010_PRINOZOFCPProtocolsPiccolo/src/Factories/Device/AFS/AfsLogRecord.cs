/*
 * Holds one log record read from an AFS file: its index and raw bytes, both fixed at construction.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS
{
    public class AfsLogRecord
    {
        public int Index { get; }
        public IReadOnlyList<byte> Data { get; }

        public AfsLogRecord(int index, IReadOnlyList<byte> data)
        {
            Index = index;
            Data = data;
        }
    }
}
