/*
 * Audio status bits in a 16-bit word: members use bits 0 to 7, combine by OR, and None means no
 * bit is set.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    using System;

    [Flags]
    public enum AudioStatusFlags : ushort
    {
        None = 0,
        AudioSubsystemReady = 1 << 0,
        AdcCalibrationInProgress = 1 << 1,
        TonePlaying = 1 << 2,
        IndicatorPlaying = 1 << 3,
        TinnitusStimulusActive = 1 << 4,
        AppletRunning = 1 << 5,
        RealTimeDataInProgress = 1 << 6,
        TelecoilActive = 1 << 7,
    }
}
