namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// NormalCapture is the default value.
    /// </summary>
    public enum CaptureType
    {
        NormalCapture,
        SpeechMappingCapture,

        // 065: a capture over time is the normal capture
        CaptureOverTime = NormalCapture,

        // 096 Reports: the verification report's capture kind
        Fitting = 2,
    }
}
