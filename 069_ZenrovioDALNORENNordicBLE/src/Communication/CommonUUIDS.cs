/*
 * Defines two shared attribute UUID keys, built once when the type initializes: 0x1800 for the GAP
 * service and 0x2902 for the client characteristic configuration descriptor.
 */
using System.IO.Ports;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
    public static class CommonUUIDS
    {
        public static readonly IUUID GAPService = UUID.CreateUUIDKeyManually(0x1800);
        public static readonly IUUID CCCDType = UUID.CreateUUIDKeyManually(0x2902);
    }
}
