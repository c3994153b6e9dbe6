/*
 * Defines the low-frequency roll-off settings as a string-backed enumeration on
 * StringEnumerationBase, with one shared static instance per setting built from its name. None is
 * a separate value next to Off, Partial and Full.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Directionality
{
    public class LowFrequencyRollOffMode : StringEnumerationBase<LowFrequencyRollOffMode>
    {
        public LowFrequencyRollOffMode() { }

        public LowFrequencyRollOffMode(string mode) : base(mode) {}

        public static LowFrequencyRollOffMode None { get; } = new LowFrequencyRollOffMode("None");
        public static LowFrequencyRollOffMode Off { get; } = new LowFrequencyRollOffMode("Off");
        public static LowFrequencyRollOffMode Partial { get; } = new LowFrequencyRollOffMode("Partial");
        public static LowFrequencyRollOffMode Full { get; } = new LowFrequencyRollOffMode("Full");
    }
}
