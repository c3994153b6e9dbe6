/*
 * Defines the fixed set of actions a favorite button can be set to, as shared static instances of
 * a string-based enumeration, each built from a string that matches its property name.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    public class FavoriteButtonAction : StringEnumerationBase<FavoriteButtonAction>
    {
        public FavoriteButtonAction() { }
        public FavoriteButtonAction(string action) : base(action) { }

        /// <summary>
        /// Each static property is created once when the class is initialized, and every read
        /// returns that same instance; None is a real value, not a null.
        /// </summary>
        public static FavoriteButtonAction None { get; } = new FavoriteButtonAction("None");
        public static FavoriteButtonAction SelfCheck { get; } = new FavoriteButtonAction("SelfCheck");
        public static FavoriteButtonAction StartStopAudioStream { get; } = new FavoriteButtonAction("StartStopAudioStream");
        public static FavoriteButtonAction NoiseControl { get; } = new FavoriteButtonAction("NoiseControl");
        public static FavoriteButtonAction AdaptiveTuning { get; } = new FavoriteButtonAction("AdaptiveTuning");
        public static FavoriteButtonAction JumpToMemory4 { get; } = new FavoriteButtonAction("JumpToMemory4");
        public static FavoriteButtonAction TinnitusOnOff { get; } = new FavoriteButtonAction("TinnitusOnOff");
        public static FavoriteButtonAction AccessoryStartStop { get; } = new FavoriteButtonAction("AccessoryStartStop");
        public static FavoriteButtonAction Home { get; } = new FavoriteButtonAction("Home");
    }
}
