/*
 * Notification that the audio control flags changed. It holds four bools, for audio output, DTMF
 * detection, indicator level and directionality check, plus the raw bytes. It shares the
 * Piccolo.AUD.Control.V1 data-provider version with the control-flags query response, which
 * reports the same four flags.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;

[assembly: GenerateDataProviderVersion(Name = "Piccolo.AUD.Control.V1")]
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Its provider name differs from the query response's AudControls, while the flag names match.
    /// </summary>
    [GenerateDataProvider(Name = "AudControlsChanged", Description = "Control Flags byte.")]
    public interface IAudControlsChangedV1Notification
    {
        [GenerateDataProvider(Name = nameof(InhibitAudioOutput), Description = "Inhibit TTS and Audio Streaming audio output.")]
        bool InhibitAudioOutput { get; }
        [GenerateDataProvider(Name = nameof(InhibitDtmfDetection), Description = "Inhibit DTMF Detection.")]
        bool InhibitDtmfDetection { get; }
        [GenerateDataProvider(Name = nameof(ForceIndicatorLevel), Description = "Force 50dB HL BTE Microphone Indicator Sound Level.")]
        bool ForceIndicatorLevel { get; }
        [GenerateDataProvider(Name = nameof(ForceDirectionalityCheck), Description = "Force BTE Directionality Check Sound Level.")]
        bool ForceDirectionalityCheck { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
