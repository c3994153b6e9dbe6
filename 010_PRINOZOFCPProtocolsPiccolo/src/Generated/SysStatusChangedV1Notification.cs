/*
 * Models the system status-change event. It is a four-byte frame: group byte 4, event id 1, a
 * length byte, and one flag byte whose eight bits map to eight booleans. The constructor parses
 * the frame with FromBytes, keeps this notification's bytes for GetBytes, and exposes the flags as
 * read-only properties. ToBytes builds the same frame from booleans. The two CanDeserialize
 * overloads pre-check an incoming event or a raw buffer, so callers can avoid the exceptions
 * FromBytes throws on a wrong group or event byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	////SYSTEM SERVICE

	/// <summary>
	/// Implement the SysStatusChangedNotificationV1 class from the Piccolo protocol (event ID 1).
	/// </summary>
	internal class SysStatusChangedV1Notification : ISysStatusChangedV1Notification
    {
        //***********************************************************************************
        //  MEMBERS
        //***********************************************************************************

        private readonly IReadOnlyList<byte> _rawBytes;

        //***********************************************************************************
        //  CTORS DTORS
        //***********************************************************************************

        public SysStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes) 
        {
            // FromBytes throws on a wrong group or event byte, so a bad buffer fails before any
            // property is set.
            var (length, ready, shutdown, factoryMode, lowPower, dfuMode, secondPartition, authenticated, wiredProgrammer) = FromBytes(rawBytes, out remainingBytes);
			// When bytes follow this notification, the stored copy is cut to the first
			// remainingBytes.Offset bytes. With no trailing bytes, the caller's list is kept as
			// passed.
			rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray());
			_rawBytes = rawBytes;
			Length = length;
			Ready = ready;
			Shutdown = shutdown;
			FactoryMode = factoryMode;
			LowPower = lowPower;
			DfuMode = dfuMode;
			SecondPartition = secondPartition;
			Authenticated = authenticated;
			WiredProgrammer = wiredProgrammer;
        }               

        //***********************************************************************************
        //  PROPERTIES
        //***********************************************************************************

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.System;

        /// <summary>
        /// Event id 1, expected at byte 1 of the frame.
        /// </summary>
        public static byte SubcmdId { get; } = (byte)1;

        /// <summary>
        /// Taken as-is from byte 2 and never compared with the number of bytes actually present.
        /// </summary>
        public byte Length { get; }

        public bool Ready { get; }

        public bool Shutdown { get; }

        public bool FactoryMode { get; }

        public bool LowPower { get; }

        public bool DfuMode { get; }

        public bool SecondPartition { get; }

        public bool Authenticated { get; }

        public bool WiredProgrammer { get; }

        //***********************************************************************************
        //  METHODS
        //***********************************************************************************

        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the list stored by the constructor, so trailing data cut there is not
            // included.
            return _rawBytes;
        }

        ////SYSTEM SERVICE

        public static IReadOnlyList<byte> ToBytes(
            bool ready,
            bool shutdown,
            bool factoryMode,
            bool lowPower,
            bool dfuMode,
            bool secondPartition,
            bool authenticated,
            bool wiredProgrammer)
        {
            static IEnumerable<byte> FlagsBigEndianBytes(
                bool ready,
                bool shutdown,
                bool factoryMode,
                bool lowPower,
                bool dfuMode,
                bool secondPartition,
                bool authenticated,
                bool wiredProgrammer)
            {
                // Each flag adds a distinct single bit, so += works as a bitwise OR. For example,
                // ready, factoryMode and authenticated give 1 + 4 + 64 = 69.
                byte byteRepresentation = 0b00000000;
                if (ready) byteRepresentation += 0b00000001; /* Readiness Flag */
                if (shutdown) byteRepresentation += 0b00000010; /* Shutdown flag */
                if (factoryMode) byteRepresentation += 0b00000100; /* Factory Mode flags */
                if (lowPower) byteRepresentation += 0b00001000; /* Low Power flag (may not be used on initial release) */
                if (dfuMode) byteRepresentation += 0b00010000; /* DFU Mode flag (may not be used on initial release) */
                if (secondPartition) byteRepresentation += 0b00100000; /* Second Partition flag */
                if (authenticated) byteRepresentation += 0b01000000; /* Authenticated flag for FCP session */
                if (wiredProgrammer) byteRepresentation += 0b10000000; /* Wired programmer detected */

                yield return byteRepresentation;
                yield break;
            }

            var data = new List<byte>();

            // Writes group byte 4 and event id 1, the same values FromBytes and
            // CanDeserialize(bytes) check.
            data.AddRange(4.ToBigEndianBytes(1));
            data.Add(1);
            // One byte of payload, the flag byte, which makes the whole frame four bytes long.
            byte length = 1;

            data.Add(length);
            data.AddRange(FlagsBigEndianBytes(ready, shutdown, factoryMode, lowPower, dfuMode, secondPartition, authenticated, wiredProgrammer));
            return data;
        }

        public static (byte Length, bool Ready, bool Shutdown, bool FactoryMode, bool LowPower, bool DfuMode, bool SecondPartition, bool Authenticated, bool WiredProgrammer) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Bytes 0–2 are indexed without a count check; CanDeserialize(bytes) checks for four
            // bytes before these reads.
            if (bytes[0] != 4)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var length = bytes[2];
            // With only three bytes, every flag reads false. Otherwise each flag tests one bit of
            // byte 3: 0b00100001 sets Ready and SecondPartition only.
            var ready = bytes.Count < 4 ? false : (bytes[3] & 0b1) != 0; /* Readiness Flag */
            var shutdown = bytes.Count < 4 ? false : (bytes[3] & 0b10) != 0; /* Shutdown flag */
            var factoryMode = bytes.Count < 4 ? false : (bytes[3] & 0b100) != 0; /* Factory Mode flags */
            var lowPower = bytes.Count < 4 ? false : (bytes[3] & 0b1000) != 0; /* Low Power flag (may not be used on initial release) */
            var dfuMode = bytes.Count < 4 ? false : (bytes[3] & 0b10000) != 0; /* DFU Mode flag (may not be used on initial release) */
            var secondPartition = bytes.Count < 4 ? false : (bytes[3] & 0b100000) != 0; /* Second Partition flag */
            var authenticated = bytes.Count < 4 ? false : (bytes[3] & 0b1000000) != 0; /* Authenticated flag for FCP session */
            var wiredProgrammer = bytes.Count < 4 ? false : (bytes[3] & 0b10000000) != 0; /* Wired programmer detected */
            // Returns anything past the 3 header bytes plus length. A six-byte buffer with length
            // 1, for example, leaves two bytes.
            remainingBytes = bytes.Count > (length+3) ? bytes.SliceArray(length+3, bytes.Count-(length+3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, ready, shutdown, factoryMode, lowPower, dfuMode, secondPartition, authenticated, wiredProgrammer);
        }

        /// <summary>
		/// A helper function to avoid the need to try/catch deserialization
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			////SYSTEM SERVICE

            if (notification.GroupId != PiccoloEventGroupId.System)
            {
                return false;
            }
            
            if (notification.EventId != SubcmdId)
            {
                return false;
            }
            
            // Requires at least two argument bytes but does not look at their values.
            if (notification.ArgumentBytes.Count < 2)
            {
                return false;
            }
            
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Four bytes cover the header plus the flag byte; the length byte itself is not
            // checked.
            if (bytes.Count < 4)
            {
                return false;
            }
            
            if (bytes[0] != 4) /* SYSTEM SERVICE */
            {
                return false;
            }
            
            if (bytes[1] != SubcmdId)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Lists SubcmdId, Length and all eight flags in declaration order.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("SysStatusChangedV1Notification(");
			sb.Append($"SubcmdId: {SubcmdId}");
			sb.Append($", Length: {Length}");
			sb.Append($", Ready: {Ready}");
			sb.Append($", Shutdown: {Shutdown}");
			sb.Append($", FactoryMode: {FactoryMode}");
			sb.Append($", LowPower: {LowPower}");
			sb.Append($", DfuMode: {DfuMode}");
			sb.Append($", SecondPartition: {SecondPartition}");
			sb.Append($", Authenticated: {Authenticated}");
			sb.Append($", WiredProgrammer: {WiredProgrammer}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}
