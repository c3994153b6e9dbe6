/*
 * Defines four named equalizer positions for accessories, each a shared static instance that wraps
 * the string passed to the base constructor. The string constructor also lets callers build other
 * values, and the parameterless constructor leaves the value to the base class.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    public class AccessoryEqualizerPosition : StringEnumerationBase<AccessoryEqualizerPosition>
    {
        public AccessoryEqualizerPosition()
        {
        }

        public AccessoryEqualizerPosition(string position) : base(position)
        {
        }

        public static AccessoryEqualizerPosition Equalized = new AccessoryEqualizerPosition("Equalized");

        public static AccessoryEqualizerPosition TrebleBoost = new AccessoryEqualizerPosition("TrebleBoost");

        public static AccessoryEqualizerPosition BassBoost = new AccessoryEqualizerPosition("BassBoost");

        public static AccessoryEqualizerPosition OverallBoost = new AccessoryEqualizerPosition("OverallBoost");
    }
}
