/*
 * Reply to the audio status query. It has eight flags, covering readiness, calibration, tone,
 * indicator, TTS, applet, real-time data and telecoil, plus the raw bytes. It declares the
 * Piccolo.AUD.Status.V1 data-provider version, which the status-changed notification also uses
 * with the same eight flags.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;

[assembly: GenerateDataProviderVersion(Name = "Piccolo.AUD.Status.V1")]
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The provider name AudStatus differs from the notification's AudStatusChanged, while the flag
    /// names are identical.
    /// </summary>
    [GenerateDataProvider(Name = "AudStatus", Description = "Status of Audio System.")]
    public interface IAudGetStatusV1Response
    {
        [GenerateDataProvider(Name = nameof(Ready), Description = "System is ready to accept audio requests.")]
        bool Ready { get; }
        [GenerateDataProvider(Name = nameof(CalibrationInProgress), Description = "Calibrations are in progress.")]
        bool CalibrationInProgress { get; }
        [GenerateDataProvider(Name = nameof(ToneInProgress), Description = "Tone generator is outputting a tone.")]
        bool ToneInProgress { get; }
        [GenerateDataProvider(Name = nameof(IndicatorInProgress), Description = "BTE microphone indicator is in progress.")]
        bool IndicatorInProgress { get; }
        [GenerateDataProvider(Name = nameof(TtsActive), Description = "TTS audio is in progress.")]
        bool TtsActive { get; }
        [GenerateDataProvider(Name = nameof(AppletInProgress), Description = "Audio Applet is in progress.")]
        bool AppletInProgress { get; }
        [GenerateDataProvider(Name = nameof(RealTimeDataInProgress), Description = "Microphone data notifications are enabled.")]
        bool RealTimeDataInProgress { get; }
        [GenerateDataProvider(Name = nameof(TelecoilActive), Description = "Telecoil state is active, and has been determined with telecoil present.")]
        bool TelecoilActive { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
