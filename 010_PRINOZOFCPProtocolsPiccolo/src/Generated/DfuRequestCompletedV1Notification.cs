/*
 * Parses and builds the DFU request-completed event notification, whose single value is a
 * DfuErrors return code. FromBytes requires 14 at index 0 and SubcmdId at index 1, reads a length
 * from index 2, and takes the return code from index 3. The constructor runs FromBytes, stores the
 * return code, and keeps only the bytes before any remainder. The two CanDeserialize overloads
 * screen either a parsed event notification or raw bytes before a caller builds an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    class DfuRequestCompletedV1Notification : IDfuRequestCompletedV1Notification
    {
        private readonly IReadOnlyList<Byte> _rawBytes;
        
        public DfuRequestCompletedV1Notification(IReadOnlyList<Byte> rawBytes, out ArraySegment<Byte> remainingBytes)
        {
            var parseResult = FromBytes(rawBytes, out remainingBytes);
            // When a remainder exists, the first remainingBytes.Offset items of rawBytes are
            // copied into a new array: with 10 input bytes and a remainder at offset 7, 7 bytes
            // are kept. Otherwise the input list itself is stored.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes; // ignore any trailing / remaining bytes

            ReturnCode = parseResult;
        }
        
        /// <summary>
        /// Length of the Response, not including Length itself
        /// </summary>
        public byte Length { get; }
        
        /// <summary>
        /// Status (individual or group)
        /// </summary>
        public DfuErrors ReturnCode { get; }

        public IReadOnlyList<Byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Convert into a byte array 
        /// </summary>
        /// <param name="returnCode">Status (individual or group)</param>
        /// <returns>The byte array little representing the packet to be sent over the AID</returns>
        public static IReadOnlyList<Byte> ToBytes(DfuErrors returnCode)
        {
            List<Byte> byteArray = new List<Byte>();
            // The leading byte is 14, the value that FromBytes and the raw CanDeserialize require
            // at index 0.
            byteArray.AddRange(14.ToBigEndianBytes(1));
            Byte length = 4;
            byteArray.Add(length);
            
            Byte _argumentBytesBitmap = 0;
            // Bit 0 is the only flag set in the argument bitmap, and it is followed by the single
            // return-code byte.
            _argumentBytesBitmap |= (1 << 0);
            byteArray.Add(_argumentBytesBitmap);
            byteArray.AddRange(((int)returnCode).ToBigEndianBytes(1));
            return byteArray;
        }

        public static DfuErrors FromBytes(IReadOnlyList<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // Index checks go straight into the list, so it needs at least three items for the
            // length read; the raw CanDeserialize checks that there are at least four first.
            if (bytes[0] != 14)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            else if(bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            
            Byte length = bytes[2];
            // Ignore the argumentbytesbitmap
            DfuErrors returnCode = (DfuErrors) (bytes.Count >= 4 ? bytes[3] : default); 
            // Bytes after index length + 2 form the remainder: with length 1 and 6 input bytes,
            // the last 2 are returned.
            remainingBytes = bytes.Count > (length + 3) ? bytes.SliceArray((length + 3), bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }

        public static Boolean CanDeserialize(IPiccoloEventNotification notification)
        {
            // An event is accepted only when it is in the DFU group, its event id equals SubcmdId
            // (4), and it carries at least two argument bytes.
            if(notification.GroupId != PiccoloEventGroupId.DFU)
            {
                return false;
            }
            
            if(notification.EventId != SubcmdId)
            {
                return false;
            }

            if(notification.ArgumentBytes.Count < 2)
            {
                return false;
            }

            return true;
        }

        public static Boolean CanDeserialize(IReadOnlyList<Byte> bytes)
        {
            // The raw form needs at least four bytes, with 14 first and SubcmdId second; the
            // length byte is not checked here.
            if(bytes.Count < 4)
            {
                return false;
            }
            else if(bytes[0] != 14)
            {
                return false;
            }
            else if(bytes[1] != SubcmdId)
            {
                return false;
            }

            return true;
        }

        public override String ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("DfuRequestCompletedV1Notification(");
            stringBuilder.Append($"SubcmdId: {SubcmdId}");
            stringBuilder.Append($", Length: {Length}");
            stringBuilder.Append($", ReturnCode: {ReturnCode}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }
        
        /// <summary>
        /// This property holds the DFU event group value, while FromBytes and CanDeserialize
        /// compare index 0 with the literal 14 rather than with this property.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.DFU;
        public static Byte SubcmdId { get; } = 4;
    }
}
