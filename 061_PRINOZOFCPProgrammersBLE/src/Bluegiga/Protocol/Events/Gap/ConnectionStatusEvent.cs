/*
 * Decodes a connection status event from a raw payload span into typed fields: handle, status
 * flags, peer address and its type, connection timing and an optional bond handle. Unlike the
 * other event types it takes the payload span itself, not a BluegigaMessage. The struct is
 * immutable and compares by value across every decoded field, with a hash built from the same
 * fields.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap
{
    public readonly struct ConnectionStatusEvent : IBluegigaEventResponse, IEquatable<ConnectionStatusEvent>
    {
        readonly byte connectionHandle;
        readonly ConnectionStatusFlags statusFlags;
        readonly DeviceAddress deviceAddress;
        readonly BleDeviceAddressType addressType;
        readonly ushort connectionInterval;
        readonly ushort supervisionTimeout;
        readonly ushort latency;
        /// <summary>
        /// Null when the event reports no bond.
        /// </summary>
        readonly byte? bondHandle;
        public ConnectionStatusEvent(in ReadOnlySpan<byte> buffer)
        {
            // Sixteen bytes is the fixed layout read below. Longer buffers are accepted and the
            // extra bytes ignored.
            if (buffer.Length < 16)
            {
                throw new ArgumentOutOfRangeException(nameof(buffer), $"The provided buffer's length is less than {16}");
            }

            connectionHandle = buffer[0];
            statusFlags = (ConnectionStatusFlags)buffer[1];
            // Address bytes 2 to 7 are reversed before building the DeviceAddress, so byte 7 comes
            // first. The address must exist before the type is chosen below, because the random
            // subtype is read from it.
            deviceAddress = new DeviceAddress(buffer.Slice(2, 6).ToArray().Reverse());
            // Only 0 means Public. Any other value is random, its subtype read from the address.
            addressType = buffer[8] == 0
                ? BleDeviceAddressType.Public
                : deviceAddress.GetSubTypeOfRandomAddress();
            // Timing values are little-endian byte pairs: 0x18, 0x00 gives 24.
            connectionInterval = (ushort)(buffer[9] + (buffer[10] << 8));
            supervisionTimeout = (ushort)(buffer[11] + (buffer[12] << 8));
            latency = (ushort)(buffer[13] + (buffer[14] << 8));
            bondHandle = null;
            // 0xFF means no bond and leaves BondHandle null; any other value is kept as the bond
            // handle.
            if (buffer[15] != 0xFF)
            {
                bondHandle = buffer[15];
            }
        }

        public byte ConnectionHandle => connectionHandle;
        public ConnectionStatusFlags StatusFlags => statusFlags;
        public DeviceAddress DeviceAddress => deviceAddress;
        public BleDeviceAddressType AddressType => addressType;
        public ushort ConnectionInterval => connectionInterval;
        public ushort SupervisionTimeout => supervisionTimeout;
        public ushort Latency => latency;
        public byte? BondHandle => bondHandle;

        public CommandClassId CommandClass => CommandClassId.Connection;
        public byte EventCommandCode => 0x00; // conn_status

        public override bool Equals(object obj) => obj is ConnectionStatusEvent @event && Equals(@event);

        /// <summary>
        /// Comparing the nullable BondHandle treats two missing bonds as equal and a missing bond
        /// as unequal to any value.
        /// </summary>
        public bool Equals(ConnectionStatusEvent other) => ConnectionHandle == other.ConnectionHandle && StatusFlags == other.StatusFlags && DeviceAddress.Equals(other.DeviceAddress) && AddressType == other.AddressType && ConnectionInterval == other.ConnectionInterval && SupervisionTimeout == other.SupervisionTimeout && Latency == other.Latency && BondHandle == other.BondHandle;
        public override int GetHashCode()
        {
            var hashCode = 371885839;
            hashCode = hashCode * -1521134295 + ConnectionHandle.GetHashCode();
            hashCode = hashCode * -1521134295 + StatusFlags.GetHashCode();
            hashCode = hashCode * -1521134295 + DeviceAddress.GetHashCode();
            hashCode = hashCode * -1521134295 + AddressType.GetHashCode();
            hashCode = hashCode * -1521134295 + ConnectionInterval.GetHashCode();
            hashCode = hashCode * -1521134295 + SupervisionTimeout.GetHashCode();
            hashCode = hashCode * -1521134295 + Latency.GetHashCode();
            hashCode = hashCode * -1521134295 + BondHandle.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(ConnectionStatusEvent left, ConnectionStatusEvent right) => left.Equals(right);
        public static bool operator !=(ConnectionStatusEvent left, ConnectionStatusEvent right) => !left.Equals(right);
    }
}
