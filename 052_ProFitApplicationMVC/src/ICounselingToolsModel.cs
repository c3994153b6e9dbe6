/*
 * Holds counseling-tools data: audiogram presets as a lookup by preset type and as default, mild,
 * moderate and severe lists, displayable phonemes, patient and normal audiograms with a change
 * event, per-side audiogram checks, and articulation index values. It is IDisposable, so whoever
 * owns an instance must dispose it.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;

namespace ProFit.Application.MVC
{
    public interface ICounselingToolsModel : IDisposable
    {
        List<AudiogramPreset> DefaultAudiogramPresets { get; }

        IReadOnlyDictionary<AudiogramPresetType, AudiogramPreset> AudiogramPresets { get; }

        List<AudiogramPreset> ModerateAudiogramPresets { get; }

        List<AudiogramPreset> MildAudiogramPresets { get; }

        List<AudiogramPreset> SevereAudiogramPresets { get; }

        List<Phoneme> DisplayablePhonemes { get; }

        FittingAudiogram PatientAudiogram { get; }

        FittingAudiogram NormalAudiogram { get; }

        event EventHandler PatientAudiogramChanged;

        bool IsPatientAudiogramAvailable(FittingSide side);

        void UpdatePatientAudiogram();

        bool PatientAudiogramHasAudiogramOnSide(FittingSide side);

        string ArticulationIndexText { get; set; }

        Pair<string> ArticulationIndexes { get; }
    }
}
