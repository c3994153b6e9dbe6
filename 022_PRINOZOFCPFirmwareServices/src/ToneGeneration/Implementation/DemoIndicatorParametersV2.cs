/*
 * Maps the version-two demo indicator onto RAM_DemoIndicator parameters. A shared base class holds
 * the enable flags, the repeat settings and the cue tone. One subclass adds the tone played as the
 * indicator, and the other adds the speech index and level.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class DemoIndicatorParametersV2
    {
        [ParameterAssociation("RAM_DemoIndicator:IndicatorEnable")]
        public bool IsEnabled { get; set; }

        [ParameterAssociation("RAM_DemoIndicator:PlayAsTone")]
        public bool IsPlayAsToneEnabled { get; set; }

        [ParameterAssociation("RAM_DemoIndicator:PreCueEnable")]
        public bool IsPreCueEnabled { get; set; }

        [ParameterAssociation("RAM_DemoIndicator:PostCueEnable")]
        public bool IsPostCueEnabled { get; set; }

        [ParameterAssociation("RAM_DemoIndicator:RepeatCount")]
        public int RepeatCount { get; set; }

        [ParameterAssociation("RAM_DemoIndicator:RepeatDelay")]
        public double RepeatDelayInSeconds { get; set; }

        [ParameterAssociation("RAM_DemoIndicator:CueLevelTone")]
        public MultiTone CueLevelTone { get; set; }
    }

    /// <summary>
    /// Tone variant: adds the multi-tone played as the indicator itself.
    /// </summary>
    public class DemoIndicatorToneParametersV2 : DemoIndicatorParametersV2
    {
        [ParameterAssociation("RAM_DemoIndicator:IndicatorTone")]
        public MultiTone Tone { get; set; }
    }

    /// <summary>
    /// Voice variant: adds which speech item is played and at what level, instead of a tone.
    /// </summary>
    public class DemoIndicatorVoiceParametersV2 : DemoIndicatorParametersV2
    {
        [ParameterAssociation("RAM_DemoIndicator:SpeechIndex")]
        public int SpeechIndex { get; set; }

        [ParameterAssociation("RAM_DemoIndicator:SpeechLevel")]
        public double SpeechLevel { get; set; }
    }
}
