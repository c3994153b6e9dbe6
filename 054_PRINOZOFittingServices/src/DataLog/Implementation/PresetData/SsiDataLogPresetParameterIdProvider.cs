/*
 * Maps each data-log quantity of one preset to a firmware parameter identifier, built from a fixed
 * parameter name and the preset index given at construction. All properties but one build a new
 * ParameterIdentifier on each read, so the instance keeps no state beyond that index. Callers such
 * as TinnitusDataLogServicePreset read the identifiers once and then use them as keys into the
 * loaded parameter values.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
    /// <summary>
    /// Every identifier pairs a name with the same _presetIndex, so one instance serves exactly one
    /// preset, and each preset needs its own instance.
    /// </summary>
    public class SsiDataLogPresetParameterIdProvider : IDataLogPresetParameterIdProvider
    {
        /// <summary>
        ///     Stores the preset index
        /// </summary>
        private readonly int _presetIndex;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SsiDataLogPresetParameterIdProvider"/> class.
        /// </summary>
        public SsiDataLogPresetParameterIdProvider(int presetIndex)
        {
            // The index is stored as given, with no range check, so an index that matches no
            // preset is passed unchanged into every identifier.
            _presetIndex = presetIndex;
        }

        /// <summary>
        /// The five sample-count identifiers that follow, one per environment (other noise, machine
        /// noise, speech with other noise, quiet and wind), all name parameters ending in AGRCount.
        /// </summary>
        public ParameterIdentifier NoiseSampleCount
            => new ParameterIdentifier(@"DataLogOtherNoiseAGRCount", _presetIndex);

        public ParameterIdentifier MachineNoiseSampleCount
            => new ParameterIdentifier(@"DataLogMachAGRCount", _presetIndex);

        public ParameterIdentifier SpeechAndNoiseSampleCount
            => new ParameterIdentifier(@"DataLogSpeechAndOtherNoiseAGRCount", _presetIndex);

        public ParameterIdentifier QuietSampleCount
            => new ParameterIdentifier(@"DataLogQuietAGRCount", _presetIndex);

        public ParameterIdentifier WindSampleCount
            => new ParameterIdentifier(@"DataLogWindAGRCount", _presetIndex);

        /// <summary>
        /// The three input-mode identifiers name percentage parameters for directional, omni and
        /// high-frequency directional processing.
        /// </summary>
        public ParameterIdentifier DirectionalityMode
            => new ParameterIdentifier(@"DataLogInputModeDirPercent", _presetIndex);

        public ParameterIdentifier OmniMode
            => new ParameterIdentifier(@"DataLogInputModeOmniPercent", _presetIndex);

        public ParameterIdentifier HighFrequencyDirectionalityMode
            => new ParameterIdentifier(@"DataLogInputModeHFDirPercent", _presetIndex);

        /// <summary>
        /// Twelve input-level identifiers follow: one below 40, ten 5-wide bands from 40 to 90, and
        /// one above 90. The bounds in each property name match those in its parameter string, so
        /// adding a band means adding both.
        /// </summary>
        public ParameterIdentifier InputBelow40
            => new ParameterIdentifier(@"DataLogInputLevelBelow40", _presetIndex);

        public ParameterIdentifier InputBetween40And45
            => new ParameterIdentifier(@"DataLogInputLevel40to45", _presetIndex);

        public ParameterIdentifier InputBetween45And50
            => new ParameterIdentifier(@"DataLogInputLevel45to50", _presetIndex);

        public ParameterIdentifier InputBetween50And55
            => new ParameterIdentifier(@"DataLogInputLevel50to55", _presetIndex);

        public ParameterIdentifier InputBetween55And60
            => new ParameterIdentifier(@"DataLogInputLevel55to60", _presetIndex);

        public ParameterIdentifier InputBetween60And65 =>
            new ParameterIdentifier(@"DataLogInputLevel60to65", _presetIndex);

        public ParameterIdentifier InputBetween65And70 =>
            new ParameterIdentifier(@"DataLogInputLevel65to70", _presetIndex);

        public ParameterIdentifier InputBetween70And75 =>
            new ParameterIdentifier(@"DataLogInputLevel70to75", _presetIndex);

        public ParameterIdentifier InputBetween75And80 =>
            new ParameterIdentifier(@"DataLogInputLevel75to80", _presetIndex);

        public ParameterIdentifier InputBetween80And85 =>
            new ParameterIdentifier(@"DataLogInputLevel80to85", _presetIndex);

        public ParameterIdentifier InputBetween85And90 =>
            new ParameterIdentifier(@"DataLogInputLevel85to90", _presetIndex);

        public ParameterIdentifier InputAbove90 =>
            new ParameterIdentifier(@"DataLogInputLevelAbove90", _presetIndex);

        /// <summary>
        /// This property is declared nullable, yet this provider returns a non-null identifier
        /// here; only SpeechInOtherNoiseTime below yields null.
        /// </summary>
        public ParameterIdentifier? WindNoiseOnlyTime =>
            new ParameterIdentifier(@"DataLogEnvDetWindOnlyTime", _presetIndex);

        public ParameterIdentifier WindNoiseParallelTime =>
            new ParameterIdentifier(@"DataLogEnvDetWindParallelTime", _presetIndex);

        public ParameterIdentifier MachineNoiseTime =>
            new ParameterIdentifier(@"DataLogEnvDetMachineNoiseTime", _presetIndex);

        /// <summary>
        /// The property name and the parameter name differ here. Speech-in-noise time is read from
        /// the partial noise-management percentage, and SpeechTime below is read from the inactive
        /// one.
        /// </summary>
        public ParameterIdentifier SpeechInNoiseTime =>
            new ParameterIdentifier(@"DataLogNoiseMgmtPartialPercent", _presetIndex);

        /// <summary>
        /// No parameter is mapped for this quantity, so every read returns null, and consumers must
        /// skip it rather than look it up.
        /// </summary>
        public ParameterIdentifier? SpeechInOtherNoiseTime => null;

        public ParameterIdentifier SpeechTime =>
            new ParameterIdentifier(@"DataLogNoiseMgmtInactivePercent", _presetIndex);

        public ParameterIdentifier OtherNoiseTime =>
            new ParameterIdentifier(@"DataLogEnvDetOtherTime", _presetIndex);

        public ParameterIdentifier QuietTime =>
            new ParameterIdentifier(@"DataLogQuietPercent", _presetIndex);

        public ParameterIdentifier? MusicTime =>
            new ParameterIdentifier(@"DataLogEnvDetMusicTime", _presetIndex);

        /// <summary>
        /// Volume-control count for quiet. The six further counts start at
        /// VolumeControlSpeechCount, after the average-position identifiers.
        /// </summary>
        public ParameterIdentifier VolumeControlQuietCount =>
            new ParameterIdentifier(@"DataLogVCQuietCount", _presetIndex);

        /// <summary>
        /// Average volume-control position identifiers, one per environment, all share the
        /// DataLogAverageVolumeControlPos prefix and end with the environment name.
        /// </summary>
        public ParameterIdentifier AverageQuietVolumePosition =>
            new ParameterIdentifier(@"DataLogAverageVolumeControlPosQuiet", _presetIndex);

        public ParameterIdentifier AverageMachineNoiseVolumePosition =>
            new ParameterIdentifier(@"DataLogAverageVolumeControlPosMachNoise", _presetIndex);

        public ParameterIdentifier AverageOtherNoiseVolumePosition =>
            new ParameterIdentifier(@"DataLogAverageVolumeControlPosOtherNoise", _presetIndex);

        public ParameterIdentifier AverageSpeechVolumePosition =>
            new ParameterIdentifier(@"DataLogAverageVolumeControlPosSpeech", _presetIndex);

        public ParameterIdentifier AverageSpeechNoiseVolumePosition =>
            new ParameterIdentifier(@"DataLogAverageVolumeControlPosSpeechNoise", _presetIndex);

        public ParameterIdentifier AverageWindVolumePosition =>
            new ParameterIdentifier(@"DataLogAverageVolumeControlPosWindNoise", _presetIndex);

        public ParameterIdentifier AverageMusicVolumePosition =>
            new ParameterIdentifier(@"DataLogAverageVolumeControlPosMusic", _presetIndex);

        public ParameterIdentifier VolumeControlSpeechCount =>
            new ParameterIdentifier(@"DataLogVCSpeechCount", _presetIndex);

        public ParameterIdentifier VolumeControlSpeechNoiseCount =>
            new ParameterIdentifier(@"DataLogVCSpeechNoiseCount", _presetIndex);

        public ParameterIdentifier VolumeControlNoiseOnlyCount =>
            new ParameterIdentifier(@"DataLogVCONCount", _presetIndex);

        public ParameterIdentifier VolumeControlWindNoiseCount =>
            new ParameterIdentifier(@"DataLogVCWNCount", _presetIndex);

        public ParameterIdentifier VolumeControlMachineNoiseCount =>
            new ParameterIdentifier(@"DataLogVCMNCount", _presetIndex);

        public ParameterIdentifier VolumeControlMusicCount =>
            new ParameterIdentifier(@"DataLogVCMusicCount", _presetIndex);

        /// <summary>
        /// Unlike the other parameter strings, this one has no DataLog prefix, and it is passed on
        /// exactly as written.
        /// </summary>
        public ParameterIdentifier BinauralSpeechInNoiseActiveTime =>
            new ParameterIdentifier(@"BNR_ActiveTime", _presetIndex);

        /// <summary>
        /// Gain identifiers, one per environment. NoiseInSpeechNoiseGain is typed nullable but is
        /// non-null here.
        /// </summary>
        public ParameterIdentifier NoiseManagementGain =>
            new ParameterIdentifier(@"DataLogNoiseMgmtGain", _presetIndex);

        public ParameterIdentifier SpeechOtherNoiseGain =>
            new ParameterIdentifier(@"DataLogSpeechOtherNoiseGain", _presetIndex);

        public ParameterIdentifier? NoiseInSpeechNoiseGain =>
            new ParameterIdentifier(@"DataLogNoiseInSpeechNoiseGain", _presetIndex);

        public ParameterIdentifier MachineNoiseGain =>
            new ParameterIdentifier(@"DataLogMachNoiseGain", _presetIndex);

        public ParameterIdentifier WindNoiseGain =>
            new ParameterIdentifier(@"DataLogWindNoiseGain", _presetIndex);

        public ParameterIdentifier QuietGain =>
            new ParameterIdentifier(@"DataLogQuietGain", _presetIndex);

        /// <summary>
        /// TinnitusDataLogServicePreset reads this count and the average level below. It treats a
        /// count of zero as unmapped data, and it translates the average from a fixed-point form
        /// unless the device is a Piccolo.
        /// </summary>
        public ParameterIdentifier TinnitusLevelDataPointCount =>
            new ParameterIdentifier(@"DataLogAverageTTStimulusLevelTableIndexCount", _presetIndex);

        public ParameterIdentifier AverageTinnitusLevel =>
            new ParameterIdentifier(@"DataLogAverageTinnitusTherapyStimulusLevelTableIndex", _presetIndex);

        /// <summary>
        /// There are two pairs of stream-time identifiers, StreamTime and the nullable-typed
        /// StreamingTime, and each pair is split into an hours parameter and a seconds parameter.
        /// </summary>
        public ParameterIdentifier StreamTimeHours =>
            new ParameterIdentifier(@"DataLogStreamTimeHours", _presetIndex);

        public ParameterIdentifier StreamTimeSeconds =>
            new ParameterIdentifier(@"DataLogStreamTimeSec", _presetIndex);

        public ParameterIdentifier? StreamingTimeHours =>
            new ParameterIdentifier(@"DataLogStreamingTimeHours", _presetIndex);

        public ParameterIdentifier? StreamingTimeSeconds =>
            new ParameterIdentifier(@"DataLogStreamingTimeSec", _presetIndex);
    }
}
