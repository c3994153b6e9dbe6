/*
 * Application-side facade over the shared SoundEnvironmentManagerBase singleton: most members pass
 * straight through to it, while SetActiveSoundEnvironment adds the switching rules. A switch
 * pauses real-time requests for the bound fitting, records which environment to return to, stops
 * and clears the active environment, disposes cached environments, selects and initializes the new
 * one, then restarts real time on both sides and restores the cursor. RestoreLastSoundEnvironment
 * reads the recorded environment to switch back after certain transitions, such as leaving speech
 * mapping for sound calibration. The single instance is created lazily on first access to
 * Instance.
 */
using ProFit.Application.MVC;
using ProFit.Helpers.SoundEnvironments;
using ProFit.Helpers.SoundEnvironments.FMOD;

namespace ProFit.Application.Main
{
    /// <summary>
    /// FittingSoundEnvironmentManager manages the SoundEnvironment like TestSounds, Sound Calibration, Speech Mapping etc.,
    /// Maintains one FMODEventSystem, the sounds created by this instance will utilize the same FMODEventSystem resource.
    /// </summary>
    public class SoundEnvironmentManager
    {

        #region Singleton

        private static SoundEnvironmentManager _Instance;

        public static SoundEnvironmentManager Instance
        {

            get
            {
                if (_Instance == null)
                    _Instance = new SoundEnvironmentManager();
                return _Instance;
            }

        }

        #endregion

        /// <summary>
        /// Static, so it can be read without going through Instance; it returns the event system
        /// held by the base manager.
        /// </summary>
        public static FMODWrapper.FMODEventSystem FMODEventSystem
        {
            get { return SoundEnvironmentManagerBase.Instance.FMODEventSystem; }
        }

        public ISoundCalibrationEnvironment SoundCalibrationEnvironment
        {
            get { return SoundEnvironmentManagerBase.Instance.SoundCalibrationEnvironment; }
        }

        public ISpeechMappingSoundEnvironment SpeechMappingSoundEnvironment
        {
            get { return SoundEnvironmentManagerBase.Instance.SpeechMappingSoundEnvironment; }
        }

        public IHearingLossSimulatorSoundEnvironment HearingLossSimulatorSoundEnvironment
        {
            get { return SoundEnvironmentManagerBase.Instance.HearingLossSimulatorSoundEnvironment; }
        }

        public IMediaPlayerSoundEnvironment MediaPlayerSoundEnvironment
        {
            get { return SoundEnvironmentManagerBase.Instance.MediaPlayerSoundEnvironment; }
        }

        public bool IsMediaPlayerSoundEnvironmentNull
        {
            get
            {
                return SoundEnvironmentManagerBase.Instance.IsMediaPlayerSoundEnvironmentNull;
            }
        }

        private bool IsCurrentSoundEnvironment(SoundEnvironment soundEnvironment)
        {
            return SoundEnvironmentManagerBase.Instance.IsCurrentSoundEnvironment(soundEnvironment);
        }

        public SoundEnvironment ActiveSoundEnvironmentType
        {
            get { return SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironmentType; }
        }

        /// <summary>
        /// Setting this replaces the base manager's active environment directly, without the stop,
        /// dispose and initialize steps of SetActiveSoundEnvironment.
        /// </summary>
        public ISoundEnvironmentBase ActiveSoundEnvironment
        {
            get { return SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment; }
            set { SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment = value; }
        }

        /// <summary>
        /// Non-forced switch: when the requested environment is already current, only the real-time
        /// pause and restart take place.
        /// </summary>
        public void SetActiveSoundEnvironment(SoundEnvironment soundEnvironment)
        {
            SetActiveSoundEnvironment(soundEnvironment, false);
        }

        /// <summary>
        /// Switches back to the recorded environment in two cases only: the hearing loss simulator
        /// while the counseling tools controller is active, or speech mapping while sound
        /// calibration is active. In every other case, a recorded None included, nothing changes.
        /// The switch is not forced.
        /// </summary>
        public void RestoreLastSoundEnvironment()
        {
            if (SoundEnvironmentManagerBase.Instance.LastSoundEnvironment != SoundEnvironment.None)
            {
                var topController = AppController.Instance.ActiveController;
                if ((topController is ProFitCounselingToolsController)
                    && (SoundEnvironmentManagerBase.Instance.LastSoundEnvironment == SoundEnvironment.HearingLossSimulator))
                    SetActiveSoundEnvironment(SoundEnvironmentManagerBase.Instance.LastSoundEnvironment);
                else if ((SoundEnvironmentManagerBase.Instance.LastSoundEnvironment == SoundEnvironment.SpeechMapping)
                    && (SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment.SoundEnvironment == SoundEnvironment.SoundCalibration))
                    SetActiveSoundEnvironment(SoundEnvironmentManagerBase.Instance.LastSoundEnvironment);
            }
        }

        /// <summary>
        /// Forces a switch to the environment that is already active, so it is stopped, the caches
        /// are disposed and it is initialized again; with no active environment nothing happens.
        /// </summary>
        public void StopAndResetSoundEnvironment()
        {
            if (SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment != null)
                SetActiveSoundEnvironment(SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment.SoundEnvironment, true);
        }

