/*
 * Describes the version response: device class, LPI family, major and minor bytes, a ushort
 * identifier, and a method returning its bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetVersionV1Response
    {
        byte DeviceClass { get; }
        byte LpiFamily { get; }
        byte Major { get; }
        byte Minor { get; }
        ushort Identifier { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
