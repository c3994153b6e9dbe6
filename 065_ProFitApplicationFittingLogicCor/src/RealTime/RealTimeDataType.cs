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

        // 042 RealTimeCapture (h042): the responses are the aid's output
        Responses = Output,
    }
}
