namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// NormalCapture is the default value.
    /// </summary>
    public enum CaptureType
    {
        NormalCapture,
        SpeechMappingCapture
    }
}
