/*
 * Maps one preset slot to a set of named data-log parameter identifiers, each pairing a per-preset
 * memory context string with a fixed parameter name. The constructor builds that context once from
 * the preset index. Every property then combines the shared context with its own name, so all
 * identifiers from one instance point into the same preset's memory block. Properties whose
 * parameter has no counterpart in this context return null, and callers reading through the
 * interface must check for that before any lookup.
 */
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
    /// <summary>
    /// Each instance is bound to a single preset, so reading another preset's log needs a second
    /// provider created with that index.
    /// </summary>
    public class PiccoloDataLogPresetParameterIdProvider : IDataLogPresetParameterIdProvider
    {
        /// <summary>
        /// Set once in the constructor and shared by every identifier below, so changing its format
        /// moves all of them to a different context.
        /// </summary>
        private readonly string _dataLogMemoryContextString;

        /// <summary>
        /// presetIndex is zero-based while the context suffix is one-based: index 0 yields the
        /// context DataLogMemory1, and index 3 yields DataLogMemory4.
        /// </summary>
        public PiccoloDataLogPresetParameterIdProvider(int presetIndex)
        {
            // InvariantCulture formats the number the same way whatever the current culture is, so
            // the context string matches across machines.
            _dataLogMemoryContextString = "DataLogMemory" + (presetIndex + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every getter builds a new ParameterIdentifier on each access rather than caching one.
        /// The count group here pairs by environment name with the gain group further down.
        /// </summary>
        public ParameterIdentifier NoiseSampleCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageGainReductionCountInOtherNoise");
        public ParameterIdentifier MachineNoiseSampleCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageGainReductionCountInMachineNoise");
        public ParameterIdentifier SpeechAndNoiseSampleCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageGainReductionCountInSpeechPlusNoise");
        public ParameterIdentifier QuietSampleCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageGainReductionCountInQuietEnvironment");
        public ParameterIdentifier WindSampleCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageGainReductionCountInWindNoise");

        /// <summary>
        /// Time spent in each microphone mode, read from the same preset context as the counts
        /// above.
        /// </summary>
        public ParameterIdentifier DirectionalityMode => new ParameterIdentifier(_dataLogMemoryContextString, "DirectionalModeTime");
        public ParameterIdentifier OmniMode => new ParameterIdentifier(_dataLogMemoryContextString, "OmniModeTime");
        public ParameterIdentifier HighFrequencyDirectionalityMode => new ParameterIdentifier(_dataLogMemoryContextString, "HighFrequencyDirectionalModeTime");

        /// <summary>
        /// Twelve level bands cover input from below 40 to above 90 in steps of 5, with the lower
        /// bound of each inner band named first; for example, InputBetween55And60 maps to
        /// LevelBetween55To60Time.
        /// </summary>
        public ParameterIdentifier InputBelow40 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBelow40Time");
        public ParameterIdentifier InputBetween40And45 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBetween40To45Time");
        public ParameterIdentifier InputBetween45And50 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBetween45To50Time");
        public ParameterIdentifier InputBetween50And55 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBetween50To55Time");
        public ParameterIdentifier InputBetween55And60 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBetween55To60Time");
        public ParameterIdentifier InputBetween60And65 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBetween60To65Time");
        public ParameterIdentifier InputBetween65And70 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBetween65To70Time");
        public ParameterIdentifier InputBetween70And75 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBetween70To75Time");
        public ParameterIdentifier InputBetween75And80 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBetween75To80Time");
        public ParameterIdentifier InputBetween80And85 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBetween80To85Time");
        public ParameterIdentifier InputBetween85And90 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelBetween85To90Time");
        public ParameterIdentifier InputAbove90 => new ParameterIdentifier(_dataLogMemoryContextString, "LevelAbove90Time");

        /// <summary>
        /// Null here means the preset memory has no such parameter, and callers must skip it rather
        /// than build an identifier.
        /// </summary>
        public ParameterIdentifier? WindNoiseOnlyTime => null;
        public ParameterIdentifier WindNoiseParallelTime => new ParameterIdentifier(_dataLogMemoryContextString, "WindParallelEnvironmentTime");
        public ParameterIdentifier MachineNoiseTime => new ParameterIdentifier(_dataLogMemoryContextString, "MachineNoiseEnvironmentTime");
        public ParameterIdentifier SpeechInNoiseTime => new ParameterIdentifier(_dataLogMemoryContextString, "SpeechInBabbleNoiseTime");
        /// <summary>
        /// Declared nullable by the interface, yet this provider always returns an identifier for
        /// it.
        /// </summary>
        public ParameterIdentifier? SpeechInOtherNoiseTime => new ParameterIdentifier(_dataLogMemoryContextString, "SpeechInOtherNoiseTime");
        public ParameterIdentifier SpeechTime => new ParameterIdentifier(_dataLogMemoryContextString, "SpeechInQuietTime");
        public ParameterIdentifier OtherNoiseTime => new ParameterIdentifier(_dataLogMemoryContextString, "OtherNoiseEnvironmentTime");
        public ParameterIdentifier QuietTime => new ParameterIdentifier(_dataLogMemoryContextString, "QuietEnvironmentTime");
        /// <summary>
        /// Music has no environment time here, although the volume members below still return music
        /// identifiers.
        /// </summary>
        public ParameterIdentifier? MusicTime => null;

        /// <summary>
        /// Volume members come in pairs per environment, a count identifier and an average
        /// identifier, for example AverageQuietVolumePosition with VolumeControlQuietCount.
        /// </summary>
        public ParameterIdentifier VolumeControlQuietCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexCountInQuietEnvironment");
        public ParameterIdentifier AverageQuietVolumePosition => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexInQuietEnvironment");
        public ParameterIdentifier AverageMachineNoiseVolumePosition => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexInMachineNoise");
        public ParameterIdentifier AverageOtherNoiseVolumePosition => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexInOtherNoise");
        public ParameterIdentifier AverageSpeechVolumePosition => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexInSpeechEnvironment");
        public ParameterIdentifier AverageSpeechNoiseVolumePosition => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexInSpeechPlusNoise");
        public ParameterIdentifier AverageWindVolumePosition => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexInWindNoise");
        public ParameterIdentifier AverageMusicVolumePosition => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexInMusic");

        public ParameterIdentifier VolumeControlSpeechCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexCountInSpeechEnvironment");
        public ParameterIdentifier VolumeControlSpeechNoiseCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexCountInSpeechPlusNoise");
        public ParameterIdentifier VolumeControlNoiseOnlyCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexCountInOtherNoise");
        public ParameterIdentifier VolumeControlWindNoiseCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexCountInWindNoise");
        public ParameterIdentifier VolumeControlMachineNoiseCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexCountInMachineNoise");
        public ParameterIdentifier VolumeControlMusicCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageVolumeIndexCountInMusic");
        /// <summary>
        /// Unlike its neighbours, this is a time value rather than a volume count.
        /// </summary>
        public ParameterIdentifier BinauralSpeechInNoiseActiveTime => new ParameterIdentifier(_dataLogMemoryContextString, "BinauralNoiseReductionActiveTime");

        /// <summary>
        /// Average gain reduction per environment, each pairing with the matching SampleCount
        /// identifier at the top, for example QuietGain with QuietSampleCount.
        /// </summary>
        public ParameterIdentifier NoiseManagementGain => new ParameterIdentifier(_dataLogMemoryContextString, "AverageGainReductionInOtherNoise");
        public ParameterIdentifier SpeechOtherNoiseGain => new ParameterIdentifier(_dataLogMemoryContextString, "AverageGainReductionInSpeechPlusNoise");
        /// <summary>
        /// There is no separate noise-in-speech gain here, so this returns null.
        /// </summary>
        public ParameterIdentifier? NoiseInSpeechNoiseGain => null;
        public ParameterIdentifier MachineNoiseGain => new ParameterIdentifier(_dataLogMemoryContextString, "AverageGainReductionInMachineNoise");
        public ParameterIdentifier WindNoiseGain => new ParameterIdentifier(_dataLogMemoryContextString, "AverageGainReductionInWindNoise");
        public ParameterIdentifier QuietGain => new ParameterIdentifier(_dataLogMemoryContextString, "AverageGainReductionInQuietEnvironment");

        /// <summary>
        /// Count and average for the tinnitus index, read as a pair like the volume members.
        /// </summary>
        public ParameterIdentifier TinnitusLevelDataPointCount => new ParameterIdentifier(_dataLogMemoryContextString, "AverageTinnitusTherapyIndexCount");
        public ParameterIdentifier AverageTinnitusLevel => new ParameterIdentifier(_dataLogMemoryContextString, "AverageTinnitusTherapyIndex");

        /// <summary>
        /// Streaming time is split over two parameters, one for hours and one for seconds.
        /// </summary>
        public ParameterIdentifier StreamTimeHours => new ParameterIdentifier(_dataLogMemoryContextString, "StreamingTimeHours");
        public ParameterIdentifier StreamTimeSeconds => new ParameterIdentifier(_dataLogMemoryContextString, "StreamingTimeSeconds");

        /// <summary>
        /// The StreamingTime pair returns null, so streaming data comes only from the StreamTime
        /// pair above.
        /// </summary>
        public ParameterIdentifier? StreamingTimeHours => null;
        public ParameterIdentifier? StreamingTimeSeconds => null;
    }
}
