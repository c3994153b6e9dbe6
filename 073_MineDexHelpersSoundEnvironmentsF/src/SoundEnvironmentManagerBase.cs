/*
 * Keeps one process-wide manager that lazily builds each sound environment through a factory,
 * records which one is active, and tears them down. The environment getters and the full reset
 * share one lock, so a reset cannot interleave with a lazy creation. Callers set
 * ActiveSoundEnvironment themselves after fetching an environment; the manager only clears it on
 * dispose or reset. Locales given to SetDefaultAudioLocale reach only environments created
 * afterwards.
 */
using FMODWrapper;
using System;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
    public class SoundEnvironmentManagerBase
    {
        /// <summary>
        /// Serialises the event-system read, every lazy environment getter and the full reset.
        /// </summary>
        private readonly object _fmodEventSystemLock = new object();

        private static SoundEnvironmentManagerBase _staticInstance;

        /// <summary>
        /// Built on first read; the constructor is private, so this is the only way to obtain a
        /// manager.
        /// </summary>
        public static SoundEnvironmentManagerBase Instance => _staticInstance ?? (_staticInstance = new SoundEnvironmentManagerBase());

        /// <summary>
        /// Static, so the null-driver event fires at most once per process; a reset that rebuilds
        /// the event system does not clear it.
        /// </summary>
        private static bool _nullDriverAlreadyNotified;

        public event EventHandler FMODEventSystem_UsingNullDriver;

        public FMODEventSystem FMODEventSystem
        {
            get
            {
                lock (_fmodEventSystemLock)
                {
                    var fMODEventSystemInstance = FMODEventSystem.Instance;
                    // The flag is set only when a handler is attached, so a null-driver fallback
                    // seen before anyone subscribes is still reported to the first subscriber on a
                    // later read.
                    if (!_nullDriverAlreadyNotified && fMODEventSystemInstance.IsUsingNullDriver)
                    {
                        if (FMODEventSystem_UsingNullDriver != null)
                        {
                            _nullDriverAlreadyNotified = true;
                            // Raised while the lock is held, so the handler runs before this
                            // getter returns the instance.
                            FMODEventSystem_UsingNullDriver(this, EventArgs.Empty);
                        }
                    }
                    return fMODEventSystemInstance;
                }
            }
        }

        readonly ISoundEnvironmentFactory _soundEnvironmentFactory;

        /// <summary>
        /// The cast -1 marks "none set", matching what ActiveSoundEnvironmentType returns when no
        /// environment is active.
        /// </summary>
        private SoundEnvironment _lastSoundEnvironment = (SoundEnvironment)(-1);

        private ISoundCalibrationEnvironment _soundCalibrationEnvironment;

        private ISpeechMappingSoundEnvironment _speechMappingSoundEnvironment;
        /// <summary>
        /// These defaults apply until SetDefaultAudioLocale replaces them, and they are read only
        /// when an environment is created.
        /// </summary>
        private string _defaultHLSLocale = "en";
        private string _defaultMediaPlayerLocale = "en";

        private IHearingLossSimulatorSoundEnvironment _hearingLossSimulatorSoundEnvironment;

        private IMediaPlayerSoundEnvironment _mediaPlayerSoundEnvironment;

        private IIndicatorsSoundEnvironment _indicatorsSoundEnvironment;

        private SoundEnvironmentManagerBase()
        {
            _soundEnvironmentFactory = new SoundEnvironmentFactory();
        }

        public ISoundCalibrationEnvironment SoundCalibrationEnvironment
        {
            get
            {
                lock (_fmodEventSystemLock)
                {
                    // Created at most once, until a dispose or reset sets the field back to null;
                    // the next read then builds a fresh one.
                    return _soundCalibrationEnvironment ??
                        (_soundCalibrationEnvironment = _soundEnvironmentFactory.CreateSoundCalibrationEnvironment());
                }
            }
        }

        public ISpeechMappingSoundEnvironment SpeechMappingSoundEnvironment
        {
            get
            {
                lock (_fmodEventSystemLock)
                {
                    return _speechMappingSoundEnvironment ??
                        (_speechMappingSoundEnvironment = _soundEnvironmentFactory.CreateSpeechMappingSoundEnvironment());
                }
            }
        }

        public IHearingLossSimulatorSoundEnvironment HearingLossSimulatorSoundEnvironment
        {
            get
            {
                lock (_fmodEventSystemLock)
                {
                    // The locale is captured at creation, so a later SetDefaultAudioLocale leaves
                    // an existing instance unchanged until it is disposed and recreated.
                    return _hearingLossSimulatorSoundEnvironment ??
                        (_hearingLossSimulatorSoundEnvironment = _soundEnvironmentFactory.CreateHearingLossSimulatorSoundEnvironment(DefaultHLSLocale));
                }
            }
        }

        public IMediaPlayerSoundEnvironment MediaPlayerSoundEnvironment
        {
            get
            {
                lock (_fmodEventSystemLock)
                {
                    return _mediaPlayerSoundEnvironment ??
                        (_mediaPlayerSoundEnvironment = _soundEnvironmentFactory.CreateMediaPlayerSoundEnvironment(DefaultMediaPlayerLocale));
                }
            }
        }
        /// <summary>
        /// Reads the field directly, so this check does not create the environment the way the
        /// property would.
        /// </summary>
        public bool IsMediaPlayerSoundEnvironmentNull => _mediaPlayerSoundEnvironment == null;

        public IIndicatorsSoundEnvironment IndicatorsSoundEnvironment
        {
            get
            {
                lock (_fmodEventSystemLock)
                {
                    return _indicatorsSoundEnvironment ??
                   (_indicatorsSoundEnvironment = _soundEnvironmentFactory.CreateIndicatorsSoundEnvironment());
                }
            }
        }

        public bool IsIndicatorsSoundEnvironmentNull => _indicatorsSoundEnvironment == null;

        public bool IsCurrentSoundEnvironment(SoundEnvironment soundEnvironment)
        {
            // False whenever nothing is active, whatever value is passed.
            return _activeEnvironment != null && _activeEnvironment.SoundEnvironment == soundEnvironment;
        }

        private ISoundEnvironmentBase _activeEnvironment;

        /// <summary>
        /// Set by callers; inside this class the field is only ever assigned null, in the dispose
        /// and reset methods.
        /// </summary>
        public ISoundEnvironmentBase ActiveSoundEnvironment
        {
            get => _activeEnvironment;
            set => _activeEnvironment = value;
        }

        public SoundEnvironment ActiveSoundEnvironmentType
        {
            get
            {
                if (_activeEnvironment == null)
                    return (SoundEnvironment)(-1);

                return _activeEnvironment.SoundEnvironment;
            }
        }

        public SoundEnvironment LastSoundEnvironment
        {
            get => _lastSoundEnvironment;
            set => _lastSoundEnvironment = value;
        }

        /// <summary>
        /// Stop, mute and unmute act only on the active environment and do nothing when none is
        /// set.
        /// </summary>
        public void StopCurrentEnvironment()
        {
            _activeEnvironment?.Stop();
        }

        public void MuteCurrentEnvironment()
        {
            _activeEnvironment?.MuteAll();
        }

        public void UnMuteCurrentEnvironment()
        {
            _activeEnvironment?.UnMuteAll();
        }

        /// <summary>
        /// Disposes calibration, the hearing-loss simulator and speech mapping, then the media
        /// player; unlike the full reset, it leaves the indicators environment alive.
        /// </summary>
        public void DisposeAllSoundEnvironments()
        {
            DisposeAllSoundEnvironmentsExceptMediaPlayer();
            if (_mediaPlayerSoundEnvironment != null)
            {
                _mediaPlayerSoundEnvironment.Dispose();
                _mediaPlayerSoundEnvironment = null;
            }
        }

        public void DisposeAllSoundEnvironmentsExceptMediaPlayer()
        {
            // Drops the active reference without calling Stop on it; the media player and
            // indicators environments survive this method.
            _activeEnvironment = null;

            if (_soundCalibrationEnvironment != null)
            {
                _soundCalibrationEnvironment.Dispose();
                _soundCalibrationEnvironment = null;
            }

            if (_hearingLossSimulatorSoundEnvironment != null)
            {
                _hearingLossSimulatorSoundEnvironment.Dispose();
                _hearingLossSimulatorSoundEnvironment = null;
            }

            if (_speechMappingSoundEnvironment != null)
            {
                _speechMappingSoundEnvironment.Dispose();
                _speechMappingSoundEnvironment = null;
            }
        }

        public void ResetSoundEnvironmentsAndFMODEventSystem()
        {
            // Unlike the dispose methods, this runs under the lock and also disposes the
            // indicators environment before rebuilding the event system.
            lock (_fmodEventSystemLock)
            {
                _activeEnvironment = null;

                _hearingLossSimulatorSoundEnvironment?.Dispose();
                _hearingLossSimulatorSoundEnvironment = null;

                _soundCalibrationEnvironment?.Dispose();
                _soundCalibrationEnvironment = null;

                _speechMappingSoundEnvironment?.Dispose();
                _speechMappingSoundEnvironment = null;

                _mediaPlayerSoundEnvironment?.Dispose();
                _mediaPlayerSoundEnvironment = null;

                _indicatorsSoundEnvironment?.Dispose();
                _indicatorsSoundEnvironment = null;

                try
                {
                    // Disposing and then reading Instance rebuilds the event system immediately
                    // rather than on the next access. Any exception from either step is swallowed,
                    // so the method returns normally even if no new system was built.
                    FMODEventSystem.DisposeInstance();
                    var _ = FMODEventSystem.Instance;
                }
                catch
                {
                }
            }   
        }
        private IAudioLocale _defaultAudioLocale;
        private const string DEFAULT_LOCALE = "en";

        /// <summary>
        /// locale must not be null, because its properties are read straight away. Only the two
        /// strings are kept for new environments, so ones that already exist keep their old locale.
        /// </summary>
        public void SetDefaultAudioLocale(IAudioLocale locale)
        {
            _defaultAudioLocale = locale;
            _defaultHLSLocale = _defaultAudioLocale.HLSLocale;
            _defaultMediaPlayerLocale = _defaultAudioLocale.MediaPlayerLocale;
        }

        private string DefaultHLSLocale => _defaultHLSLocale;

        private string DefaultMediaPlayerLocale => _defaultMediaPlayerLocale;

    }
}
