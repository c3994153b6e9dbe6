namespace ProFit.Application.Main
{
    /// <summary>
    /// A graph decorator that also drives tone playback while loudness is verified.
    /// </summary>
    public interface IVerifyLoudnessGraphDecorator : IDecorator
    {
        /// <summary>
        /// Determines whether audio should be played and if so, which frequencies and level
        /// should be used.
        /// </summary>
        /// <param name="isPlayDirectionWest">indicator</param>
        /// <param name="playFrequencies">array of frequencies -- null if none should be played</param>
        /// <param name="playLevels">array of levels (db SPL) -- null if none should be played</param>
        void PrepareToPlayTones(bool isPlayDirectionWest, ref int[] playFrequencies, ref double[] playLevels);

        /// <summary>
        /// This member is called from Verify Loudness when the user elects to switch to a new memory.
        /// We need to tell the VerifyLoudness element the memory we are switching to; this is used
        /// in HandleMemorySelectionFromUI.
        /// </summary>
        int ActiveMemoryEnteringVerifyLoudness
        { get; set; }

        /// <summary>
        /// Called during DisableVerifyMute, which is called as the transition out of verify loudness, or switch to another mode (like real-time display simulation), 
        /// is performed.
        /// </summary>
        void RestoreMuteState();

        /// <summary>
        /// Assigns a fitting graph decorator object so that the tracker can be updated when HIG is changed on the
        /// other side also.
        /// </summary>
        void SetOtherSideDecorator(IVerifyLoudnessGraphDecorator otherSideDecorator);
    }
}
