using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

/// <summary>
/// RF, CMD 9: AuracastStatusChangedV1
/// 
/// Gaia:
/// 
/// **Notification for Auracast status change** 
///  
/// 0x00 - Idle 
/// 
/// 0x01 - Broadcasting 
/// 
/// 0x02 - Transferring 
/// 
/// 0x03 - In Sync 
/// 
/// 0x04 - Reached Maximum Listeners 
/// 
/// 
/// BROADCAST\_LANGUAGE: Three bytes with a three-character string containing the ISO-639 language code for the language used by players in this broadcast stream.
/// 
/// If less than 3 chars, should be filled with \\0
/// </summary>
internal class RfAuracastStatusChangedV1Notification 
    : IRfAuracastStatusChangedV1Notification
{
    private readonly IReadOnlyList<Byte> _rawBytes;

    public RfAuracastStatusChangedV1Notification(IReadOnlyList<Byte> rawBytes, out ArraySegment<Byte> remainingBytes)
    {
        // The frame is byte 0 group 7, byte 1 subcommand 9, byte 2 length, then status (1) and
        // language (3).
        var result = RfAuracastStatusChangedV1Notification.FromBytes(rawBytes, out remainingBytes);

        // Since this method will only be used to deserialize received bytes we will only generate the GetBytes()
        // method if any bytes are leftover as the ToBytes method is also present and can be used to serialize.
        _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<Byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset);

        Status = result.Status;
        BroadcastLanguage = result.BroadcastLanguage;
    }
    
    /// <summary>
    /// Never assigned, so it always reads 0.
    /// </summary>
    public Byte Length { get; }
    
    /// <summary>
    /// Value: (enum: AuracastStatuses)
    /// </summary>
    public AuracastStatuses Status { get; }
    
    public String BroadcastLanguage { get; }

    public IReadOnlyList<Byte> GetBytes()
    {
        return _rawBytes;
    }
    
    /// <summary>
    /// Builds 7 bytes; a language is pulled to exactly 3 bytes, so "en" goes out as 'e','n',0.
    /// </summary>
    public static IReadOnlyList<Byte> ToBytes(AuracastStatuses status, String broadcastLanguage)
    {
        // Memory cleared by the GC
        var bytes = new List<Byte>();
        bytes.AddRange(((Int32)(7)).ToBigEndianBytes(1));
        bytes.Add(9);
        const Byte length = 4;
        bytes.Add(length);
        bytes.AddRange(((Int32)(status)).ToBigEndianBytes(1));
        var broadcastLanguageBytes = new List<Byte>();
        if (!String.IsNullOrEmpty(broadcastLanguage))
        {
            broadcastLanguageBytes.AddRange(Encoding.UTF8.GetBytes(broadcastLanguage));
        }
        bytes.AddRange(broadcastLanguageBytes.TakeAndEnsureLength(3));

        return bytes;
    }

    public static (Byte SubcmdLength, AuracastStatuses Status, String BroadcastLanguage) FromBytes(IReadOnlyList<Byte> bytes, out ArraySegment<Byte> remainingBytes)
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
        // Only the low four bits of the status byte count, so upper bits are dropped before the
        // enum cast.
        var status = (AuracastStatuses)(bytes.Count >= 4 ? (Byte)(bytes[3] & 15) : 0);
        var broadcastLanguageBytes = bytes.Skip(4).Take(3).ToArray();
        String broadcastLanguage = null;
        // All-zero or missing language bytes give null instead of a string of NULs; a partly
        // filled code keeps its trailing NUL characters.
        if (broadcastLanguageBytes.Any(b => b != 0))
        {
            broadcastLanguage = Encoding.UTF8.GetString(broadcastLanguageBytes);
        }
        
        // Get the remaining bytes after processing the event
        remainingBytes = bytes.Count > (subcmdLength + 3)
            ? bytes.SliceArray((subcmdLength + 3), bytes.Count - (subcmdLength + 3)) 
            : PiccoloProtocolExtensions.EmptyByteArray;
        
        return (subcmdLength, status, broadcastLanguage);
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
        // The argument bytes begin at the length byte: 1 plus 4 payload bytes.
        if (rawBytes.Count < 5)
        {
            return false;
        }
        return true;
    }

    public static Boolean CanDeserialize(IReadOnlyList<Byte> bytes)
    {
        if (bytes.Count < 7)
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
        var sb = new StringBuilder($"RfAuracastStatusChangedV1Notification(");
        sb.Append($"SubcmdId: {SubcmdId}");
        sb.Append($", Length: {Length}");
        sb.Append($", Status: {Status}");
        sb.Append($", BroadcastLanguage: {BroadcastLanguage}");
        sb.Append(")");
        return sb.ToString();
    }

    public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;

    public static Byte SubcmdId { get; } = 9;
}
