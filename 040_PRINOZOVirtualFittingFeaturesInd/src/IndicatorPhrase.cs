/*
 * Defines a fixed set of named indicator phrases as shared static instances, each built from a
 * string identical to its property name. Two checks group them into numeric phrases and
 * telephone-type phrases. Both checks compare the current instance with the listed static
 * instances using the base type's equality.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    public class IndicatorPhrase : StringEnumerationBase<IndicatorPhrase>
    {
        /// <summary>
        /// Adding a phrase means adding a static property here; the checks only cover the instances
        /// they list, so a new numeric or phone phrase must also be added to IsNumeric or
        /// IsTelephone. One through Four are the only phrases IsNumeric accepts.
        /// </summary>
        public static IndicatorPhrase One { get; } = new("One");
        public static IndicatorPhrase Two { get; } = new("Two");
        public static IndicatorPhrase Three { get; } = new("Three");
        public static IndicatorPhrase Four { get; } = new("Four");
        public static IndicatorPhrase Speech { get; } = new("Speech");
        public static IndicatorPhrase Noise { get; } = new("Noise");
        public static IndicatorPhrase Quiet { get; } = new("Quiet");
        public static IndicatorPhrase Everyday { get; } = new("Everyday");
        public static IndicatorPhrase Home { get; } = new("Home");
        public static IndicatorPhrase Kitchen { get; } = new("Kitchen");
        public static IndicatorPhrase Theater { get; } = new("Theater");
        public static IndicatorPhrase Pub { get; } = new("Pub");
        public static IndicatorPhrase Worship { get; } = new("Worship");
        public static IndicatorPhrase Work { get; } = new("Work");
        public static IndicatorPhrase Train { get; } = new("Train");
        public static IndicatorPhrase Gym { get; } = new("Gym");
        public static IndicatorPhrase Golf { get; } = new("Golf");
        public static IndicatorPhrase School { get; } = new("School");
        public static IndicatorPhrase Office { get; } = new("Office");
        public static IndicatorPhrase Tinnitus { get; } = new("Tinnitus");
        public static IndicatorPhrase Normal { get; } = new("Normal");
        public static IndicatorPhrase Meeting { get; } = new("Meeting");
        public static IndicatorPhrase Crowd { get; } = new("Crowd");
        public static IndicatorPhrase Restaurant { get; } = new("Restaurant");
        public static IndicatorPhrase Car { get; } = new("Car");
        public static IndicatorPhrase Auditorium { get; } = new("Auditorium");
        public static IndicatorPhrase Music { get; } = new("Music");
        public static IndicatorPhrase Television { get; } = new("Television");
        public static IndicatorPhrase Outdoors { get; } = new("Outdoors");
        public static IndicatorPhrase Master { get; } = new("Master");
        public static IndicatorPhrase Automatic { get; } = new("Automatic");
        public static IndicatorPhrase Loop { get; } = new("Loop");
        /// <summary>
        /// Mute and Telephone here are phrase instances, separate from the IndicatorEvent members
        /// with the same names.
        /// </summary>
        public static IndicatorPhrase Mute { get; } = new("Mute");
        public static IndicatorPhrase Streaming { get; } = new("Streaming");
        /// <summary>
        /// Telephone and Mobile are the two phrases IsTelephone accepts.
        /// </summary>
        public static IndicatorPhrase Telephone { get; } = new("Telephone");
        public static IndicatorPhrase Mobile { get; } = new("Mobile");
        public static IndicatorPhrase Personal { get; } = new("Personal");

        /// <summary>
        /// The parameterless constructor passes nothing to the base; every static instance uses the
        /// string constructor below.
        /// </summary>
        public IndicatorPhrase()
        {
        }

        /// <summary>
        /// Passes the phrase's name string to the base type.
        /// </summary>
        public IndicatorPhrase(string indicatorPhrase)
            : base(indicatorPhrase)
        {
        }

        /// <summary>
        /// Checks whether the given phrase is one of the numeric indicator phrases.
        /// </summary>
        public bool IsNumeric => this == One || this == Two || this == Three || this == Four;

        /// <summary>
        /// Checks whether the given phrase is one of the telephone program type indicator phrases.
        /// </summary>
        public bool IsTelephone => this == Telephone || this == Mobile;
    }
}
