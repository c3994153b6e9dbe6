using System;
using System.Runtime.InteropServices;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.MediaPlayer
{
    /// <summary>
    /// Singleton that represents the device's volume controller.
    /// </summary>
    public sealed class VolumeController
    {
        #region Fields

        /// <summary>
        /// Created on first read of Instance and never cleared, not even by
        /// DisposeInstanceIfNecessary.
        /// </summary>
        static VolumeController instance = null;

        readonly IVolumeController volumeController;

        #endregion

        #region Constructors

        /// <summary>
        /// Every major version falls into one of the two branches below, so volumeController is
        /// always assigned here: major version 5 or lower takes the XP path, 6 or higher the Vista
        /// path.
        /// </summary>
        VolumeController()
        {
            // Note: This class supports both Vista and XP.  Originally, there was an abstract implementation
            // that was extended by concrete classes (VolumeControllerVista and VolumeControllerXP), but we are
            // now dynamically calling into either the Vista or XP volume controller based upon the Windows version
            // the software is being run under.  

            // Retrieve the OS version
            Int32 osMajorVersion = Environment.OSVersion.Version.Major;

            // Windows 2000/XP
            if (osMajorVersion <= 5)
            {
                volumeController = VolumeControllerXP.Instance;
            }
            // Windows Vista or later
            else if (osMajorVersion >= 6)
            {
                volumeController = VolumeControllerVista.Instance;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Retrieves the single instance of the singleton.
        /// </summary>
        public static VolumeController Instance
        {
            // The first read builds the controller and, on the Vista path, calls into the native
            // library, so this getter can throw; hence the CA1065 suppression.
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "DCR6766")]
            get
            {
                // Created lazily; the first caller pays for choosing and initialising the platform
                // controller.
                if (null == instance)
                {
                    instance = new VolumeController();
                }

                return instance;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes of the singleton instance, if necessary.
        /// </summary>
        public static void DisposeInstanceIfNecessary()
        {
            // Releases the native volume control but keeps the instance, so later Instance reads
            // return this same object rather than building and initialising a new one.
            if (instance != null)
            {
                instance.ReleaseVolumeControl();
            }
        }

        void ReleaseVolumeControl()
        {
            if (null == volumeController)
            {
                UnknownMixerError();
            }

            volumeController.ReleaseVolumeControl();
        }

        /// <summary>
        /// Gets a value indicating whether the sound card is valid.
        /// An invalid sound card would occur if the system is lacking a valid output device / driver.
        /// </summary>
        public static bool IsSoundCardValid
        {
            // Asks the FMOD event system whether it fell back to its null output driver; it does
            // not consult the platform controller or VolumeControllerVista.IsSoundCardValid.
            get { return !SoundEnvironmentManager.FMODEventSystem.IsUsingNullDriver; }
        }

        /// <summary>
        /// Gets the master volume level of the machine.  NOTE: NOT THE APP VOLUME LEVEL!!!
        /// </summary>
        /// <returns>The system's master volume.</returns>
        public Int32 GetMasterVolume()
        {
            if (null == volumeController)
            {
                UnknownMixerError();
            }

            return volumeController.GetMasterVolume();
        }

        /// <summary>
        /// Gets the volume level of the application.
        /// </summary>
        /// <returns>The application volume.</returns>
        public Int32 GetAppVolume()
        {
            if (null == volumeController)
            {
                UnknownMixerError();
            }

            return volumeController.GetAppVolume();
        }

        /// <summary>
        /// Sets the system's master volume.
        /// </summary>
        /// <param name="vVolume">The volume to set.</param>
        public void SetMasterVolume(int vVolume)
        {
            if (null == volumeController)
            {
                UnknownMixerError();
            }

            // A false result from the platform controller is only logged; callers get no exception
            // or return value telling them the set failed.
            if (false == volumeController.SetMasterVolume(vVolume))
            {
                VolumeSettingError();
            }
        }

        /// <summary>
        /// Sets the volume level of the application.
        /// </summary>
        /// <param name="vVolume">The volume to set.</param>
        public void SetAppVolume(int vVolume)
        {
            if (null == volumeController)
            {
                UnknownMixerError();
            }

            if (false == volumeController.SetAppVolume(vVolume))
            {
                VolumeSettingError();
            }
        }

        /// <summary>
        /// Only logs at info level; it does not throw or return anything.
        /// </summary>
        static void UnknownMixerError()
        {
            // null reference
            Logger.LogInfoEntry("VolumeController - No volume controller has been supplied for the current platform.");
        }

        static void VolumeSettingError()
        {
            // mixer error
            Logger.LogInfoEntry("VolumeController - An error has occurred setting to volume.");
        }

        #endregion
    }

    /// <summary>
    /// Singleton implementation of the Vista volume controller.
    /// </summary>
    public sealed class VolumeControllerVista : IVolumeController
    {
        #region Constructors

        VolumeControllerVista()
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// Set once the native validity check has run; the result is then reused for the lifetime
        /// of the singleton, so a device added or removed later is not seen.
        /// </summary>
        bool _soundCardValidityCached = false;
        bool _cachedSoundCardValidity = false;
        static VolumeControllerVista _instance;

        #endregion

        #region Class VolumeControllerVista Implementation

        class Vista
        {
            [DllImport("VistaVolumeController.dll")]
            public static extern void Initialize();

            [DllImport("VistaVolumeController.dll")]
            public static extern void Shutdown();

            /// <summary>
            /// Bool returns use default P/Invoke marshalling as a 4-byte Win32 BOOL, where any
            /// nonzero value is true.
            /// </summary>
            [DllImport("VistaVolumeController.dll")]
            public static extern bool IsSoundCardValid();

            [DllImport("VistaVolumeController.dll")]
            public static extern Int32 GetAppVolume();

            [DllImport("VistaVolumeController.dll")]
            public static extern Int32 GetMasterVolume();

            [DllImport("VistaVolumeController.dll")]
            public static extern bool SetAppVolume(Int32 volume);

            [DllImport("VistaVolumeController.dll")]
            public static extern bool SetMasterVolume(Int32 volume);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Retrieves the single instance of the singleton.
        /// </summary>
        public static VolumeControllerVista Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = new VolumeControllerVista();
                    // Native Initialize runs once, right after construction, before the instance
                    // is handed out.
                    _instance.Initialize();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Determines if the sound card driver is in a valid state.
        /// </summary>
        public bool IsSoundCardValid
        {
            get
            {
                if (false == _soundCardValidityCached)
                {
                    _cachedSoundCardValidity = Vista.IsSoundCardValid();
                    _soundCardValidityCached = true;
                }

                return _cachedSoundCardValidity;
            }
        }
        #endregion

        #region Implementation of IVolumeController

        /// <summary>
        /// Initializes the singleton.
        /// </summary>
        public void Initialize()
        {
            // Initialize by reading the volume settings and existing levels.
            Vista.Initialize();
        }

        /// <summary>
        /// Gets the master volume level of the machine.  NOTE: NOT THE APP VOLUME LEVEL!!!
        /// </summary>
        public Int32 GetMasterVolume()
        {
            return Vista.GetMasterVolume();
        }

        /// <summary>
        /// Gets the volume level of the application.
        /// </summary>
        public Int32 GetAppVolume()
        {
            return Vista.GetAppVolume();
        }

        /// <summary>
        /// Sets the system's master volume.
        /// </summary>
        /// <param name="volume">Volume level to set.</param>
        public bool SetMasterVolume(Int32 volume)
        {
            return Vista.SetMasterVolume(volume);
        }

        /// <summary>
        /// Sets the volume level of the application.
        /// </summary>
        /// <param name="volume">Volume level to set.</param>
        public bool SetAppVolume(Int32 volume)
        {
            return Vista.SetAppVolume(volume);
        }

        #endregion

        #region IVolumeController Members

        public void ReleaseVolumeControl()
        {
            // Counterpart to the Initialize call made when the singleton was created; nothing here
            // calls Initialize again afterwards.
            Vista.Shutdown();
        }

        #endregion
    }
}
