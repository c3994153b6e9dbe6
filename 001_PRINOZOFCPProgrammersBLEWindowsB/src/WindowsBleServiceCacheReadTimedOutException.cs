using System;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

/// <summary>
/// Reading the Windows GATT service cache of a bonded device timed out; the device has to be
/// unpaired from Windows by hand.
/// </summary>
public class WindowsBleServiceCacheReadTimedOutException : BLEDeviceCommunicationException
{
    public WindowsBleServiceCacheReadTimedOutException(string message) : base(message) { }
}
