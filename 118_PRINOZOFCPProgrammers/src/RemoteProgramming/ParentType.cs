namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// The first part of a remote programming message kind: what the message is about.
    /// </summary>
    public enum ParentType
    {
        Any,
        Client,
        Child,
        Device,
        MultiDevice,
        RemoteDevice,
        Characteristic,
        OpenTryb,
        HeartBeat,
        PairReceiver,
        BluetoothListBuilding,
        /// <summary>BLE messages of a remote programmer: events are device messages, requests
        /// characteristic messages and responses multi-device messages, as the BLE message types
        /// register them.</summary>
        BleEvent = Device,
        BleRequest = Characteristic,
        BleResponse = MultiDevice
    }
}
