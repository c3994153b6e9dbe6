#pragma warning disable SA1507 // Code should not contain multiple blank lines in a row
#pragma warning disable SA1513 // Closing brace must be followed by blank line
#pragma warning disable SA1518 // File should not end with a blank line
#pragma warning disable SA1122 // Use string.Empty for empty strings
#pragma warning disable SA1629 // Documentation text should end with a period

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
#if LF_UNSAFE
    using System.Runtime.CompilerServices;
#endif
    using System.Text;
    using PRINOZO.Common.Extensions.System;

    #if DEBUG
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Piccolo protocol support for legacy TestIds makes a lot of this complexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", Justification = "Piccolo protocol support for legacy TestIds may require context")]
    #endif
    internal class RfTestResultV1Notification : IRfTestResultV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="RfTestResultV1Notification" /> class.
        /// </summary>
        /// <param name="rawBytes">Raw data that will be used to create this instance.</param>
        /// <param name="remainingBytes">Remaining bytes of '<paramref name="rawBytes"/>', not used for creation of current instance.</param>
        public RfTestResultV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var value = FromBytes(rawBytes, out remainingBytes);
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

            Length = value.Length;
            Passfail = value.Passfail;
            TestId = value.TestId;
        }

        /// <summary>
        /// Gets the Length.
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Gets the Passfail.
        /// </summary>
        public bool Passfail { get; }

        /// <summary>
        /// Gets the TestId.
        /// </summary>
        public RfTestIds TestId { get; }

        /// <summary>
        /// Gets the EnsEventGroupId that corresponds to this notification.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;

        /// <summary>
        /// Gets the SubcmdId that corresponds to this notification.
        /// </summary>
        public static byte SubcmdId { get; } = 0x5;

        /// <summary>
        /// Help function for converting a <see cref="RfTestResultV1Notification" /> instance to its serialized byte array format.
        /// </summary>
        /// <returns>A serialized byte array.</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }

        /// <summary>
        /// Static function for serializing the basic data types of a <see cref="RfTestResultV1Notification" /> instance.
        /// </summary>
        /// <param name="passfail">.</param>
        /// <param name="testId">.</param>
        /// <returns>A serialized byte array.</returns>
        public static IReadOnlyList<byte> ToBytes(bool passfail, RfTestIds testId)
        {
            var bytes = new List<byte>();

            bytes.AddRange(IntExtensions.ToBigEndianBytes(7, 1));
            bytes.Add((byte)5);
            byte lengthValue = 2;
            bytes.Add(lengthValue);
            bytes.Add((byte)(passfail ? 0x1 : 0x0));
            bytes.AddRange(IntExtensions.ToBigEndianBytes((int)testId, 1));
            return bytes;
        }

        /// <summary>
        /// Static function for deserializing the basic data types of a <see cref="RfTestResultV1Notification" /> instance.
        /// </summary>
        /// <param name="bytes">Raw data that will be used to create this instance.</param>
        /// <param name="remainingBytes">Remaining bytes of '<paramref name="bytes"/>', not used for creation of current instance.</param>
        public static (byte Length, bool Passfail, RfTestIds TestId) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 7)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            byte length = bytes[2];
            bool passfail = bytes.Count >= 3 + 1 && (0x1 & bytes[3 + 0]) != 0;

            var testId = bytes.Count >= 5 ? (RfTestIds)bytes[5 - 1] : (RfTestIds)0;

            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (Length: length, Passfail: passfail, TestId: testId);
        }

        /// <summary> Returns whether the type can be deserialized from the provided notification payload bytes. This specification does not permit unique values for some fields, so it is not possible to uniquely identify the type. </summary>
        /// <param name="notification"> The <see cref="IPiccoloEventNotification"/>. </param>
        /// <returns> True if the remaining bytes appear to be the current type, False if there is insufficient data in notification payload to make a determination. </returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
            {
                return false;
            }

            if (notification.ArgumentBytes.Count < 3)
            {
                return false;
            }

            return true;
        }

        /// <summary> Returns whether the type can be deserialized from the provided payload bytes. This specification does not permit unique values for some fields, so it is not possible to uniquely identify the type. </summary>
        /// <param name="bytes"> The contiguous bytes of the payload portion of an EnsPacket. </param>
        /// <returns> True if the remaining bytes appear to be the current type, False if there is insufficient data in payload to make a determination. </returns>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 5)
            {
                return false;
            }

            if (bytes[0] != 7)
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
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string grouping of this instance's values.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("RfTestResultV1Notification(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", Passfail: {Passfail}");
            sb.Append($", TestId: {TestId}");
            sb.Append($")");
            return sb.ToString();
        }

    }
}
#pragma warning restore SA1507 // Code should not contain multiple blank lines in a row
#pragma warning restore SA1513 // Closing brace must be followed by blank line
#pragma warning restore SA1518 // File should not end with a blank line
#pragma warning restore SA1122 // Use string.Empty for empty strings
#pragma warning restore SA1629 // Documentation text should end with a period
