/*
 * Byte-backed receiver sensor enums. RECEIVER_R2, RECEIVER_R3 and CMO_CONTINUOUS alias the values
 * 1, 2 and 1, so ToString may print either name.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal
{
    public enum ReceiverSensorType : byte
    {
        HeartRate,
        SpO2,
        Temperature,
        RECEIVER_R2 = SpO2,
        RECEIVER_R3 = Temperature
    }

    public enum ReceiverSensorMode : byte
    {
        OnDemand,
        Continuous,
        CMO_CONTINUOUS = Continuous
    }
}
