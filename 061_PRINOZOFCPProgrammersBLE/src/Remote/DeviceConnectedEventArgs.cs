/*
 * Event data carrying only the message side on which a device connection was reported.
 */
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote
{
    public class DeviceConnectedEventArgs : System.EventArgs
    {
        public MessageSide Side { get; }

        public DeviceConnectedEventArgs(MessageSide side)
        {
            Side = side;
        }
    }
}
