using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.Audiometer
{
    /// <summary>
    /// This is an interface that will provide the ability to interact with the audiometer hardware to play tones through the audiometer.
    /// The interface will provide events and methods that allow programs (the Fitting Server) to find out when tones are playing
    /// and get things like the port the tone is being played through, the level the tone is being played at and how many tones are
    /// being played.
    /// </summary>
    public interface IAudiometer : IDisposable
    {
        /// <summary>
        /// Encountered a problem with the communication port and attempted port reset.
        /// </summary>
        event CommunicationFailureEventHandler CommunicationFailureOccurred;

        /// <summary>
        /// Announces that the audiometer has started to play a set of multiple tones.
        /// </summary>
        event TonePresentationEventHandler TonesStarting;

        /// <summary>
        /// Announces that the audiometer has finished playing a set of multiple tones.
        /// </summary>
        event TonePresentationEventHandler TonesFinished;

        /// <summary>
        /// Audiometer has started to play the tone.
        /// </summary>
        event SingleTonePresentationEventHandler ToneStarting;

        /// <summary>
        /// Audiometer has finished playing the tone
        /// </summary>
        event SingleTonePresentationEventHandler ToneFinished;

        /// <summary>
        /// Gets or sets a value indicating whether the interface is in a simulated interaction.
        /// This is intended to be used when no actual audiometer hardware is desired with the
        /// attention placed on the behavior of subscribers.
        /// </summary>
        bool Simulated { get; set; }

        /// <summary>
        /// Gets a value indicating whether the specified side has a hearing aid attached which generates tones.
        /// </summary>
        /// <remarks>
        /// If the physical audiometer hardware is not connected, this method may return true even if a hearing
        /// aid isn't present. However, this method will typically return true when a hearing aid is present on the particular side,
        /// and false when it is not.
        /// </remarks>
        bool IsHearingAidAttachedWhichGeneratesTones(Side side);

        /// <summary>
        /// Plays a single continuous tone.
        /// </summary>
        /// <param name="level">The level of the tone.</param>
        /// <param name="frequency">The frequency in Hertz.</param>
        /// <param name="levelUnit">Which unit the level should be played at.</param>
        /// <returns>A value indicating whether a tone was started, or null if the interface is in simulated mode.</returns>
        Task<bool> StartPlayingToneAsync(Side side, int frequency, Double level, bool pulse, AudiometerLevelUnit levelUnit);

        /// <summary>
        /// Stop a present single tone if any.
        /// </summary>
        Task StopToneAsync();

        /// <summary>
        /// Sweeps multiple tones.
        /// </summary>
        /// <param name="levels">The level of the tone.</param>
        /// <param name="frequencies">The frequency in Hertz.</param>
        /// <param name="levelUnit">Which unit the level should be played at.</param>
        /// <param name="sweepSpeed">The speed each tone will be played. Not all hardware will play at plane.  Single tones will still play continuously.</param>
        /// <returns>A value indicating whether tones were started, or null if the interface is in simulated mode.</returns>
        Task<bool> StartPlayingTonesAsync(Side side, int[] frequencies, double[] levels, SweepSpeed sweepSpeed, AudiometerLevelUnit levelUnit);

        /// <summary>
        /// Stop a sweep of multiple tones if any.
        /// </summary>
        void StopTones();
    }
}
