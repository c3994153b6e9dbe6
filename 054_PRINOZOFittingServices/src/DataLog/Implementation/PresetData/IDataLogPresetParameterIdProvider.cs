/*
 * Declares the identifiers for per-preset data-log parameters. They cover average volume
 * positions, times and sample counts for each acoustic environment, a histogram of input levels,
 * volume control counts, directionality modes, streaming time, per-environment gain and tinnitus
 * statistics.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
    public interface IDataLogPresetParameterIdProvider
    {
        ParameterIdentifier AverageMachineNoiseVolumePosition { get; }
        ParameterIdentifier AverageMusicVolumePosition { get; }
        ParameterIdentifier AverageOtherNoiseVolumePosition { get; }
        ParameterIdentifier AverageQuietVolumePosition { get; }
        ParameterIdentifier AverageSpeechNoiseVolumePosition { get; }
        ParameterIdentifier AverageSpeechVolumePosition { get; }
        ParameterIdentifier AverageWindVolumePosition { get; }
        ParameterIdentifier BinauralSpeechInNoiseActiveTime { get; }
        ParameterIdentifier DirectionalityMode { get; }
        ParameterIdentifier HighFrequencyDirectionalityMode { get; }
        /// <summary>
        /// The input-level identifiers form twelve bins: one open bin below 40, ten bins five wide
        /// from 40 up to 90, and one open bin above 90.
        /// </summary>
        ParameterIdentifier InputAbove90 { get; }
        ParameterIdentifier InputBelow40 { get; }
        ParameterIdentifier InputBetween40And45 { get; }
        ParameterIdentifier InputBetween45And50 { get; }
        ParameterIdentifier InputBetween50And55 { get; }
        ParameterIdentifier InputBetween55And60 { get; }
        ParameterIdentifier InputBetween60And65 { get; }
        ParameterIdentifier InputBetween65And70 { get; }
        ParameterIdentifier InputBetween70And75 { get; }
        ParameterIdentifier InputBetween75And80 { get; }
        ParameterIdentifier InputBetween80And85 { get; }
        ParameterIdentifier InputBetween85And90 { get; }
        ParameterIdentifier MachineNoiseSampleCount { get; }
        ParameterIdentifier MachineNoiseTime { get; }
        /// <summary>
        /// MusicTime, SpeechInOtherNoiseTime, StreamingTimeHours, StreamingTimeSeconds,
        /// WindNoiseOnlyTime and NoiseInSpeechNoiseGain are the only nullable members, so callers
        /// must handle a missing identifier for these six before reading a parameter.
        /// </summary>
        ParameterIdentifier? MusicTime { get; }
        ParameterIdentifier NoiseSampleCount { get; }
        ParameterIdentifier OmniMode { get; }
        ParameterIdentifier OtherNoiseTime { get; }
        ParameterIdentifier QuietSampleCount { get; }
        ParameterIdentifier QuietTime { get; }
        ParameterIdentifier SpeechAndNoiseSampleCount { get; }
        ParameterIdentifier SpeechInNoiseTime { get; }
        ParameterIdentifier? SpeechInOtherNoiseTime { get; }
        ParameterIdentifier SpeechTime { get; }
        /// <summary>
        /// StreamTime and StreamingTime are two separate hours-and-seconds pairs; only the second
        /// pair is nullable, so code must not assume it is set whenever the first is.
        /// </summary>
        ParameterIdentifier StreamTimeHours { get; }
        ParameterIdentifier StreamTimeSeconds { get; }
        ParameterIdentifier? StreamingTimeHours { get; }
        ParameterIdentifier? StreamingTimeSeconds { get; }
        /// <summary>
        /// Seven volume control count identifiers sit beside the seven average volume position
        /// identifiers, one of each per environment name.
        /// </summary>
        ParameterIdentifier VolumeControlMachineNoiseCount { get; }
        ParameterIdentifier VolumeControlMusicCount { get; }
        ParameterIdentifier VolumeControlNoiseOnlyCount { get; }
        ParameterIdentifier VolumeControlQuietCount { get; }
        ParameterIdentifier VolumeControlSpeechCount { get; }
        ParameterIdentifier VolumeControlSpeechNoiseCount { get; }
        ParameterIdentifier VolumeControlWindNoiseCount { get; }
        ParameterIdentifier? WindNoiseOnlyTime { get; }
        ParameterIdentifier WindNoiseParallelTime { get; }
        ParameterIdentifier WindSampleCount { get; }
        ParameterIdentifier NoiseManagementGain { get; }
        ParameterIdentifier SpeechOtherNoiseGain { get; }

        ParameterIdentifier? NoiseInSpeechNoiseGain { get; }
        ParameterIdentifier MachineNoiseGain { get; }
        ParameterIdentifier WindNoiseGain { get; }
        ParameterIdentifier QuietGain { get; }
        ParameterIdentifier TinnitusLevelDataPointCount { get; }
        ParameterIdentifier AverageTinnitusLevel { get; }
    }
}
