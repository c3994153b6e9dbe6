/*
 * Defines a fixed set of named response values for automatic telephone handling, each a shared
 * static instance built from a string equal to its property name through the StringEnumerationBase
 * constructor.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AudioInput
{
    public class AutomaticTelephoneResponseEvent : StringEnumerationBase<AutomaticTelephoneResponseEvent>
    {
        public AutomaticTelephoneResponseEvent()
        {}
        public AutomaticTelephoneResponseEvent(string mode) : base(mode) { }

        /// <summary>
        /// Each instance is created once, when the class is first used, and the same instance is
        /// returned from its getter on every access.
        /// </summary>
        public static AutomaticTelephoneResponseEvent GiantMagnetoresistanceDisabled { get; } = new AutomaticTelephoneResponseEvent("GiantMagnetoresistanceDisabled");
        public static AutomaticTelephoneResponseEvent DoNothing { get; } = new AutomaticTelephoneResponseEvent("DoNothing");
        public static AutomaticTelephoneResponseEvent MemorySync { get; } = new AutomaticTelephoneResponseEvent("MemorySync");
        public static AutomaticTelephoneResponseEvent CrosMemorySync { get; } = new AutomaticTelephoneResponseEvent("CrosMemorySync");
    }
}
