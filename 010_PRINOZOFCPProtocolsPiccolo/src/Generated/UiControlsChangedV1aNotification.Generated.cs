using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// <para>
    /// <see cref="UiControlsChangedV1aNotification"/> - V1 Notification class.
    /// </para>
    /// </summary>
    internal class UiControlsChangedV1aNotification : IUiControlsChangedV1aNotification
    {
        /// <summary>
        /// <para>
        /// SubcmdId - SubcmdId of command.
        /// </para>
        /// </summary>
        public static byte SubcmdId { get; } = 2;

        /// <summary>
        /// Not set by the constructor. The parsed length byte comes back only from FromBytes.
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// <para>
        /// CmdId - CmdId of command.
        /// </para>
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        /// <summary>
        /// <para>
        /// InhibitUi - Inhibit changes to UI.
        /// </para>
        /// </summary>
        public bool InhibitUi { get; }

        /// <summary>
        /// <para>
        /// InhibitAdaptiveTuningAuto - Inhibit automatic adaptive tuning.
        /// </para>
        /// </summary>
        public bool InhibitAdaptiveTuningAuto { get; }

        /// <summary>
        /// <para>
        /// ForceVolumeReset - Force reset to default volume level.
        /// </para>
        /// </summary>
        public bool ForceVolumeReset { get; }

        /// <summary>
        /// <para>
        /// ForceUserControlDemo - Toggle user control demo
        /// </para>
        /// </summary>
        public bool ForceUserControlDemo { get; }

        /// <summary>
        /// Raw (binary) bytes representing the notification.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Create a new instance of the <see cref="UiControlsChangedV1aNotification"/> class.
        /// </summary>
        /// <param name="rawBytes">The raw byte buffer.</param>
        /// <param name="remainingBytes">
        /// The bytes remaining in the buffer after parsing all the bytes necessary to create
        /// the <see cref="IUiControlsChangedV1aNotification"/> object.
        /// </param>
        public UiControlsChangedV1aNotification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte>                 remainingBytes)
       {

            // Parse first, so that a wrong group or event id throws before any state is stored.
            var decomposeParameters = FromBytes(rawBytes, out remainingBytes);

            // Keep only this message's bytes when more follow in the buffer. With 7 bytes in and
            // length 2, the first 5 are copied.
            _rawBytes = remainingBytes.Count > 0
                            ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                            : rawBytes;

            InhibitUi = decomposeParameters.InhibitUi;
            InhibitAdaptiveTuningAuto = decomposeParameters.InhibitAdaptiveTuningAuto;
            ForceVolumeReset = decomposeParameters.ForceVolumeReset;
            ForceUserControlDemo = decomposeParameters.ForceUserControlDemo;
       }

        /// <summary>
        /// Get the raw bytes representing this notification.
        /// </summary>
        /// <returns>
        /// An <see cref="IReadOnlyList{Byte}"/> representing this notification.
        /// </returns>
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the parsed bytes, not a re-encoding of the flags.
            return _rawBytes;
        }
        /// <summary>
        /// Build bytes from notification parameters.
        /// </summary>
        /// <param name="inhibitUi">
        /// Inhibit changes to UI.
        /// </param>
        /// <param name="inhibitAdaptiveTuningAuto">
        /// Inhibit automatic adaptive tuning.
        /// </param>
        /// <param name="forceVolumeReset">
        /// Force reset to default volume level.
        /// </param>
        /// <param name="forceUserControlDemo">
        /// Toggle user control demo.
        /// </param>
        /// <returns>
        /// An <see cref="IReadOnlyList{Byte}"/> representing this notification.
        /// </returns>
        public static IReadOnlyList<byte> ToBytes(bool inhibitUi, bool inhibitAdaptiveTuningAuto, bool forceVolumeReset, bool forceUserControlDemo)
        {
            // Layout is 5 bytes: group, event id, length, status byte A, status byte B.
            var bytes = new List<byte>();

            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(UiControlsChangedV1aNotification.SubcmdId);

            // The length counts the 2 status bytes after the 3-byte header.
            bytes.Add(2);

            // Byte A holds inhibitUi in bit 0 and inhibitAdaptiveTuningAuto in bit 1. Bits 2 to 7
            // are zero.
            byte localStatus;
            localStatus = 0;
            if (inhibitUi == true)
            {
                localStatus = (byte)(localStatus | 1);
            }
            if (inhibitAdaptiveTuningAuto == true)
            {
                localStatus = (byte)(localStatus | 2);
            }
            bytes.Add(localStatus);
            // Reset for byte B, which holds forceVolumeReset in bit 0 and forceUserControlDemo in
            // bit 1. For example, all four true gives 03 03.
            localStatus = 0;
            if (forceVolumeReset == true)
            {
                localStatus = (byte)(localStatus | 1);
            }
            if (forceUserControlDemo == true)
            {
                localStatus = (byte)(localStatus | 2);
            }
            bytes.Add(localStatus);

            return bytes;
        }

        /// <summary>
        /// Parse a command from an array of bytes.
        /// </summary>
        /// <param name="bytes">
        /// An array of bytes representing this command.
        /// </param>
        /// <param name="remainingBytes">
        /// The bytes remaining in the array after parsing the command.
        /// </param>
        /// <returns>
        /// A ValueTuple of with members in sequence representing the fields of this command.
        /// </returns>
        /// <exception cref="PiccoloProtocolCommandException">
        /// The first two bytes, representing the CmdId and SubcmdId identifiers, did not have the expected values.
        /// </exception>
        public static (byte Length, bool InhibitUi, bool InhibitAdaptiveTuningAuto, bool ForceVolumeReset, bool ForceUserControlDemo) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Indexes 0 to 2 are read without a count check, so fewer than 3 bytes throws an index
            // exception.
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            // Event id 2 is the same one the other controls-changed notification uses. Both parse
            // the same byte layout.
            if (bytes[1] != UiControlsChangedV1aNotification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // The length only positions the remainder. The status bits are read at fixed offsets 3
            // and 4.
            byte length = bytes[2];

            // A missing status byte reads as all flags false instead of throwing. Unknown bits in
            // either byte are ignored.
            var inhibitUi0 = bytes.Count >= (3 +1) ? (bytes[3] & (1 << 0)) : 0;
            bool inhibitUi = inhibitUi0 != 0;
            var inhibitAdaptiveTuningAuto0 = bytes.Count >= (3 +1) ? (bytes[3] & (1 << 1)) : 0;
            bool inhibitAdaptiveTuningAuto = inhibitAdaptiveTuningAuto0 != 0;
            var forceVolumeReset0 = bytes.Count >= (4 +1) ? (bytes[4] & (1 << 0)) : 0;
            bool forceVolumeReset = forceVolumeReset0 != 0;
            var forceUserControlDemo0 = bytes.Count >= (4 +1) ? (bytes[4] & (1 << 1)) : 0;
            bool forceUserControlDemo = forceUserControlDemo0 != 0;

            // The remainder starts at length + 3. With length 2 and 8 bytes, bytes 5 to 7 are
            // returned.
            remainingBytes = bytes.Count > (length + 3) ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, inhibitUi, inhibitAdaptiveTuningAuto, forceVolumeReset, forceUserControlDemo);
        }

        /// <summary>
        /// Check if a given notification can be deserialized to UiControlsChangedV1aNotification.
        /// </summary>
        /// <param name="notification">
        /// The notification to check for possibility to deserialize to UiControlsChangedV1aNotification.
        /// </param>
        /// <returns>
        /// True if the notification can be deserialized to UiControlsChangedV1aNotification, otherwise false.
        /// </returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // There is no object id in this message, so group, event id and size are the only
            // checks.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != UiControlsChangedV1aNotification.SubcmdId)
            {
                return false;
            }
            // 3 argument bytes is the length byte plus the two status bytes.
            if (notification.ArgumentBytes.Count < 3)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if a given byte array can be deserialized to UiControlsChangedV1aNotification
        /// </summary>
        /// <param name="bytes">
        /// The notification bytes.
        /// </param>
        /// <returns>
        /// True if the notification can be deserialized to UiControlsChangedV1aNotification, otherwise false.
        /// </returns>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // 5 bytes is the full encoded size. Only the group and event id are checked after
            // that.
            if (bytes.Count < 5)
            {
                return false;
            }

            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != UiControlsChangedV1aNotification.SubcmdId)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A string representation of the object.
        /// </summary>
        /// <returns>
        /// The string containing the object's data.
        /// </returns>
        public override string ToString()
        {
            // Length prints the property, not the parsed wire length byte.
            var retVal = new StringBuilder("UiControlsChangedV1aNotification(");
            retVal.Append(string.Format("SubcmdId: {0}", SubcmdId));
            retVal.Append(string.Format(", Length: {0}", Length));
            retVal.Append(string.Format(", InhibitUi: {0}", InhibitUi));
            retVal.Append(string.Format(", InhibitAdaptiveTuningAuto: {0}", InhibitAdaptiveTuningAuto));
            retVal.Append(string.Format(", ForceVolumeReset: {0}", ForceVolumeReset));
            retVal.Append(string.Format(", ForceUserControlDemo: {0}", ForceUserControlDemo));
            retVal.Append(")");
            return retVal.ToString();
        }
    } // Class

} // Namespace
