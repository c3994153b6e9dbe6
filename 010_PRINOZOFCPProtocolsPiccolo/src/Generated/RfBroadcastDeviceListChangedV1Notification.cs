using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

/// <summary>
/// RF, CMD 7: BroadcastDeviceListChangedV1
/// 
/// Gaia:
/// 
/// **EVENT_BLE_BROADCAST_DEVICE_LIST_CHANGED**
/// 
/// This event is issued when the Gaia broadcast device list has changed.
/// </summary>
internal class RfBroadcastDeviceListChangedV1Notification 
    : IRfBroadcastDeviceListChangedV1Notification
{
    private readonly IReadOnlyList<Byte> _rawBytes;

    public RfBroadcastDeviceListChangedV1Notification(IReadOnlyList<Byte> rawBytes, out ArraySegment<Byte> remainingBytes)
    {
        // Same layout as the paired-device event but subcommand 7; only the header is read.
        RfBroadcastDeviceListChangedV1Notification.FromBytes(rawBytes, out remainingBytes);

        // Since this method will only be used to deserialize received bytes we will only generate the GetBytes()
        // method if any bytes are leftover as the ToBytes method is also present and can be used to serialize.
        _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<Byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset);

    }
    
    /// <summary>
    /// Never assigned, so it always reads 0.
    /// </summary>
    public Byte Length { get; }

    public IReadOnlyList<Byte> GetBytes()
    {
        return _rawBytes;
    }
    
    /// <summary>
    /// Always the 3-byte header 7, 7, 0.
    /// </summary>
    public static IReadOnlyList<Byte> ToBytes()
    {
        // Memory cleared by the GC
        var bytes = new List<Byte>();
        bytes.AddRange(((Int32)(7)).ToBigEndianBytes(1));
        bytes.Add(7);
        const Byte length = 0;
        bytes.Add(length);

        return bytes;
    }

    public static void FromBytes(IReadOnlyList<Byte> bytes, out ArraySegment<Byte> remainingBytes)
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
        
        // Get the remaining bytes after processing the event
        remainingBytes = bytes.Count > (subcmdLength + 3)
            ? bytes.SliceArray((subcmdLength + 3), bytes.Count - (subcmdLength + 3)) 
            : PiccoloProtocolExtensions.EmptyByteArray;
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
        // Only the length byte is required, since the payload is empty.
        if (rawBytes.Count < 1)
        {
            return false;
        }
        return true;
    }

    public static Boolean CanDeserialize(IReadOnlyList<Byte> bytes)
    {
        // The smallest valid frame is just the 3-byte header.
        if (bytes.Count < 3)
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

    public override string ToString()
    {
        var sb = new StringBuilder($"RfBroadcastDeviceListChangedV1Notification(");
        sb.Append($"SubcmdId: {SubcmdId}");
        sb.Append($", Length: {Length}");
        sb.Append(")");
        return sb.ToString();
    }

    public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;

    public static Byte SubcmdId { get; } = 7;
}
