using ProFit.Application.Main.RealTimeCapture;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// The sound view display styles as the real-time provider hands them over (IRealTimeProvider.DisplayManager_DisplayStyle
    /// is the display manager's SoundViewDisplayStyle cast to int).
    /// </summary>
    public static class FittingSoundViewDisplayStyle
    {
        public const int Bars = (int)SoundViewDisplayStyle.Bars;
        public const int Lines = (int)SoundViewDisplayStyle.Lines;
        public const int Cylinders3D = (int)SoundViewDisplayStyle.Cylinders;
    }
}
