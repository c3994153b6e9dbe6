/*
 * Enums used as IMU command arguments. Most rely on implicit numbering, so member order fixes
 * their values.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit
{
    public enum ImuSensorType : byte
    {
        RespiratoryRate
    }

    public enum ImuSensorMode : byte
    {
        OnDemand,
        Periodic
    }

    public enum ImuTestMode
    {
        NormalOperation,
        SelfTestDisable,
        PositiveSelfTest,
        NegativeSelfTest
    }

    public enum ImuOutputDataRate
    {
        PowerDown,
        /// <summary>
        /// The values run from PowerDown = 0 to _1Hz6 = 11, so _1Hz6 sits last even though its name
        /// gives the lowest rate. Inserting a member renumbers every later one.
        /// </summary>
        _12Hz5,
        _26Hz,
        _52Hz,
        _104Hz,
        _208Hz,
        _416Hz,
        _833Hz,
        _1kHz66,
        _3kHz33,
        _6kHz66,
        _1Hz6
    }

    public enum ImuAccelerometerFullScale
    {
        /// <summary>
        /// The order is not ascending by range: PlusMinus2g = 0, PlusMinus16g = 1, PlusMinus4g = 2,
        /// PlusMinus8g = 3.
        /// </summary>
        PlusMinus2g,
        PlusMinus16g,
        PlusMinus4g,
        PlusMinus8g
    }

    public enum ImuGyroscopeFullScale
    {
        _250DegreesPerSecond,
        _125DegreesPerSecond,
        _500DegreesPerSecond,
        /// <summary>
        /// Explicit values leave gaps: 250 = 0, 125 = 1, 500 = 2, 1000 = 4, 2000 = 6. The values 3
        /// and 5 have no name.
        /// </summary>
        _1000DegreesPerSecond = 4,
        _2000DegreesPerSecond = 6
    }
}
