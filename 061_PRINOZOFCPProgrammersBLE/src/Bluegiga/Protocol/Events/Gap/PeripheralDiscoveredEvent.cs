/*
 * Decodes a GAP scan result event into settable properties: signal strength, advertisement type,
 * advertiser address and address type, bond handle and optional scan response data. Equals
 * compares these fields, and ToString builds a multi-line summary.
 */
using System;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap
{
    public class PeripheralDiscoveredEvent : IBluegigaEventResponse, IEquatable<PeripheralDiscoveredEvent>
    {
        public int Rssi { get; set; }
        public byte AdType { get; set; }
        public DeviceAddress AdvertiserAddress { get; set; }
        public byte AddressType { get; set; }
        public byte BondHandle { get; set; }
        public BluegigaByteArray ScanResponseData { get; set; }

        public CommandClassId CommandClass => CommandClassId.GenericAccessProfile;
        public byte EventCommandCode => 0x00;

        public PeripheralDiscoveredEvent(in BluegigaMessage response)
        {
            // The RSSI byte is signed, so 0xC4 becomes -60.
            Rssi = (sbyte)response.Payload[0];
            AdType = response.Payload[1];
            {
                var payload = response.Payload.Slice(2);
                // Payload bytes 2 to 7 form the six-byte advertiser address.
                AdvertiserAddress = new DeviceAddress(payload.ParseUnsignedLongFromSpan(6));

                // The remaining fields sit at fixed offsets of the full payload, so the span is
                // reset rather than sliced.
                payload = response.Payload;
                AddressType = payload[8];
                BondHandle = response.Payload[9];

                // Byte 10 is the scan response length. When it is 0, ScanResponseData stays unset;
                // otherwise it gets the memory from that length byte to the end of the message.
                if (response.Payload[10] > 0)
                    ScanResponseData = new BluegigaByteArray(response.HeaderAndMessageBytes.Slice(4 + 10));
            }
        }

        public bool Equals(PeripheralDiscoveredEvent other)
        {
            if (other != null)
            {
                if (Rssi == other.Rssi && AdType == other.AdType && AdvertiserAddress.Equals(other.AdvertiserAddress) && AddressType == other.AddressType && BondHandle == other.BondHandle)
                {
                    return ((ScanResponseData == other.ScanResponseData));
                }
            }

            return false;
        }

        public override string ToString()
        {
            var builder = new StringBuilder(64);
            builder.AppendLine($"Address: {AdvertiserAddress}, Type: {AddressType}");
            builder.AppendLine($"Rssi: {Rssi}");
            builder.AppendLine($"Ad Type: {AdType}");
            builder.AppendLine($"Bond Handle: {BondHandle}");
            // The scan response bytes are printed in hex only when there are any.
            if (ScanResponseData.DataLength > 0)
                builder.AppendLine("Scan Response: " + ScanResponseData.Data.ToArray().ToHexString(" "));

            return builder.ToString();
        }
    }
}
