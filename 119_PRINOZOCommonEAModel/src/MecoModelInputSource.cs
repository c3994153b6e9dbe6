using System;

namespace PRINOZO.Common.EAModel
{
    /// <summary>
    /// The numeric values are fixed; Memory1 to LegacyStreamBoostMemory map to preset indices 0 to
    /// 5.
    /// </summary>
    public enum MecoModelInputSource
    {
        Global = 0,
        Memory1 = 1,
        Memory2 = 2,
        Memory3 = 3,
        Memory4 = 4,
        Memory5 = 5,
        LegacyStreamBoostMemory = 6,
        Streaming = 7,

        // Sources the max stable gain, potential feedback, feedback path and environmental detection (011, 004, 034) name.
        // The environmental detection and threshold kneepoint generators run the
        // level detector with Substitute, whose stages look it up among the presets: the first memory stands in.
        ProgramCalculation = 8,
        RectCommand = 9,
        RawAcousticStimulus = 10,
        Substitute = Memory1,

        // 065: the streaming preview the fitting instrument models at the star-normal preset
        StreamingPreview = 12,

        // 096 Reports: input sources the reports name
        AutoStreaming = 13,
        HearingAid = 14,

        // members the application main part (042) uses
        AudioStreaming_Alsgaard2006 = 15
    }

    public static class MecoModelInputTypeExtensions
    {
        /// <summary>
        /// Throws for Global and Streaming, which have no preset.
        /// </summary>
        public static int ToPresetIndex(this MecoModelInputSource inputType)
        {
            var presetIndex = inputType.ToOptionalPresetIndex();
            if (!presetIndex.HasValue)
            {
                throw new ArgumentOutOfRangeException("inputType", "inputType must be preset-based and map to a valid preset index.");
            }

            return presetIndex.Value;
        }

        /// <summary>
        /// Returns null for sources that have no preset; this is the only mapping table, and the
        /// other helpers build on it.
        /// </summary>
        public static int? ToOptionalPresetIndex(this MecoModelInputSource inputType)
        {
            switch (inputType)
            {
                case MecoModelInputSource.Memory1: return 0;
                case MecoModelInputSource.Memory2: return 1;
                case MecoModelInputSource.Memory3: return 2;
                case MecoModelInputSource.Memory4: return 3;
                case MecoModelInputSource.Memory5: return 4;
                case MecoModelInputSource.LegacyStreamBoostMemory: return 5;
                default: return null;
            }
        }
        
        /// <summary>
        /// Inverse of ToOptionalPresetIndex; accepts only 0 to 5.
        /// </summary>
        public static MecoModelInputSource ToMecoModelInputSource(this int presetIndex)
        {
            switch (presetIndex)
            {
                case 0: return MecoModelInputSource.Memory1;
                case 1: return MecoModelInputSource.Memory2;
                case 2: return MecoModelInputSource.Memory3;
                case 3: return MecoModelInputSource.Memory4;
                case 4: return MecoModelInputSource.Memory5;
                case 5: return MecoModelInputSource.LegacyStreamBoostMemory;
                default: throw new ArgumentOutOfRangeException("presetIndex", "Value is not a valid preset index.");
            }
        }

        public static bool SourceIsPresetBased(this MecoModelInputSource source)
        {
            return source.ToOptionalPresetIndex().HasValue;
        }
    }
}
