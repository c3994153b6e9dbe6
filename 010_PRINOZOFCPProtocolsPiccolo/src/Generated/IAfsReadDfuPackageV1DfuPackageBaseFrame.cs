using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1DfuPackageBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        /// <summary>
        /// ParcelData is the opaque payload between a Begin frame and its End frame.
        /// </summary>
        IReadOnlyList<byte> ParcelData { get; }
        ushort Crc { get; }
    }
}
