using System;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.RealTimeCapture
{
    /// <summary>
    /// How Sound View draws its frequency bands.
    /// </summary>
    public enum SoundViewDisplayStyle
    {
        /// <summary>
        /// Sound View displays bands using normal, traditional bars.
        /// </summary>
        Bars,

        /// <summary>
        /// Sound View displays bands using a line instead of a bar.
        /// </summary>
        Lines,

        /// <summary>
        /// Sound View displays low, middle, high, and sometimes 3rd band using cylinders.
        /// </summary>
        Cylinders,

        // members the application main part (042) uses
        OneOctave = 3,
        PureTones = 4
    }

    /// <summary>
    /// OutputOnly is for devices that cannot measure input.
    /// </summary>
    public enum SupportedViewMode
    {
        OutputOnly,
        InputAndOutput
    }

    /// <summary>
    /// Holds Sound View display options for one side; each option group raises its own change
    /// event.
    /// </summary>
    public interface IRealTimeDisplayManager
    {
        event EventHandler SoundViewDisplayOptionsChanged;
        event EventHandler SoundViewDisplayStyleChanged;
        event EventHandler SupportedViewModeChanged;

        FittingSide DisplaySide { get; set; }

        SoundViewDisplayStyle DisplayStyle { get; set; }

        /// <summary>
        /// Override flags force a curve on regardless of the matching Show setting.
        /// </summary>
        bool OverrideShowAverageOn { get; set; }

        bool OverrideShowLoudOn { get; set; }

        bool OverrideShowMaxOutputOn { get; set; }

        bool OverrideShowSoftOn { get; set; }

        bool ShowAudiometricThresholdCurves { get; set; }

        bool ShowAverageTargetsAndResponseCurves { get; set; }

        bool ShowLoudTargetsAndResponseCurves { get; set; }

        bool ShowMaxOutputCurves { get; set; }

        bool ShowSoftTargetsAndResponseCurves { get; set; }

        /// <summary>
        /// When the device does not have a mic, we will
        /// not be capable of measuring an input, we can just show the output levels instead.
        /// </summary>
        SupportedViewMode ViewMode { get; set; }

        /// <summary>
        /// Declared directly rather than through IDisposable, so callers must call it explicitly.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Must be called before the display options are used, giving the manager its fitting data.
        /// </summary>
        void Initialize(FittingDataManager fittingDataManager);
    }
}
