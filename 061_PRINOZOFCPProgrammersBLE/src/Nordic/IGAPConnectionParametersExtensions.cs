/*
 * Converts a Nordic GAP connection-parameter record back into generic parameters in milliseconds.
 */
using PRINOZO.FCP.Programmers.Connection;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    public static class IGAPConnectionParametersExtensions
    {
        public static IBleConnectionParameters ToBLEConnectionSettings(this IGAPConnectionParameters connectionParameters)
        {
            // Only itvl_min is used and itvl_max is ignored; e.g. 24 units → 30 ms, 25 → 31.25 →
            // 31 ms, and a timeout of 400 → 4000 ms, while latency passes through unchanged.
            return new BleConnectionParameters((ushort)(connectionParameters.itvl_min * 1.25), (ushort)(connectionParameters.supervision_timeout * 10), connectionParameters.latency); // time needs to be expressed im ms not nordic units.
        }
    }
}