        public void SetActiveSoundEnvironment(SoundEnvironment soundEnvironment, bool force)
        {

            // The busy cursor set here is restored in the finally block, on the early return path
            // too.
            ProFitController.Instance.View.SetCursor(Zenrovio.Shared.Controls.WPF.CursorType.Busy);
            FittingLogicCore.RealTime.IRealTimeManager realTimeManager = null;
            try
            {
                // Real-time requests are paused only when a fitting is open with a bound model;
                // otherwise realTimeManager stays null and nothing is restarted at the end.
                if (CurrentViewManager.Instance.IsInFitting)
                {
                    MVC.FittingModel fittingModel = CurrentViewManager.Instance.BoundFittingState;
                    if (fittingModel != null)
                        realTimeManager = fittingModel.FittingDataManager.RealTimeManager;
                }

                if (realTimeManager != null)
                    realTimeManager.StopAllRealTimeRequests();

                // Returning here still runs the finally block, so real time restarts even though
                // the environment is unchanged.
                if ((IsCurrentSoundEnvironment(soundEnvironment) == true) && (force == false))
                {
                    return;
                }
                else
                {
                    if (SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment != null)
                    {
                        // Leaving speech mapping for sound calibration records speech mapping, so
                        // RestoreLastSoundEnvironment can go back while calibration is active. Any
                        // other switch records the outgoing environment, except that calibration
                        // and speech mapping are recorded as None. Example: switching from
                        // HearingLossSimulator to SpeechMapping records HearingLossSimulator;
                        // forcing SpeechMapping again records None.
                        if ((SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment.SoundEnvironment == SoundEnvironment.SpeechMapping)
                            && (soundEnvironment == SoundEnvironment.SoundCalibration))
                        {
                            SoundEnvironmentManagerBase.Instance.LastSoundEnvironment = SoundEnvironment.SpeechMapping;
                        }
                        else
                        {
                            SoundEnvironmentManagerBase.Instance.LastSoundEnvironment = SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment.SoundEnvironment;
                            if ((SoundEnvironmentManagerBase.Instance.LastSoundEnvironment == SoundEnvironment.SoundCalibration) ||
                                 (SoundEnvironmentManagerBase.Instance.LastSoundEnvironment == SoundEnvironment.SpeechMapping))
                                SoundEnvironmentManagerBase.Instance.LastSoundEnvironment = SoundEnvironment.None;
                        }
                    }
                }

                // The outgoing environment is stopped before its reference is cleared and before
                // any environment is disposed.
                if (SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment != null)
                {
                    SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment.Stop();
                    SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment = null;
                }

                // Relies on enum order: values strictly between None and SoundCalibration dispose
                // every environment, media player included; all other values keep the media player
                // environment.
                if (soundEnvironment > SoundEnvironment.None && soundEnvironment < SoundEnvironment.SoundCalibration)
                    DisposeAllSoundEnvironments();
                else
                    DisposeAllSoundEnvironmentsExceptMediaPlayer();

                // Only these three values select a new environment; for any other value, None
                // included, the active environment stays null and nothing is initialized.
                switch (soundEnvironment)
                {
                    case SoundEnvironment.SoundCalibration:
                        SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment = SoundCalibrationEnvironment;
                        break;
                    case SoundEnvironment.HearingLossSimulator:
                        SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment = HearingLossSimulatorSoundEnvironment;
                        break;
                    case SoundEnvironment.SpeechMapping:
                        SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment = SpeechMappingSoundEnvironment;
                        break;
                }

                // Initialize runs only after the old environment has been stopped and the caches
                // disposed.
                if (SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment != null)
                    SoundEnvironmentManagerBase.Instance.ActiveSoundEnvironment.Initialize();
            }
            finally
            {
                // Both sides are restarted by discarding the returned tasks instead of awaiting
                // them.
                if (realTimeManager != null)
                {
                    _ = realTimeManager.StartRealTimeForFittingSideAsync(ProFit.Framework.Components.FittingSide.Left);
                    _ = realTimeManager.StartRealTimeForFittingSideAsync(ProFit.Framework.Components.FittingSide.Right);
                }
                ProFitController.Instance.View.RestoreCursor(Zenrovio.Shared.Controls.WPF.CursorType.Busy);
            }
        }

        public void StopCurrentEnvironment()
        {
            SoundEnvironmentManagerBase.Instance.StopCurrentEnvironment();
        }

        public void MuteCurrentEnvironment()
        {
            SoundEnvironmentManagerBase.Instance.MuteCurrentEnvironment();
        }

        public void UnMuteCurrentEnvironment()
        {
            SoundEnvironmentManagerBase.Instance.UnMuteCurrentEnvironment();
        }

        public void DisposeAllSoundEnvironments()
        {
            SoundEnvironmentManagerBase.Instance.DisposeAllSoundEnvironments();
        }

        /// <summary>
        /// Used by SetActiveSoundEnvironment for every target outside the range that disposes
        /// everything.
        /// </summary>
        public void DisposeAllSoundEnvironmentsExceptMediaPlayer()
        {
            SoundEnvironmentManagerBase.Instance.DisposeAllSoundEnvironmentsExceptMediaPlayer();
        }
    }
}
