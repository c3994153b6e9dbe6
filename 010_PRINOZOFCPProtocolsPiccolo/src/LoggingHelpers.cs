/*
 * Extension methods that write Debug log lines for byte traffic to and from a device. Each line is
 * tagged with a device label and the session id. ">>" marks outgoing data, and "<<" with HEADER or
 * PAYLOAD marks incoming data.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public static class LoggingHelpers
    {
        public static void DataToAid(this ICategorizedLogger logger, DeviceAddress address, int piccoloSessionId, byte[] bytes)
        {
            // A null or zero-length buffer is logged as "No data" instead of an empty hex string.
            string bufferString = bytes == null || bytes.Length < 1 ? "No data" : bytes.ToHexString(" ");
            logger.Debug(() => $"{GetDeviceAddressString(address)} ({piccoloSessionId}) >> {bufferString}");
        }

        public static void DataFromAid(this ICategorizedLogger logger, DeviceAddress address, int piccoloSessionId, bool isHeader, byte[] bytes)
        {
            string bufferString = bytes == null || bytes.Length < 1 ? "No data" : bytes.ToHexString(" ");
            string headerOrPayload = isHeader ? "HEADER" : "PAYLOAD";
            logger.Debug(() => $"{GetDeviceAddressString(address)} ({piccoloSessionId}) {headerOrPayload} << {bufferString}");
        }

        /// <summary>
        /// If WiredAddresses reports a side other than Side.None, the device is labelled by that
        /// side's name; otherwise it uses the address's ToString("") text.
        /// </summary>
        private static string GetDeviceAddressString(DeviceAddress deviceAddress)
        {
            Side side = WiredAddresses.GetWiredSide(deviceAddress);
            return side != Side.None ? side.ToString() : deviceAddress.ToString("");
        }
    }
}
