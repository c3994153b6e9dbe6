namespace PRINOZO.FCP.Programmers
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when a wired device does not acknowledge its I2C address.
    /// </summary>
    [Serializable]
    public class WiredDeviceI2CNackException : DeviceConnectionException
    {
        public WiredDeviceI2CNackException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected WiredDeviceI2CNackException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
