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
        BleEvent,
        BleRequest,
        BleResponse,
        OpenTryb,
        HeartBeat,
        PairReceiver,
        BluetoothListBuilding
    }
}
