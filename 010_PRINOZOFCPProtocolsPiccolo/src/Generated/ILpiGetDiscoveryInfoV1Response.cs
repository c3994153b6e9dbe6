/*
 * Describes the discovery-info response: a major and a minor version byte, additional data bytes,
 * and a method returning its bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetDiscoveryInfoV1Response
    {
        byte VersionMajor { get; }
        byte VersionMinor { get; }
        /// <summary> The additional byte data.
        /// </summary>
        IReadOnlyList<byte> Data { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
