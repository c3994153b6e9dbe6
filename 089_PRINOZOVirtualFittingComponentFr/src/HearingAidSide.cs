/*
 * Names a hearing-aid side as a string-backed enumeration with four predefined values, and maps
 * each value to its opposite side and to the Side enum, treating each WicrosTx value as the plain
 * side it names.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class HearingAidSide : StringEnumerationBase<HearingAidSide>
    {
        public static HearingAidSide Right { get; } = new HearingAidSide("Right");
        public static HearingAidSide Left { get; } = new HearingAidSide("Left");
        public static HearingAidSide RightWicrosTx { get; } = new HearingAidSide("RightWicrosTx");
        public static HearingAidSide LeftWicrosTx { get; } = new HearingAidSide("LeftWicrosTx");

        public HearingAidSide()
        {
        }

        public HearingAidSide(string side) : base(side)
        {
        }

        /// <summary>
        /// Right and RightWicrosTx give Left; every other value, including LeftWicrosTx and any
        /// value outside the four, gives Right. The result is always a plain side, never a WicrosTx
        /// one.
        /// </summary>
        public HearingAidSide OppositeSide
        {
            get
            {
                if (this == Right || this == RightWicrosTx)
                {
                    return Left;
                }

                return Right;
            }
        }

        public Side AsEnum()
        {
            if (this == Left || this == LeftWicrosTx)
            {
                return Side.Left;
            }

            if (this == Right || this == RightWicrosTx)
            {
                return Side.Right;
            }

            // Reached only by a value that matches none of the four predefined sides.
            return Side.None;
        }
    }
}
