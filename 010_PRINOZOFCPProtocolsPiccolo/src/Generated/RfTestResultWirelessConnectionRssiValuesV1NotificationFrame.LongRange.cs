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
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Piccolo protocol support for legacy PairedDeviceCategories makes a lot of this complexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", Justification = "Piccolo protocol support for legacy PairedDeviceCategories may require context")]
    #endif
    internal class RfTestResultWirelessConnectionRssiValuesV1NotificationFrame : IRfTestResultWirelessConnectionRssiValuesV1NotificationFrame
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="RfTestResultWirelessConnectionRssiValuesV1NotificationFrame" /> class.
        /// </summary>
        /// <param name="rawBytes">Raw data that will be used to create this instance.</param>
        public RfTestResultWirelessConnectionRssiValuesV1NotificationFrame(ArraySegment<byte> rawBytes)
        {
            var value = FromBytes(rawBytes);
            _rawBytes = rawBytes;

            ConnectionType = value.ConnectionType;
            RssiValue = value.RssiValue;

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RssiValue, nameof(RssiValue), (sbyte)-128, (sbyte)127);
        }

        /// <summary>
        /// Gets the ConnectionType.
        /// </summary>
        public PairedDeviceCategories ConnectionType { get; }

        /// <summary>
        /// Gets the RssiValue.
        /// </summary>
        public sbyte RssiValue { get; }

        /// <summary>
        /// Static function for serializing the basic data types of a <see cref="RfTestResultWirelessConnectionRssiValuesV1NotificationFrame" /> instance.
        /// </summary>
        /// <param name="connectionType">.</param>
        /// <param name="rssiValue">.</param>
        /// <returns>A serialized byte array.</returns>
        public static IReadOnlyList<byte> ToBytes(PairedDeviceCategories connectionType, sbyte rssiValue)
        {
            var bytes = new List<byte>();

            bytes.AddRange(IntExtensions.ToBigEndianBytes((int)connectionType, 1));
            bytes.Add((byte)rssiValue);
            if (bytes.Count < 2)
            {
                bytes.AddRange(new byte[2 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Static function for deserializing the basic data types of a <see cref="RfTestResultWirelessConnectionRssiValuesV1NotificationFrame" /> instance.
        /// </summary>
        /// <param name="bytes">Raw data that will be used to create this instance.</param>
        public static (PairedDeviceCategories ConnectionType, sbyte RssiValue) FromBytes(ArraySegment<byte> bytes)
        {
            PairedDeviceCategories connectionType = (PairedDeviceCategories)bytes.Array[bytes.Offset + 0];

            sbyte rssiValue = (sbyte)bytes.Array[bytes.Offset + 1];

            return (ConnectionType: connectionType, RssiValue: rssiValue);
        }

        /// <summary>
        /// Deserializes an <see cref="RfTestResultWirelessConnectionRssiValuesV1NotificationFrame" /> array from byte data.
        /// </summary>
        /// <param name="bytes">The data.</param>
        /// <returns>An <see cref="RfTestResultWirelessConnectionRssiValuesV1NotificationFrame" /> array.</returns>
        public static IRfTestResultWirelessConnectionRssiValuesV1NotificationFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var value = new RfTestResultWirelessConnectionRssiValuesV1NotificationFrame[bytes.Count / 2];
            int processing = 0;
            for (int offset = 0; offset < bytes.Count; offset += 2)
            {
                if (bytes.Count - offset < 2)
                {
                    break;
                }

                value[processing++] = new RfTestResultWirelessConnectionRssiValuesV1NotificationFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, 2));
            }

            return value;
        }

        /// <summary>
        /// Determines whether the values of parameters in this class are the same as this instance.
        /// Optimized to return false if <paramref name="obj" /> is <b>null</b> or does not match this type.
        /// Optimized to return false if the first value does not match, not necessarily checking all values.
        /// </summary>
        /// <param name="obj">The object being compared to this object.</param>
        /// <returns><c>true</c> if all properties and fields are equal (or if both are null); otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, this))
            {
                return true;
            }

            if (!(obj is RfTestResultWirelessConnectionRssiValuesV1NotificationFrame item))
            {
                return false;
            }

            return object.Equals(ConnectionType, item.ConnectionType) &&
                object.Equals(RssiValue, item.RssiValue);
        }

        /// <summary>
        /// Gets the hash code from the values of the properties of this class.
        /// </summary>
        /// <returns>This class' hash code.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = 0;
                result = result ^ (ConnectionType.GetHashCode() * 397);
                result = result ^ (RssiValue.GetHashCode() * 397);
                return result;
            }
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string grouping of this instance's values.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("RfTestResultWirelessConnectionRssiValuesV1NotificationFrame(");
            sb.Append($"ConnectionType: {ConnectionType}");
            sb.Append($", RssiValue: {RssiValue}");
            sb.Append($")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a representation of this type of data as a collection of serialized bytes.
        /// </summary>
        /// <returns>The serialized byte data of this instance.</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}
#pragma warning restore SA1507 // Code should not contain multiple blank lines in a row
#pragma warning restore SA1513 // Closing brace must be followed by blank line
#pragma warning restore SA1518 // File should not end with a blank line
#pragma warning restore SA1122 // Use string.Empty for empty strings
#pragma warning restore SA1629 // Documentation text should end with a period
