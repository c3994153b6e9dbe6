/*
 * A BLE stream statistics record whose frames are exposed as typed objects rather than raw bytes.
 * Each frame carries a stream-start flag, the packet error rate as bytes, and its own GetBytes.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsBleStreamStatisticsModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<IMmsBleStreamStatisticsModalityV1Frame> Frame { get; }
        string ToString(bool includeFrames);
    }

    public interface IMmsBleStreamStatisticsModalityV1Frame
    {
        bool DataFlagStreamStart { get; }
        IReadOnlyList<byte> PacketErrorRate { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
