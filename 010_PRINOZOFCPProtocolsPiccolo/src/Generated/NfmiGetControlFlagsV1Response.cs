using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The layout matches the notification body with the two header bytes removed: length, the
    /// inhibit-wireless byte, then the reset/stay-alive byte.
    /// </summary>
    internal class NfmiGetControlFlagsV1Response : INfmiGetControlFlagsV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        public NfmiGetControlFlagsV1Response(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {
            var parsedData    = FromBytes(rawBytes, out remainingBytes);
            // When frames are concatenated, this keeps only this frame's slice of the shared
            // array, so GetBytes does not return the next frame.
            _rawBytes         = remainingBytes.Count > 0 
                    ? new ArraySegment<byte>(
                        rawBytes.Array,
                        rawBytes.Offset,
                        remainingBytes.Offset - rawBytes.Offset)
                    : rawBytes;
            Length                       = parsedData.Length;
            InhibitWireless              = parsedData.InhibitWireless;
            ForceReset                   = parsedData.ForceReset;
            ForceStayAlive               = parsedData.ForceStayAlive;
        }

        /// <summary>
        /// Returns the number of bytes in the response body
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
        /// <returns>A byte list (.NET) suitable for serialization by a call to AIDng.NET</returns>
        public static IReadOnlyList<byte> ToBytes(
         bool inhibitWireless, 
         bool forceReset, 
         bool forceStayAlive)
{
    var rtnVal         = new List<byte>();
 
 
    // length
    var length = (byte) 2;
    rtnVal.Add(length);

    // data/inhibit-wireless
    var inhibitWirelessByte = (byte) 0;
    if (inhibitWireless)
            inhibitWirelessByte |= 1 << 0;
    rtnVal.Add(inhibitWirelessByte);

    // data/force-reset
    var forceResetByte = (byte) 0;
    if (forceReset)
            forceResetByte |= 1 << 0;
    // Force-stay-alive sets bit 1 of the same byte as force-reset. Both flags set gives 0x03.
    if (forceStayAlive)
            forceResetByte |= 1 << 1;
    rtnVal.Add(forceResetByte);

    // The list already holds three bytes at this point, so this padding never adds anything.
    if (rtnVal.Count < 1)
        rtnVal.AddRange(new byte[1 - rtnVal.Count]);
            
    return rtnVal;
}

        /// <summary>
        /// Deserialize the command response bytes into values for 
        /// all data members in this command response
        /// </summary>
        /// <param name="bytes">Serialized bytes to deserialize</param>
        /// <param name="remainingBytes">Returns bytes that follow the read frame</param>
        /// <returns>All values deserialized into a tuple</returns>
        public static (byte Length, bool InhibitWireless, bool ForceReset, bool ForceStayAlive) FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for NfmiGetControlFlagsV1");

            var length = bytes.Array[bytes.Offset];

            // A length byte larger than the received data throws. A length of 0 is allowed, and
            // then the flags decode as false only if their bytes are absent.
            if (bytes.Count < length+1) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for NfmiGetControlFlagsV1");
            
            // Flags are read by absolute array index with the segment offset added. A missing byte
            // means false.
            var inhibitWireless = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 1 << 0) > 0;
            var forceReset = bytes.Count >= 3 && (bytes.Array[bytes.Offset + 2] & 1 << 0) > 0;
            var forceStayAlive = bytes.Count >= 3 && (bytes.Array[bytes.Offset + 2] & 1 << 1) > 0;

            // With length 2 and 5 bytes, 3 bytes are consumed and the last 2 are returned as
            // remaining.
            remainingBytes = 
                bytes.Count > Math.Max(1, length + 1) 
                    ? bytes.Skip(Math.Max(1, length+1)) 
                    : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, inhibitWireless, forceReset, forceStayAlive);
        }

         /// <summary>
         /// Returns a human readable string that describes the values of this response
         /// </summary>
         public override string ToString()
         {
             var sb = new StringBuilder("NfmiGetControlFlagsV1Response(");

             sb.Append($"Length: {Length}");
             sb.Append($", InhibitWireless: {InhibitWireless}");
             sb.Append($", ForceReset: {ForceReset}");
             sb.Append($", ForceStayAlive: {ForceStayAlive}");
             sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

             sb.Append(")");
             
             return sb.ToString();
         }
    
         /// <summary>
         /// Returns a copy of the raw bytes that make up this response. The last byte GetBytes() is the last byte of the response
         /// then end of the frame starts with the byte following the last byte retrieved from GetBytes(). Unlike REST/HTTP in Piccolo
         /// calls it's quite easy to make inadvertent errors when extracting the command response, so this helps avoid those errors.
         /// </summary>
         public IReadOnlyList<byte> GetBytes() => this._rawBytes;     
    
    }
}
