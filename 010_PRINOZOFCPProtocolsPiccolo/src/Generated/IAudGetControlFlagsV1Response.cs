using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;

[assembly: GenerateDataProviderVersion(Name = "Piccolo.AUD.Control.V1")]
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Same fields as the controls-changed notification, so the two stay in step.
    /// </summary>
    [GenerateDataProvider(Name = "AudControls", Description = "Control Flags byte.")]
    public interface IAudGetControlFlagsV1Response
    {
        [GenerateDataProvider(Name = nameof(InhibitAudioOutput), Description = "Inhibit TTS and Audio Streaming audio output.")]
        bool InhibitAudioOutput { get; }
        [GenerateDataProvider(Name = nameof(InhibitDtmfDetection), Description = "Inhibit DTMF Detection.")]
        bool InhibitDtmfDetection { get; }
        [GenerateDataProvider(Name = nameof(ForceIndicatorLevel), Description = "Force 50dB HL BTE Microphone Indicator Sound Level.")]
        bool ForceIndicatorLevel { get; }
        [GenerateDataProvider(Name = nameof(ForceDirectionalityCheck), Description = "Force BTE Directionality Check Sound Level.")]
        bool ForceDirectionalityCheck { get; }
        /// <summary>
        /// The mute states a later protocol reports here (the fitting-entry task of 111 reads them); this frame carries
        /// none, so they read as None.
        /// </summary>
        MuteBits MuteBits { get; }
        /// <summary>
        /// Raw response bytes.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
