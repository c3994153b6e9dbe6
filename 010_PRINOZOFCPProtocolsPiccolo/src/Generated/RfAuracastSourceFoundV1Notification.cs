using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

/// <summary>
/// RF, CMD 8: AuracastSourceFoundV1
/// 
/// Gaia:
/// 
/// **EVENT_AURACAST_SRC_FOUND**
/// 
/// This event is issued when we find an auracast source (when scanning finds a broadcast source device).
///  
/// The ADDRESS and ADDR\_TYPE parameters are previously advertised in the extended advertisement broadcast by BRS sources.
/// 
/// Follow the ADV\_IND to SCAN\_REQ to SCAN\_RSP procedure to retrieve the device's public address. 
/// 
/// This event is generated with the highest priority (over other existing events). 
///  
/// Event structure: 
/// 
/// ADDR\_TYPE: 
/// - 1: Public device address 
/// - 2: Random device address
///  
/// ADDRESS: Public device address of the Broadcast device SID: Broadcast source ID (Bit \[0-3\] of extended advertised flags).
/// 
/// Valid values: 0x00..0x0F 
/// 
/// RSSI: Received signal strength of advertised device, validity: 0x80..0x7f 
/// 
/// BROADCAST\_ID: AUID ('Advertising Set ID') value advertised in the ADV\_EXT\_IND broadcast.
/// 
/// It is the Broadcast ID for the source in 22bits encoded as 32bits whereby the remaining 10 bits may be ignored. 
/// 
/// NAME: Name the advertised device.
/// 
/// This is filler to make 32 character string field  
/// 
/// IS\_ENCRYPTED: 0: No encryption 1: Yes encryption 
/// 
/// HAS\_STANDARD\_QUALITY: 0:No standard quality 1: Yes standard quality 
/// 
/// HAS\_HIGH\_QUALITY: 0:No high quality 1: Yes high quality 
/// 
/// IS\_SUPPORTED: Source supports Gaia Auracast Control Version 2.1 or above, control of multiple streams possible 0: No 1: Yes
/// </summary>
internal class RfAuracastSourceFoundV1Notification 
    : IRfAuracastSourceFoundV1Notification
{
    private readonly IReadOnlyList<Byte> _rawBytes;

    public RfAuracastSourceFoundV1Notification(IReadOnlyList<Byte> rawBytes, out ArraySegment<Byte> remainingBytes)
    {
        // The frame is byte 0 group 7, byte 1 subcommand 8, byte 2 payload length, then the
        // payload; at least 3 bytes are required or indexing throws.
        var result = RfAuracastSourceFoundV1Notification.FromBytes(rawBytes, out remainingBytes);

        // Since this method will only be used to deserialize received bytes we will only generate the GetBytes()
        // method if any bytes are leftover as the ToBytes method is also present and can be used to serialize.
        _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<Byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset);

        AddressType = result.AddressType;
        Address = result.Address;
        BroadcastId = result.BroadcastId;
        IsEncrypted = result.IsEncrypted;
        HasStandardQuality = result.HasStandardQuality;
        HasHighQuality = result.HasHighQuality;
        IsSupported = result.IsSupported;
        Sid = result.Sid;
        Rssi = result.Rssi;
        Name = result.Name;
        // Parsing fills short input with empty arrays, so a frame shorter than 13 bytes fails here
        // instead of producing a half-filled object.
        if ((Address.Count != 6))
        {
            throw new ArgumentOutOfRangeException("Address", $"Invalid data length of \'{Address.Count}\'. The buffer should have at least 6 byte(s) and at most 6 byte(s).");
        }
        if ((BroadcastId.Count != 3))
        {
            throw new ArgumentOutOfRangeException("BroadcastId", $"Invalid data length of \'{BroadcastId.Count}\'. The buffer should have at least 3 byte(s) and at most 3 byte(s).");
        }
        // Sid is masked to its low four bits while parsing, so 0..15 always holds; the Rssi check
        // covers the whole sbyte range and can never fail.
        PiccoloProtocolExtensions.ThrowIfOutOfBounds(Sid, "Sid", (Byte)0, (Byte)15);
        PiccoloProtocolExtensions.ThrowIfOutOfBounds(Rssi, "Rssi", (sbyte)(-128), (sbyte)127);
    }
    
    /// <summary>
    /// Length is never assigned and always reads 0; the parsed payload length is not kept.
    /// </summary>
    public Byte Length { get; }
    
    /// <summary>
    /// Value: (enum: AuracastAddressTypes)
    /// </summary>
    public AuracastAddressTypes AddressType { get; }
    
    /// <summary>
    /// Value: (Length: 6)
    /// </summary>
    public IReadOnlyList<Byte> Address { get; }
    
    /// <summary>
    /// Value: (Length: 3)
    /// </summary>
    public IReadOnlyList<Byte> BroadcastId { get; }
    
    public Boolean IsEncrypted { get; }
    
    public Boolean HasStandardQuality { get; }
    
    public Boolean HasHighQuality { get; }
    
    public Boolean IsSupported { get; }
    
    public Byte Sid { get; }
    
    public SByte Rssi { get; }
    
    public String Name { get; }

    public IReadOnlyList<Byte> GetBytes()
    {
        return _rawBytes;
    }

    /// <summary>
    /// Builds a full 48-byte frame: 3 header bytes, then type (1), address (6), broadcast id (3),
    /// flags (1), sid (1), rssi (1) and name (32), which is the 45 in the length byte.
    /// </summary>
    public static IReadOnlyList<Byte> ToBytes(AuracastAddressTypes addressType, IReadOnlyList<Byte> address, IReadOnlyList<Byte> broadcastId, Boolean isEncrypted, Boolean hasStandardQuality, Boolean hasHighQuality, Boolean isSupported, Byte sid, SByte rssi, String name)
    {
        // Memory cleared by the GC
        var bytes = new List<Byte>();
        bytes.AddRange(((Int32)(7)).ToBigEndianBytes(1));
        bytes.Add(8);
        const Byte length = 45;
        bytes.Add(length);
        bytes.AddRange(((Int32)(addressType)).ToBigEndianBytes(1));
        if ((address.Count != 6))
        {
            throw new ArgumentOutOfRangeException(nameof(address), $"Invalid data length of \'{address.Count}\'. The buffer should have at least 6 byte(s) and at most 6 byte(s).");
        }
        bytes.AddRange(address);
        // Never taken, because the exact-length check above has already thrown for any other
        // count.
        if ((address.Count < 1))
        {
            bytes.AddRange(new Byte[1 - address.Count * 6]);
        }
        if ((broadcastId.Count != 3))
        {
            throw new ArgumentOutOfRangeException(nameof(broadcastId), $"Invalid data length of \'{broadcastId.Count}\'. The buffer should have at least 3 byte(s) and at most 3 byte(s).");
        }
        bytes.AddRange(broadcastId);
        if ((broadcastId.Count < 1))
        {
            bytes.AddRange(new Byte[1 - broadcastId.Count * 3]);
        }

        // Flag bits: 0 encrypted, 1 standard quality, 2 high quality, 3 supported; for example
        // encrypted with high quality gives 0x05.
        Byte flags = 0;
        if (isEncrypted)
        {
            flags |= (1 << 0);
        }
        if (hasStandardQuality)
        {
            flags |= (1 << 1);
        }
        if (hasHighQuality)
        {
            flags |= (1 << 2);
        }
        if (isSupported)
        {
            flags |= (1 << 3);
        }
        bytes.Add(flags);
        // Sid is written without masking, while parsing keeps only its low four bits.
        bytes.Add(sid);
        bytes.Add((Byte)rssi);
        var nameBytes = new List<Byte>();
        if (!String.IsNullOrEmpty(name))
        {
            nameBytes.AddRange(Encoding.UTF8.GetBytes(name));
        }
        // The name is pulled to exactly 32 bytes, so the frame length does not depend on it; a
        // name of more than 32 UTF-8 bytes is truncated and may split a multibyte character.
        bytes.AddRange(nameBytes.TakeAndEnsureLength(32));

        return bytes;
    }

    public static (Byte SubcmdLength, AuracastAddressTypes AddressType, IReadOnlyList<Byte> Address, IReadOnlyList<Byte> BroadcastId, Boolean IsEncrypted, Boolean HasStandardQuality, Boolean HasHighQuality, Boolean IsSupported, Byte Sid, SByte Rssi, String Name) FromBytes(IReadOnlyList<Byte> bytes, out ArraySegment<Byte> remainingBytes)
    {
        // CmdId
        if ((bytes[0] != 7))
        {
            throw new PiccoloProtocolCommandException("Unexpected cmdId value");
        }
        // SubcmdId
        if ((bytes[1] != SubcmdId))
        {
            throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
        }
        var subcmdLength = bytes[2];
        // Each field falls back to a default when the input is too short for it, and nothing here
        // throws for missing payload; the constructor does the length checks.
        var addressType = (AuracastAddressTypes)(bytes.Count >= 4 ? bytes[3] : 0);
        var address = bytes.Count < 10 ? Array.Empty<Byte>() : bytes.TakeRange(4, 10).ToArray();
        var broadcastId = bytes.Count < 13 ? Array.Empty<Byte>() : bytes.TakeRange(10, 13).ToArray();
        var isEncrypted = bytes.Count >= 14 && (bytes[13] & (1 << 0)) != 0;
        var hasStandardQuality = bytes.Count >= 14 && (bytes[13] & (1 << 1)) != 0;
        var hasHighQuality = bytes.Count >= 14 && (bytes[13] & (1 << 2)) != 0;
        var isSupported = bytes.Count >= 14 && (bytes[13] & (1 << 3)) != 0;
        var sid = bytes.Count < 15 ? (Byte)0 : (Byte)(bytes[14] & 15);
        var rssi = bytes.Count < 16 ? (SByte)0 : (SByte)bytes[15];
        // Padding bytes stay in the decoded string, so a short name comes back with trailing NUL
        // characters.
        var nameBytes = bytes.Skip(16).Take(32).ToArray();
        var name = Encoding.UTF8.GetString(nameBytes);
        
        // Get the remaining bytes after processing the event
        remainingBytes = bytes.Count > (subcmdLength + 3)
            ? bytes.SliceArray((subcmdLength + 3), bytes.Count - (subcmdLength + 3)) 
            : PiccoloProtocolExtensions.EmptyByteArray;
        
        return (subcmdLength, addressType, address, broadcastId, isEncrypted, hasStandardQuality, hasHighQuality, isSupported, sid, rssi, name);
    }

    public static Boolean CanDeserialize(IPiccoloEventNotification notification)
    {
        if (notification.GroupId != PiccoloEventGroupId.RF)
        {
            return false;
        }
        if (notification.EventId != SubcmdId)
        {
            return false;
        }
        var rawBytes = notification.ArgumentBytes;
        // A notification's argument bytes hold the payload starting at the length byte, so 46
        // means the length byte plus 45 payload bytes.
        if (rawBytes.Count < 46)
        {
            return false;
        }
        return true;
    }

    public static Boolean CanDeserialize(IReadOnlyList<Byte> bytes)
    {
        // The 48 bytes are 3 header bytes plus the 45-byte payload.
        if (bytes.Count < 48)
        {
            return false;
        }
        // CmdId
        if ((bytes[0] != 7))
        {
            return false;
        }
        // SubcmdId
        if ((bytes[1] != SubcmdId))
        {
            return false;
        }
        return true;
    }

    public override String ToString()
    {
        var sb = new StringBuilder($"RfAuracastSourceFoundV1Notification(");
        sb.Append($"SubcmdId: {SubcmdId}");
        sb.Append($", Length: {Length}");
        sb.Append($", AddressType: {AddressType}");
        sb.Append($", Address: [{Address.Count}] {Address.ToHexString(" ")}");
        sb.Append($", BroadcastId: [{BroadcastId.Count}] {BroadcastId.ToHexString(" ")}");
        sb.Append($", IsEncrypted: {IsEncrypted}");
        sb.Append($", HasStandardQuality: {HasStandardQuality}");
        sb.Append($", HasHighQuality: {HasHighQuality}");
        sb.Append($", IsSupported: {IsSupported}");
        sb.Append($", Sid: {Sid}");
        sb.Append($", Rssi: {Rssi}");
        sb.Append($", Name: {Name}");
        sb.Append(")");
        return sb.ToString();
    }

    public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;

    public static Byte SubcmdId { get; } = 8;
}
