using System;

using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
    public interface IGAPConnectionParameters : IWireStructure
    {
        /* Scan parameters */
        UInt16 scan_itvl { get; set; }        // Scan Interval (N * 0.625 msec) */
        UInt16 scan_window { get; set; }      // Scan Window (N * 0.625 msec) */

        /* Connection interval parameters */
        UInt16 itvl_min { get; } // (N * 1.25 msec) */
        UInt16 itvl_max { get; } // (N * 1.25 msec) */
        /// <summary>
        /// Latency is the number of connection events the peripheral may skip.
        /// </summary>
        UInt16 latency { get; } // Connection Latency */
        UInt16 supervision_timeout { get; } // Supervision Timeout (N * 10 msec) */
        UInt16 min_ce_len { get; } // Minimum CE Length (N * 0.625 msec) */
        UInt16 max_ce_len { get; } // Maximum CE Length (N * 0.625 msec) */
    }
}
