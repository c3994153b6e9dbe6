/*
 * Builds a Nordic GAP connection-parameter record from a generic one by converting the millisecond
 * interval and supervision timeout into BLE units and adding fixed connection-event and scan
 * values.
 */
using PRINOZO.FCP.Programmers.Connection;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    public static class BLEConnectionSettingsExtensions
    {
        public static IGAPConnectionParameters ToIGAPConnectionParameters(this IBleConnectionParameters connectionParameters)
        {
            // Min and max interval get the same value, so only one interval is requested; division
            // truncates, e.g. 30 ms / 1.25 = 24 units, 31 ms gives 24.8 → 24, and a 4000 ms
            // timeout / 10 = 400.
            return new GAPConnectionParams()
            {
                itvl_max = (ushort)(connectionParameters.ConnectionInterval / 1.25),
                itvl_min = (ushort)(connectionParameters.ConnectionInterval / 1.25),
                latency = (ushort)connectionParameters.Latency,
                supervision_timeout = (ushort)(connectionParameters.SupervisionTimeout / 10),
                max_ce_len = 48 * 16,
                min_ce_len = 16,
                scan_itvl = 32,
                scan_window = 16
            };
        }
    }
}
