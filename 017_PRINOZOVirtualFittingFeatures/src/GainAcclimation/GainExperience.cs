/*
 * Defines the named levels of a wearer's gain experience, each a shared static instance built on
 * StringEnumerationBase with its own setting string; Unknown is one of the named values.
 */
namespace PRINOZO.VirtualFitting.Features.GainAcclimation
{
    using PRINOZO.Common.ComponentFramework.Data;

    public class GainExperience : StringEnumerationBase<GainExperience>
    {
        /// <summary>
        /// The parameterless constructor passes no setting to the base, while every static member
        /// below uses the string constructor.
        /// </summary>
        public GainExperience() { }

        public GainExperience(string setting)
            : base(setting)
        {
        }

        public static GainExperience Unknown { get; } = new GainExperience("Unknown");
        public static GainExperience Novice { get; } = new GainExperience("Novice");
        public static GainExperience Familiar { get; } = new GainExperience("Familiar");
        public static GainExperience Experienced { get; } = new GainExperience("Experienced");
        public static GainExperience ExtraGain { get; } = new GainExperience("ExtraGain");
        public static GainExperience TransitionFromElroto { get; } = new GainExperience("TransitionFromElroto");
    }
}
