using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Notification for the NFMI event group, sub-event 2, carrying the inhibit-wireless flag in
    /// one byte and the force-reset and force-stay-alive flags in the next.
    /// </summary>
    internal class NfmiControlsChangedV1Notification : INfmiControlsChangedV1Notification           
    {
        public NfmiControlsChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Parsing happens first so that the remaining segment is known before the raw bytes
            // for this packet are trimmed.
            var parsedData    = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow this packet, only the bytes before the remaining segment's offset
            // are copied and kept, so GetBytes returns just this packet. With nothing left over,
            // the input list is kept as given.
            _rawBytes = remainingBytes.Count <= 0
                ? rawBytes
                : new ArraySegment<byte>(
                    rawBytes.Take(remainingBytes.Offset)
                            .ToArray(),
                    0,
                    remainingBytes.Offset);
            Length                       = parsedData.Length;
            InhibitWireless              = parsedData.InhibitWireless;
            ForceReset                   = parsedData.ForceReset;
            ForceStayAlive               = parsedData.ForceStayAlive;
        }
        
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// The hex value of the command this class represents
        /// </summary>
        public static EnsEventGroupIds CmdId => EnsEventGroupIds.NFMI;
        
        /// <summary>
        /// The hex value of the sub-command this class represents
        /// </summary>
        public static byte SubcmdId { get; } = 2;

        /// <summary>
        /// Returns the number of bytes in the packet body (i.e. excludes the 'length', 'cmd-id', 'subcmd-id', etc. bytes)
        /// </summary>
        public byte Length { get; }
        
        
        /// <summary>
        /// Event notification packet data member
        /// </summary>
        public bool InhibitWireless { get; }
        

        /// <summary>
        /// Event notification packet data member
        /// </summary>
        public bool ForceReset { get; }
        

        /// <summary>
        /// Event notification packet data member
        /// </summary>
        public bool ForceStayAlive { get; }
        
        /// <summary>
        /// Returns the serialized bytes for this object
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
        
        /// <summary>
        /// Serialize all required event notification data members into an event packet representing this instance
        /// </summary>
         /// <param name="inhibitWireless"></param>
         /// <param name="forceReset"></param>
         /// <param name="forceStayAlive"></param>
         /// <returns>A byte list (.NET) suitable for serialization by a call to AIDng.NET</returns>
         public static IReadOnlyList<byte> ToBytes(
             bool inhibitWireless
, 
             bool forceReset
, 
             bool forceStayAlive
)
         {
             // Packet layout: group byte, sub-event byte, length byte of 2, then the
             // inhibit-wireless byte and the reset/stay-alive byte, for five bytes in all.
             var rtnVal         = new List<byte>();
             // The group byte is written as a single big-endian byte with the value 8, the same
             // value FromBytes and CanDeserialize check for.
             rtnVal.AddRange(8.ToBigEndianBytes(1));
             // This sub-event byte has the same value as SubcmdId.
             rtnVal.Add((byte) 2);

             // length

             var length = (byte) 2;
             rtnVal.Add(length);

             // bit-mask inhibit-wireless

             var inhibitWirelessByte = (byte) 0;
             if (inhibitWireless)
             {
                 inhibitWirelessByte |= 1 << 0;
             }
             rtnVal.Add(inhibitWirelessByte);

             // bit-mask force-reset

             var forceResetByte = (byte) 0;
             if (forceReset)
             {
                 forceResetByte |= 1 << 0;
             }
             // Force-stay-alive shares the force-reset byte and uses bit 1, so both flags set give
             // 0x03.
             if (forceStayAlive)
             {
                 forceResetByte |= 1 << 1;
             }
             rtnVal.Add(forceResetByte);
             
             return rtnVal;
         }
         
         /// <summary>
         /// Deserialize the bytes from an event notification packet into the values of all data members in this event notification
         /// </summary>
         /// <param name="bytes">Serialized bytes received for this event notification</param>
         /// <param name="remainingBytes">Returns any remaining bytes in the bytes array once this object is deserialized</param>
         /// <returns>All data members concatenated into a tuple</returns>
         public static (byte Length, bool InhibitWireless, bool ForceReset, bool ForceStayAlive) FromBytes(
             IReadOnlyList<byte> bytes,
             out ArraySegment<byte> remainingBytes)
         {
             // A list shorter than three bytes fails on this indexing before any check, so callers
             // are expected to run CanDeserialize first.
             if (bytes[0] != 8) 
                 throw new PiccoloProtocolCommandException("Unexpected cmdId value");
             if (bytes[1] != SubcmdId) 
                 throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

             var length = bytes[2];

             // A missing flag byte decodes as false instead of throwing. Only bit 0 is read, and
             // any other bits are ignored.
             var inhibitWireless = bytes.Count >= 4 && (bytes[3] & 1 << 0) > 0;
             var forceReset = bytes.Count >= 5 && (bytes[4] & 1 << 0) > 0;
             var forceStayAlive = bytes.Count >= 5 && (bytes[4] & 1 << 1) > 0;

             // The packet is three header bytes plus the body length. With length 2 and 7 input
             // bytes, the packet ends at index 5 and 2 bytes are left over.
             remainingBytes = 
                 bytes.Count > length + 3 
                     ? bytes.SliceArray(
                         start: length+3,
                         length: bytes.Count - (length + 3))
                     : PiccoloProtocolExtensions.EmptyByteArray;
             return (length, inhibitWireless, forceReset, forceStayAlive);
         }

         /// <summary>
         /// Returns whether a provided EnsEventNotification can be deserialized into this
         /// event notification object
         /// </summary>
         /// <param name="notification">The EnsEventNotification to test</param>
         public static bool CanDeserialize(
             IPiccoloEventNotification notification)
         {
             // This check takes a notification whose header is already split off, so only the
             // argument bytes are counted.
             if (notification.GroupId != PiccoloEventGroupId.NFMI) return false;
             if (notification.EventId != SubcmdId) return false;
             // Three argument bytes are required here, while the raw-bytes overload below asks for
             // five, because here the header is not part of the count.
             if (notification.ArgumentBytes.Count < 3)
                 return false;
             
             return true;
         }

         /// <summary>
         /// Returns whether a provided set of serialized bytes can be deserialized into this
         /// event notification object
         /// </summary>
         /// <param name="bytes">The serialized bytes to test</param>
         public static bool CanDeserialize(
             IReadOnlyList<byte> bytes)
         {
             // check min length
             if (bytes.Count < 5)
                 return false;
             
             // verify cmd ID
             if (bytes[0] != 8)
                 return false;

             // verify sub-cmd ID
             if (bytes[1] != SubcmdId)
                 return false;

             return true;
         }

         /// <summary>
         /// Output a human-readable string representing the event notification
         /// </summary>
         public override string ToString()
         {
             var sb = new StringBuilder("NfmiControlsChangedV1Notification(");
             
             sb.Append($"SubcmdId: {SubcmdId}");
             sb.Append($", Length: {Length}");
             sb.Append($", InhibitWireless: {InhibitWireless}");
             sb.Append($", ForceReset: {ForceReset}");
             sb.Append($", ForceStayAlive: {ForceStayAlive}");
             
             sb.Append(")");
             return sb.ToString();
         }
    }
}
