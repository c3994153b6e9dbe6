namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone
{
    /// <summary>
    /// Names of the voice indicator parameters, appended to an indicator's parameter prefix.
    /// </summary>
    public static class VoiceIndicatorConstants
    {
        public const string SpeechIndex = nameof(SpeechIndex);

        public const string SpeechLevel = nameof(SpeechLevel);
    }
}
