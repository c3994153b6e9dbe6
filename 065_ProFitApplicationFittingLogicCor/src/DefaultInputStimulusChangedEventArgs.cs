using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Mutable by handlers: setting PreventAutomaticChange lets one subscriber suppress the default
    /// reaction of later logic.
    /// </summary>
    public class DefaultInputStimulusChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// By default, will be false. If set to true, this indicates consumption of the DefaultInputStimulusChanged event,
        /// and the typical automatic logic that results in specialty curves being shown when in REM or REAR should be
        /// skipped. This logic is implemented in <see cref="SpecialtyCurvesController"/>.
        /// </summary>
        public bool PreventAutomaticChange { get; set; }


        /// <summary>
        /// The default input stimulus to display, which will be one of the following:
        /// <see cref="InputStimulusType.RealEar"/>, <see cref="InputStimulusType.RealEarSoundPressureLevel"/>, <see cref="InputStimulusType.Audiogram"/>.
        /// </summary>
        public InputStimulusType NewDefaultInputStimulus { get; internal set; }
    }
}
