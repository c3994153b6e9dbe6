/*
 * String-valued enumeration of power-on delay lengths with three predefined instances, Short,
 * Medium and Long; the power management feature pins Short on CROS devices.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.PowerManagement
{
    public class PowerOnDelayLength : StringEnumerationBase<PowerOnDelayLength>
    {
        public PowerOnDelayLength() { }
        public PowerOnDelayLength(string setting) : base(setting) { }

        public static PowerOnDelayLength Short { get; } = new PowerOnDelayLength("Short");
        public static PowerOnDelayLength Medium { get; } = new PowerOnDelayLength("Medium");
        public static PowerOnDelayLength Long { get; } = new PowerOnDelayLength("Long");
    }
}
