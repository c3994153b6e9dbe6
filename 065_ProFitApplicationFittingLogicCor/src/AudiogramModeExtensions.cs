/*
 * Converts between the local audiogram mode and the patient-info audiogram source, in both
 * directions, by fixed mappings. Any value without a mapping throws InvalidOperationException
 * instead of falling back to a default.
 */
using System;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace ProFit.Application.FittingLogicCore
{
    public static class AudiogramModeExtensions
    {
        public static AudiogramSource ToAudiogramSource(this AudiogramMode mode)
        {
            return mode switch
            {
                AudiogramMode.InSitu => AudiogramSource.InSituAudiometry,
                AudiogramMode.Regular => AudiogramSource.ManualEntry,
                _ => throw new InvalidOperationException($"No conversion exists for {mode}.")
            };
        }

        /// <summary>
        /// Unknown is treated as a manually entered audiogram, so Unknown → Regular → ManualEntry
        /// does not round-trip back to Unknown.
        /// </summary>
        public static AudiogramMode ToAudiogramMode(this AudiogramSource source)
        {
            return source switch
            {
                AudiogramSource.ManualEntry => AudiogramMode.Regular,
                AudiogramSource.InSituAudiometry => AudiogramMode.InSitu,
                AudiogramSource.Unknown => AudiogramMode.Regular,
                _ => throw new InvalidOperationException($"No conversion exists for {source}.")
            };
        }
    }
}
