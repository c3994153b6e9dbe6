namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    using System;
    using Programmers;

    /// <summary>
    /// Communication with a hearing aid over BLE failed.
    /// </summary>
    public class BLEDeviceCommunicationException : DeviceConnectionException
    {
        public BLEDeviceCommunicationException(string message)
            : base(message)
        {
        }

        public BLEDeviceCommunicationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
