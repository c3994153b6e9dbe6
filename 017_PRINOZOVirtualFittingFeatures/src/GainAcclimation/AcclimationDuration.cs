/*
 * Defines a fixed set of named acclimation durations, from two weeks up to six months, each a
 * shared static instance built on StringEnumerationBase with its own setting string.
 */
namespace PRINOZO.VirtualFitting.Features.GainAcclimation
{
    using PRINOZO.Common.ComponentFramework.Data;

    public class AcclimationDuration : StringEnumerationBase<AcclimationDuration>
    {
        /// <summary>
        /// The parameterless constructor passes no setting to the base, while every static member
        /// below goes through the string constructor.
        /// </summary>
        public AcclimationDuration() { }

        public AcclimationDuration(string setting)
            : base(setting)
        {
        }

        public static AcclimationDuration TwoWeeks { get; } = new AcclimationDuration("TwoWeeks");
        public static AcclimationDuration OneMonth { get; } = new AcclimationDuration("OneMonth");
        public static AcclimationDuration TwoMonths { get; } = new AcclimationDuration("TwoMonths");
        public static AcclimationDuration ThreeMonths { get; } = new AcclimationDuration("ThreeMonths");
        public static AcclimationDuration FourMonths { get; } = new AcclimationDuration("FourMonths");
        public static AcclimationDuration FiveMonths { get; } = new AcclimationDuration("FiveMonths");
        public static AcclimationDuration SixMonths { get; } = new AcclimationDuration("SixMonths");
    }
}
