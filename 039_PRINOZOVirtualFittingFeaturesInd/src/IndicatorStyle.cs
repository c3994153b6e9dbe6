using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// A string enumeration of how an indicator sounds: a spoken phrase, a tone or a warble tone, or one of the volume control beep schemes.
    /// </summary>
    public class IndicatorStyle : StringEnumerationBase<IndicatorStyle>
    {
        public IndicatorStyle(string name) : base(name)
        {
        }

        public IndicatorStyle() { }

        public static IndicatorStyle Speech { get; } = new IndicatorStyle("Speech");

        public static IndicatorStyle Tone { get; } = new IndicatorStyle("Tone");

        public static IndicatorStyle ToneWithPostCue { get; } = new IndicatorStyle("ToneWithPostCue");

        public static IndicatorStyle WarbleTone { get; } = new IndicatorStyle("WarbleTone");

        public static IndicatorStyle VolumeControlScheme1 { get; } = new IndicatorStyle("VolumeControlScheme1");

        public static IndicatorStyle VolumeControlScheme2 { get; } = new IndicatorStyle("VolumeControlScheme2");

        public static IndicatorStyle VolumeControlScheme2OneBeep { get; } = new IndicatorStyle("VolumeControlScheme2OneBeep");

        public static IndicatorStyle VolumeControlScheme2TwoBeeps { get; } = new IndicatorStyle("VolumeControlScheme2TwoBeeps");

        public static IndicatorStyle VolumeControlScheme2FourBeeps { get; } = new IndicatorStyle("VolumeControlScheme2FourBeeps");

        /// <summary>
        /// Speech for the spoken style, tone for every other (a tone, a warble tone or volume control beeps).
        /// </summary>
        public IndicatorStyleCategory Category => this == Speech ? IndicatorStyleCategory.Speech : IndicatorStyleCategory.Tone;

        /// <summary>
        /// Whether the style plays one tone of the indicator's own frequency (a tone, with or without post cue).
        /// </summary>
        public bool IsPureTone => this == Tone || this == ToneWithPostCue;
    }
}
