/*
 * A periodic SpO2 record with typed frames holding a byte saturation value and four quality flags.
 * The members mirror the on-demand SpO2 frame, but the types are distinct, so handling code must
 * be written against each one.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsPeriodicSpO2ModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<IMmsPeriodicSpO2ModalityV1Frame> Frame { get; }
        string ToString(bool includeFrames);
    }

    public interface IMmsPeriodicSpO2ModalityV1Frame
    {
        byte Spo2 { get; }
        bool LowSignalQuality { get; }
        bool ExcessiveMotion { get; }
        bool Immature { get; }
        bool LowReading { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
