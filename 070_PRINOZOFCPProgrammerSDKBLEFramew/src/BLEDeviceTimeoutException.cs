namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    using System;
    using Programmers;

    /// <summary>
    /// The hearing aid did not answer within the time allowed.
    /// </summary>
    public class BLEDeviceTimeoutException : BLEDeviceCommunicationException
    {
        public BLEDeviceTimeoutException(string message)
            : base(message)
        {
        }

        public BLEDeviceTimeoutException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
