namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// This enumeration represent the type of the data in the RealTimeDataPoint.
    /// </summary>
    public enum RealTimeDataType
    {
        /// <summary>
        /// Data types in a point; InputAndGain carries input with gain.
        /// </summary>
        Input,
        Output,
        InputAndGain,

        // 042: the display modes a real-time view item is named by
        CurrentLevel,
        Spectrum,
        FrequencyTranslation,

        // 096 (fitting views): the real-time views menu's curves and the converter's plain kinds
        None,
        Normal,
        Target,
        Audiogram,

        // 096 Reports: the verification captures' curve kinds
        AudiometricThresholds = 10,
        LoudTarget = 11,
        MaxOutput = 12,

        // 042 RealTimeCapture: the responses are the aid's output
        Responses = Output,
    }

}
