/*
 * Describes the live state of one GAP connection as a wire structure: the security state, the
 * identity and over-the-air addresses for both sides, the connection handle, the interval, latency
 * and timeout values, the local role and the master clock accuracy.
 */
#region Using Directives

using System;
using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

#endregion

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
    public interface IBLEGAPConnDesc : IWireStructure
    {
        IBLEGAPSecState GAPSecurityState { get; }
        IBLEAddr OurIDAddr { get; }
        IBLEAddr PeerIDAddr { get; }
        IBLEAddr OurOTAAddr { get; }
        IBLEAddr PeerOTAAddr { get; }
        UInt16 ConnHandle { get; }
        UInt16 ConnItvl { get;  }
        UInt16 ConnLatency { get; }
        UInt16 SupervisionTimeout { get; }
        GAPConnectionRole Role { get; }
        Byte MasterClockAccuracy { get; }
    }
}
