/*
 * Describes one bond-key record of a ReadBleBondKeysV1 reply as typed fields: SequenceNumber,
 * IsDeleted, AddressType and SecurityLevel as single bytes, DeviceType as a PairedDeviceCategories
 * enum, and Ltk, Irk, Address and the other multi-byte parts as read-only byte lists.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleBondKeysV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleBondKeysV1BleBondKeysV1Frame
    {
        byte SequenceNumber { get; }
        byte IsDeleted { get; }
        IReadOnlyList<byte> HashCounter { get; }
        byte AddressType { get; }
        IReadOnlyList<byte> Address { get; }
        PairedDeviceCategories DeviceType { get; }
        byte SecurityLevel { get; }
        IReadOnlyList<byte> Ltk { get; }
        IReadOnlyList<byte> Irk { get; }
        IReadOnlyList<byte> EncryptedDiversifier { get; }
        IReadOnlyList<byte> RandomNumber { get; }
        IReadOnlyList<byte> CccBitArray { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
