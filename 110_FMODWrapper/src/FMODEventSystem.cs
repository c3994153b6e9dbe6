using FMOD;
using System;
using System.IO;
using System.Reflection;

namespace FMODWrapper
{
    /// <summary>
    /// An event system contains EventGroups, SoundGroups, EventCategories and Dsps.
    /// Events have a virtual category.  For example an Event can have a category of "Music" and an EventGroup "ExplosionEvents" but can be played on a differen channel in realtime.
    /// </summary>
    /// <remarks>
    /// You usually only have 1 of these per application.
    /// </remarks>
    public class FMODEventSystem
    {
        /// <summary>
        /// Maximum number of virtual channels passed to FMOD init.
        /// </summary>
        private const int MAX_CHANNELS = 128;

        private FMOD.EventSystem m_eventSystem;
        private FMODSystem m_system;
        private FMOD.EventCategory m_eventCategory;

        public DateTime Created { get { return m_Created; } }
        private DateTime m_Created = DateTime.Now;

        /// <summary>
        /// Single shared instance created lazily by Instance.
        /// </summary>
        private static FMODEventSystem EventSystem = null;
        public static string INSPIRE_FEV_FOLDER = string.Empty;

        /// <summary>
        /// Initialize EventSystem through constructor is not allowed (use Instance instead)
        /// </summary>
        public FMODEventSystem()
        {
            // Prevents public construction so the single instance stays the only event system.
            throw new FMODException("FMODEventSystem should be referenced using the static Instance property");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FMODEventSystem"/> class.
        /// </summary>
        /// <param name="FEVfile">The FEV file.</param>
        internal FMODEventSystem(string FEVfile)
        {
            FMODErrorCheck.ERRCHECK(Event_Factory.EventSystem_Create(ref m_eventSystem));

            FMOD.System system = null;
            FMODErrorCheck.ERRCHECK(m_eventSystem.getSystemObject(ref system));
            m_system = new FMODSystem(system);

            InitializeEventSystem();

            LoadEventFile(FEVfile);
        }

        /// <summary>
        /// Gets the current <see cref="FMODEventSystem"/>
        /// </summary>
        public static FMODEventSystem Instance
        {
            get
            {
                if (EventSystem == null)
                {
                    // With no folder set, the event file is looked for next to this assembly.
                    if (INSPIRE_FEV_FOLDER == string.Empty)
                        INSPIRE_FEV_FOLDER = Path.GetDirectoryName(Assembly.GetAssembly(typeof(FMODEventSystem)).Location);

                    // The event file name is fixed; only the folder can be changed, and it must be
                    // set before the first access.
                    string FEVFilePath = string.Format(@"{0}\{1}", INSPIRE_FEV_FOLDER, "InspireDesigner.fev");

                    EventSystem = new FMODEventSystem(FEVFilePath);
                }

                return EventSystem;
            }
        }

        /// <summary>
        /// Disposes the instance of the current <see cref="FMODEventSystem"/>
        /// </summary>
        public static void DisposeInstance()
        {
            // Throws if no instance exists yet, since DisposeInstance does not check for null.
            EventSystem.Dispose();
            EventSystem = null;
        }

        /// <summary>
        /// Performs unmanaged resource deallocation
        /// </summary>
        private void Dispose()
        {
            m_eventCategory = null;
            // The release result is ignored so disposal always completes.
            m_eventSystem.release();
            m_eventSystem = null;

            m_system.Dispose();
            m_system = null;
        }

        /// <summary>
        /// Runs the required initialization just after the creation of <see cref="FMODEventSystem"/>
        /// </summary>
        private void InitializeEventSystem()
        {
            // With no sound drivers, output goes to the null driver in mono so init can still
            // succeed.
            if (m_system.SoundDriverCount < 1)
            {
                // If there are no sound drivers, we're stuck using the null driver
                m_system.SetNullDriver();
                m_system.SpeakerMode = SPEAKERMODE.MONO;
            }
            else
            {
                // Uses the widest speaker mode the driver reports before init.
                m_system.SpeakerMode = m_system.MaxSpeakerMode;
                m_system.SetBuffer();
                m_system.CheckDriver();
            }

            // Speaker mode, buffer and driver must be set before init, since FMOD reads them at
            // init time.
            RESULT result = m_eventSystem.init(MAX_CHANNELS, FMOD.INITFLAGS.NORMAL, IntPtr.Zero, FMOD.EVENT_INITFLAGS.NORMAL);
            // If the output buffer could not be created, retry in stereo, which throws on a second
            // failure.
            if (result == RESULT.ERR_OUTPUT_CREATEBUFFER)
            {
                m_system.SpeakerMode = SPEAKERMODE.STEREO;

                // The retry init passes no event init flags.
                result = m_eventSystem.init(MAX_CHANNELS, FMOD.INITFLAGS.NORMAL, IntPtr.Zero);
                FMODErrorCheck.ERRCHECK(result);
            }
            else if (result != RESULT.OK && !this.IsUsingNullDriver)
            {
                // Try the null driver
                result = m_eventSystem.release();
                FMODErrorCheck.ERRCHECK(result);

                result = Event_Factory.EventSystem_Create(ref m_eventSystem);
                FMODErrorCheck.ERRCHECK(result);

                FMOD.System systemObj = null;
                result = m_eventSystem.getSystemObject(ref systemObj);
                FMODErrorCheck.ERRCHECK(result);

                // The previous FMODSystem wrapper is replaced without being disposed.
                m_system = new FMODSystem(systemObj);
                m_system.SetNullDriver();
                m_system.SpeakerMode = SPEAKERMODE.MONO;

                result = m_eventSystem.init(MAX_CHANNELS, FMOD.INITFLAGS.NORMAL, IntPtr.Zero);
                FMODErrorCheck.ERRCHECK(result);
            }

            // Doppler, distance and rolloff scales are all set to 1.
            m_system.set3DSettings(1.0f, 1.0f, 1.0f);
            m_system.Update();
        }

        /// <summary>
        /// Sets the position of the 3D Listener for the current <see cref="FMODEventSystem"/>
        /// </summary>
        /// <param name="x">X posizion</param>
        /// <param name="y">Y posizion</param>
        /// <param name="z">Z posizion</param>
        public void Set3DListenerPosition(float x, float y, float z)
        {
            VECTOR pos = new VECTOR();
            pos.x = x; pos.y = y; pos.z = z;

            VECTOR forward = new VECTOR();
            // The listener always faces +Z with +Y as up and no velocity.
            forward.x = 0.0f; forward.y = 0.0f; forward.z = 1.0f;

            VECTOR up = new VECTOR();
            up.x = 0.0f; up.y = 1.0f; up.z = 0.0f;

            VECTOR velocity = new VECTOR();
            velocity.x = 0; velocity.y = 0; velocity.z = 0;

            // Listener index 0 is the only listener this class uses.
            FMODErrorCheck.ERRCHECK(m_eventSystem.set3DListenerAttributes(0, ref pos, ref velocity, ref forward, ref up));
        }

        public void Set3DListenerPosition(float positionX, float positionY, float positionZ, float velocityX, float velocityY, float velocityZ, float forwardX, float forwardY, float forwardZ, float upwardsX, float upwardsY, float upwardsZ)
        {
            VECTOR pos = new VECTOR();
            pos.x = positionX; pos.y = positionY; pos.z = positionZ;

            VECTOR vel = new VECTOR();
            vel.x = velocityX; vel.y = velocityY; vel.z = velocityZ;

            VECTOR forw = new VECTOR();
            forw.x = forwardX; forw.y = forwardY; forw.z = forwardZ;

            VECTOR up = new VECTOR();
            up.x = upwardsX; up.y = upwardsY; up.z = upwardsZ;

            FMODErrorCheck.ERRCHECK(m_eventSystem.set3DListenerAttributes(0, ref pos, ref vel, ref forw, ref up));
        }

        /// <summary>
        /// Updates the current <see cref="FMODEventSystem"/>
        /// </summary>
        public void Update()
        {
            FMODErrorCheck.ERRCHECK(m_eventSystem.update());
        }

        /// <summary>
        /// Gets the 3DListener X position
        /// </summary>
        /// <returns></returns>
        public float Get3DListenerX()
        {
            VECTOR pos = new VECTOR(), vel = new VECTOR(), forw = new VECTOR(), up = new VECTOR();
            FMODErrorCheck.ERRCHECK(m_eventSystem.get3DListenerAttributes(0, ref pos, ref vel, ref forw, ref up));

            return pos.x;
        }

        /// <summary>
        /// Gets the 3DListener Y position
        /// </summary>
        /// <returns></returns>
        public float Get3DListenerY()
        {
            VECTOR pos = new VECTOR(), vel = new VECTOR(), forw = new VECTOR(), up = new VECTOR();
            FMODErrorCheck.ERRCHECK(m_eventSystem.get3DListenerAttributes(0, ref pos, ref vel, ref forw, ref up));

            return pos.y;
        }

        /// <summary>
        /// Gets the 3DListener Z position
        /// </summary>
        /// <returns></returns>
        public float Get3DListenerZ()
        {
            VECTOR pos = new VECTOR(), vel = new VECTOR(), forw = new VECTOR(), up = new VECTOR();
            FMODErrorCheck.ERRCHECK(m_eventSystem.get3DListenerAttributes(0, ref pos, ref vel, ref forw, ref up));

            return pos.z;
        }

        /// <summary>
        /// Load an event file (.fev) and create EventGroups, SoundGroups, EventCategories and DSP objects.  Also loads FSBs which are layered onto the event system.
        /// </summary>
        /// <param name="FEVFile">File that should be used</param>
        public void LoadEventFile(string FEVFile)
        {
            FMODErrorCheck.ERRCHECK(m_eventSystem.load(FEVFile));
            // The Master category is cached after each load; loading fails if the file has no
            // Master category.
            FMODErrorCheck.ERRCHECK(m_eventSystem.getCategory("Master", ref m_eventCategory));
        }
        public FMODEventGroup GetEventGroup(string name)
        {
            FMOD.EventGroup eventGroup = null;
            // The false argument asks FMOD not to cache event data for the group.
            FMODErrorCheck.ERRCHECK(m_eventSystem.getGroup(name, false, ref eventGroup));
            return new FMODEventGroup(eventGroup);
        }

        /// <summary>
        /// Gets a value indicating whether the current <see cref="FMODEventSystem"/> is using the null driver
        /// </summary>
        public bool IsUsingNullDriver
        {
            get
            {
                return m_system.IsUsingNullDriver;
            }
        }

        /// <summary>
        /// Checks if an EventGroup exists in the loaded event file
        /// </summary>
        /// <param name="name">Name of the Event Group as shown in F#D</param>
        public bool EventGroupExists(string name)
        {
            FMOD.EventGroup eventGroup = null;
            // Any non-OK result means the group is missing, and no exception is thrown.
            return m_eventSystem.getGroup(name, false, ref eventGroup) == FMOD.RESULT.OK;
        }

        /// <summary>
        /// Creates an <see cref="FMODSound"/> object from a file
        /// </summary>
        /// <param name="fileName">File to load</param>
        /// <returns>Instance of the created <see cref="FMODSound"/></returns>
        public FMODSound CreateSoundFromFile(string fileName)
        {
            return m_system.CreateSound(fileName);
        }

        /// <summary>
        /// Gets the driver count on the underlying <see cref="FMODSystem"/>
        /// </summary>
        public int SoundDriverCount { get { return m_system.SoundDriverCount; } }

        /// <summary>
        /// Gets the sound environment speaker setup
        /// </summary>
        public int SoundEnvironmentSpeakerSetup
        {
            get
            {
                return m_system.SoundEnvironmentSpeakerSetup;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the underlying <see cref="FMODSystem"/> has a center speaker available
        /// </summary>
        public bool HasCenterSpeaker
        {
            get
            {
                return m_system.HasCenterSpeaker;
            }
        }

        /// <summary>
        /// Applies an HLS filter on the master channel of the current <see cref="FMODEventSystem"/> 
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="dbLoss"></param>
        public void ApplyHLSEffect(int frequency, int dbLoss)
        {
            m_system.ApplyHLSEffect(frequency, dbLoss);
        }

        /// <summary>
        /// Applies an HLS filter on the master channel of the current <see cref="FMODEventSystem"/>
        /// </summary>
        /// <param name="frequency">Frequency value</param>
        /// <param name="amplitude">Amplitude value</param>
        public void ApplyHLSEffect(int frequency, float amplitude)
        {
            m_system.ApplyHLSEffect(frequency, amplitude);
        }

        /// <summary>
        /// Clears the HLS filters for the current <see cref="FMODEventSystem"/>
        /// </summary>
        public void ClearHLSEffects()
        {
            m_system.ClearHLSEffects();
        }

        /// <summary>
        /// Adds a new DSP echo filter to the master channel
        /// </summary>
        public void AddDSPEcho(float delay, float delayRatio, float maxChannels, float dryMix, float wetMix)
        {
            m_system.AddDSPEcho(delay, delayRatio, maxChannels, dryMix, wetMix);
        }

        /// <summary>
        /// Removes a DSP echo filter from the master channel if it was applied already.
        /// </summary>
        public void RemoveDSPEcho()
        {
            m_system.RemoveDSPEcho();
        }

        /// <summary>
        /// Updates the settings for the existing DSP echo effect.
        /// </summary>
        public void UpdateDSPEcho(float delay, float delayRatio, float maxChannels, float dryMix, float wetMix)
        {
            m_system.UpdateDSPEcho(delay, delayRatio, maxChannels, dryMix, wetMix);
        }
    }
}
