/*
 * Event data for a changed GATT characteristic: the service and characteristic UUIDs, the bytes
 * received, and a flag that tells whether they arrived as a notification.
 */
using PRINOZO.FCP.Programmers.Connection.Gatt;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Connection
{
    public class CharacteristicChangedEventArgs : EventArgs
    {
        public CharacteristicChangedEventArgs(
            Uuid serviceUuid, Uuid characteristicUuid, byte[] data, bool isNotification)
        {
            ServiceUuid = serviceUuid;
            CharacteristicUuid = characteristicUuid;
            Data = data;
            IsNotification = isNotification;
        }

        public Uuid CharacteristicUuid { get; }

        public Uuid ServiceUuid { get; }

        /// <summary>
        /// A public field holding the given array itself, so later changes made to that array show
        /// through here.
        /// </summary>
        public IReadOnlyList<byte> Data;

        public bool IsNotification { get; }
    }
}
