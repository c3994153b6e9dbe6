/*
 * Describes one record of a ReadBleBisRecordsV1 reply as typed fields: Encrypted as a bool,
 * AddressType and Age as single bytes, and Address, BroadcastId, Name and the other multi-byte
 * parts as read-only byte lists, with GetBytes returning the record's bytes.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleBisRecordsV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleBisRecordsV1BleBisRecordsV1Frame
    {
        bool Encrypted { get; }
        byte AddressType { get; }
        IReadOnlyList<byte> Address { get; }
        IReadOnlyList<byte> BroadcastId { get; }
        IReadOnlyList<byte> BroadcastCode { get; }
        IReadOnlyList<byte> Name { get; }
        IReadOnlyList<byte> ProductId { get; }
        IReadOnlyList<byte> ProductVersion { get; }
        IReadOnlyList<byte> VendorId { get; }
        byte Age { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
