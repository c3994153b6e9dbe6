/*
 * Lists the tinnitus stimulus modes as string-backed enumeration values, from Off,
 * audiogram-shaped and custom stimuli to six named noise types. It also classifies which of these
 * modes are fixed noise shapes. Comparisons elsewhere, such as the enabled check on presets, work
 * against these shared static instances.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// Indicates the noise type of <see cref="ITinnitusFeaturePreset.Parameters"/>
    /// </summary>
    public class TinnitusStimulusMode : StringEnumerationBase<TinnitusStimulusMode>
    {
        public static TinnitusStimulusMode Off { get; } = new TinnitusStimulusMode("Off");
        public static TinnitusStimulusMode AudiogramShaped { get; } = new TinnitusStimulusMode("AudiogramShaped");
        public static TinnitusStimulusMode WhiteNoise { get; } = new TinnitusStimulusMode("WhiteNoise");

        public static TinnitusStimulusMode Custom { get; } = new TinnitusStimulusMode("Custom");
        public static TinnitusStimulusMode PinkNoise { get; } = new TinnitusStimulusMode("PinkNoise");
         public static TinnitusStimulusMode RedNoise { get; } = new TinnitusStimulusMode("RedNoise");
        public static TinnitusStimulusMode BlueNoise { get; } = new TinnitusStimulusMode("BlueNoise");
        public static TinnitusStimulusMode PurpleNoise { get; } = new TinnitusStimulusMode("PurpleNoise");
        public static TinnitusStimulusMode OceanNoise { get; } = new TinnitusStimulusMode("OceanNoise");

        public TinnitusStimulusMode()
        {
        }

        public TinnitusStimulusMode(string stimulusShapingAlgorithm) : base(stimulusShapingAlgorithm)
        {
        }

        /// <summary>
        /// True only for White, Pink, Red, Blue, Purple and Ocean noise. Off, AudiogramShaped and
        /// Custom return false.
        /// </summary>
        public bool IsTinnitusStimulusACannedNoiseShape
        {
            get
            {
                // Outer ear will always use the Custom mode.  This property is used to avoid the
                // generation of the default Custom Stimulus.
                return this.IsAnyOf(WhiteNoise, PinkNoise, RedNoise, BlueNoise, PurpleNoise, OceanNoise);
            }
        }
    }
}
