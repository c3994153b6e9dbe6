/*
 * Charger and battery setting codes, each a small index whose meaning is spelled in its member
 * name. The stored number is the index, not the voltage, time, temperature or current itself.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum ChargeConstantVoltageDefaultSet : int
    {
        /// <summary>
        /// Names step by 25 mV per index from 3.6 V: 0x8 gives 3.6 + 8 × 0.025 = 3.8 V (e3V8), and
        /// 0x28 gives 4.6 V.
        /// </summary>
        e3V6 = 0x0,
        e3V625 = 0x1,
        e3V65 = 0x2,
        e3V675 = 0x3,
        e3V7 = 0x4,
        e3V725 = 0x5,
        e3V75 = 0x6,
        e3V775 = 0x7,
        e3V8 = 0x8,
        e3V825 = 0x9,
        e3V85 = 0xA,
        e3V875 = 0xB,
        e3V9 = 0xC,
        e3V925 = 0xD,
        e3V95 = 0xE,
        e3V975 = 0xF,
        e4V = 0x10,
        e4V025 = 0x11,
        e4V05 = 0x12,
        e4V075 = 0x13,
        e4V1 = 0x14,
        e4V125 = 0x15,
        e4V15 = 0x16,
        e4V175 = 0x17,
        e4V2 = 0x18,
        e4V225 = 0x19,
        e4V25 = 0x1A,
        e4V275 = 0x1B,
        e4V3 = 0x1C,
        e4V325 = 0x1D,
        e4V35 = 0x1E,
        e4V375 = 0x1F,
        e4V4 = 0x20,
        e4V425 = 0x21,
        e4V45 = 0x22,
        e4V475 = 0x23,
        e4V5 = 0x24,
        e4V525 = 0x25,
        e4V55 = 0x26,
        e4V575 = 0x27,
        e4V6 = 0x28,
    }

    public enum ChargeTopOffTimeDefaultSet : int
    {
        /// <summary>
        /// Each index adds 5 minutes: 0x3 × 5 = 15 minutes.
        /// </summary>
        e0Minutes = 0x0,
        e5Minutes = 0x1,
        e10Minutes = 0x2,
        e15Minutes = 0x3,
        e20Minutes = 0x4,
        e25Minutes = 0x5,
        e30Minutes = 0x6,
        e35Minutes = 0x7,
    }

    public enum ColdBatteryTemperatureThresholdDefaultSet : int
    {
        /// <summary>
        /// Rises 5 °C per index from −10 °C, so 0x2 is 0 °C.
        /// </summary>
        Negative10C = 0x0,
        Negative5C = 0x1,
        e0C = 0x2,
        e5C = 0x3,
    }

    public enum BatteryDischargeCurrentFullScaleDefaultSet : int
    {
        /// <summary>
        /// The names do not step evenly, so no formula maps an index to a current.
        /// </summary>
        e8mA2 = 0x0,
        e40mA5 = 0x1,
        e72mA3 = 0x2,
        e103mA4 = 0x3,
        e134mA1 = 0x4,
        e164mA1 = 0x5,
        e193mA7 = 0x6,
        e222mA7 = 0x7,
        e251mA2 = 0x8,
        e279mA3 = 0x9,
        e300mA = 0xA,
    }

    public enum CoolBatteryTemperatureThresholdDefaultSet : int
    {
        /// <summary>
        /// Starts at 0 °C, so 0x2 means 10 °C here but 0 °C in the cold threshold.
        /// </summary>
        e0C = 0x0,
        e5C = 0x1,
        e10C = 0x2,
        e15C = 0x3,
    }
}
