/*
 * Event data for a characteristic value change that also records which message side it came from;
 * service, characteristic, payload and notification flag go to the base class.
 */
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote
{
    public class DeviceCharacteristicChangedEventArgs : CharacteristicChangedEventArgs
    {
        public MessageSide Side { get; }

        /// <summary>
        /// isNotification defaults to true when a caller omits it.
        /// </summary>
        public DeviceCharacteristicChangedEventArgs(MessageSide side, Uuid serviceUuid, Uuid characteristicUuid, byte[] data, bool isNotification = true) : base(serviceUuid, characteristicUuid, data, isNotification)
        {
            Side = side;
        }
    }
}
