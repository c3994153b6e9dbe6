namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal
{
    /// <summary>
    /// Byte sized; values follow declaration order from 0.
    /// </summary>
    public enum ReceiverSensorType : byte
    {
        HeartRate,
        SpO2,
        Temperature
    }

    public enum ReceiverSensorMode : byte
    {
        OnDemand,
        Continuous
    }
}
