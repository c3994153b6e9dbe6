namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    using System;
    using Programmers;

    /// <summary>
    /// The hearing aid is not connected (or the connection dropped) when the operation needs it.
    /// </summary>
    public class BLEDeviceNotConnectedException : BLEDeviceCommunicationException
    {
        public BLEDeviceNotConnectedException(string message)
            : base(message)
        {
        }

        public BLEDeviceNotConnectedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
