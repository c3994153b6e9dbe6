/*
 * Offers three telephone release durations as string-named static instances on
 * StringEnumerationBase.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AudioInput
{
    public class TelephoneReleaseTime : StringEnumerationBase<TelephoneReleaseTime>
    {
        public TelephoneReleaseTime()
        {}
        public TelephoneReleaseTime(string telephoneReleaseTime) : base(telephoneReleaseTime) { }

        /// <summary>
        /// The durations exist only as names, listed from longest to shortest, and the class holds
        /// no time value.
        /// </summary>
        public static TelephoneReleaseTime FiveSeconds { get; } = new TelephoneReleaseTime("FiveSeconds");
        public static TelephoneReleaseTime ThreeSeconds { get; } = new TelephoneReleaseTime("ThreeSeconds");
        public static TelephoneReleaseTime TwoSeconds { get; } = new TelephoneReleaseTime("TwoSeconds");
    }
}
