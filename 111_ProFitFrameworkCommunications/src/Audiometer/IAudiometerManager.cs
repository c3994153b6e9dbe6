using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.Audiometer
{
    /// <summary>
    /// Contract for playing audiometer tones through the fitting link, either one tone at a time or
    /// as a sweep; it is disposable, so owners must release it.
    /// </summary>
    public interface IAudiometerManager : IDisposable
    {
        event CommunicationFailureEventHandler CommunicationFailureOccurred;

        event TonePresentationEventHandler TonesStarting;
        event TonePresentationEventHandler TonesFinished;

        event SingleTonePresentationEventHandler ToneStarting;
        event SingleTonePresentationEventHandler ToneFinished;

        SweepSpeed SweepSpeed { get; set; }

        /// <summary>
        /// Write-only; it has no getter, so callers cannot read back the simulated mode they set.
        /// </summary>
        bool Simulated { set; }

        /// <summary>
        /// Checks if the hearing instrument that's connected to the PC generates the audiometer tones.
        /// The connected hearing instrument technically emits the audiometer tones and the correct audiometer level, so it doesn't need to
        /// also rely on the program sound coach audiometer tones list.
        /// </summary>
        bool IsHearingAidAttachedWhichGeneratesTones(Side side);
        /// <summary>
        /// Overload taking the fitting side instead of the ear side.
        /// </summary>
        bool IsHearingAidAttachedWhichGeneratesTones(Components.FittingSide side);

        /// <summary>
        /// The simulated flag is passed per call, apart from the Simulated property.
        /// </summary>
        Task<bool> StartPlayingToneAsync(bool simulated, Side side, int frequency, double level, bool pulse, AudiometerLevelUnit audiometerLevelUnit);
        Task StopToneAsync();

        /// <summary>
        /// Frequencies and levels are parallel arrays, so each level pairs with the frequency at
        /// the same index.
        /// </summary>
        Task<bool> StartPlayingTonesAsync(bool simulated, Side side, int[] frequencies, double[] levels, SweepSpeed sweepSpeed, AudiometerLevelUnit audiometerLevelUnit);
        void StopTones();
    }

    #region Event Management

    public delegate void SingleTonePresentationEventHandler(object sender, SingleTonePresentationEventArgs e);

    public enum SweepSpeed
    {
        Slow,
        Medium,
        Fast,
    }

    public delegate void TonePresentationEventHandler(object sender, TonePresentationEventArgs e);

    #endregion Event Management
}
