using System;
using System.Collections.Generic;
using FMOD;

namespace FMODWrapper
{
    /// <summary>
    /// Wrapper for an FMOD::System: output driver and speaker setup, sounds and the DSP effects on the master channel
    /// </summary>
    public class FMODSystem
    {
        /// <summary>
        /// Bandwidth, in octaves, of each hearing loss simulation filter
        /// </summary>
        private const float HLS_BANDWIDTH = 1.0f;

        private FMOD.System m_system;
        private readonly Dictionary<int, DSP> m_hlsFilters = new Dictionary<int, DSP>();
        private DSP m_echo;

        /// <summary>
        /// Initializes a new instance of the <see cref="FMODSystem"/> class
        /// </summary>
        /// <param name="system">Underlying <see cref="FMOD.System"/></param>
        public FMODSystem(FMOD.System system)
        {
            m_system = system;
        }

        /// <summary>
        /// Releases the DSP effects and the reference to the system (the event system releases the system itself)
        /// </summary>
        public void Dispose()
        {
            ClearHLSEffects();
            RemoveDSPEcho();
            m_system = null;
        }

        /// <summary>
        /// Gets the number of sound drivers
        /// </summary>
        public int SoundDriverCount
        {
            get
            {
                int numDrivers = 0;
                FMODErrorCheck.ERRCHECK(m_system.getNumDrivers(ref numDrivers));
                return numDrivers;
            }
        }

        /// <summary>
        /// Sends the output to the null driver (no sound)
        /// </summary>
        public void SetNullDriver()
        {
            FMODErrorCheck.ERRCHECK(m_system.setOutput(OUTPUTTYPE.NOSOUND));
        }

        /// <summary>
        /// Gets a value indicating whether the output goes to the null driver
        /// </summary>
        public bool IsUsingNullDriver
        {
            get
            {
                OUTPUTTYPE output = OUTPUTTYPE.AUTODETECT;
                FMODErrorCheck.ERRCHECK(m_system.getOutput(ref output));
                return output == OUTPUTTYPE.NOSOUND;
            }
        }

        /// <summary>
        /// Gets or sets the speaker mode (set before init)
        /// </summary>
        public SPEAKERMODE SpeakerMode
        {
            get
            {
                SPEAKERMODE speakerMode = SPEAKERMODE.STEREO;
                FMODErrorCheck.ERRCHECK(m_system.getSpeakerMode(ref speakerMode));
                return speakerMode;
            }
            set
            {
                FMODErrorCheck.ERRCHECK(m_system.setSpeakerMode(value));
            }
        }

        /// <summary>
        /// Gets the speaker mode the first driver is set up for
        /// </summary>
        public SPEAKERMODE MaxSpeakerMode
        {
            get
            {
                CAPS caps = CAPS.NONE;
                int outputRate = 0;
                SPEAKERMODE speakerMode = SPEAKERMODE.STEREO;
                FMODErrorCheck.ERRCHECK(m_system.getDriverCaps(0, ref caps, ref outputRate, ref speakerMode));
                return speakerMode;
            }
        }

        /// <summary>
        /// Sets the DSP buffer (set before init)
        /// </summary>
        public void SetBuffer()
        {
            FMODErrorCheck.ERRCHECK(m_system.setDSPBufferSize(1024, 4));
        }

        /// <summary>
        /// Gives an emulated driver (no hardware acceleration) a longer DSP buffer, so that it does not stutter
        /// </summary>
        public void CheckDriver()
        {
            CAPS caps = CAPS.NONE;
            int outputRate = 0;
            SPEAKERMODE speakerMode = SPEAKERMODE.STEREO;
            FMODErrorCheck.ERRCHECK(m_system.getDriverCaps(0, ref caps, ref outputRate, ref speakerMode));
            if ((caps & CAPS.HARDWARE_EMULATED) == CAPS.HARDWARE_EMULATED)
            {
                FMODErrorCheck.ERRCHECK(m_system.setDSPBufferSize(1024, 10));
            }
        }

        /// <summary>
        /// Sets the doppler, distance and rolloff scales of 3D sound
        /// </summary>
        public void set3DSettings(float dopplerScale, float distanceFactor, float rolloffScale)
        {
            FMODErrorCheck.ERRCHECK(m_system.set3DSettings(dopplerScale, distanceFactor, rolloffScale));
        }

        /// <summary>
        /// Updates the system
        /// </summary>
        public void Update()
        {
            FMODErrorCheck.ERRCHECK(m_system.update());
        }

        /// <summary>
        /// Creates an <see cref="FMODSound"/> from a file
        /// </summary>
        public FMODSound CreateSound(string fileName)
        {
            Sound sound = null;
            FMODErrorCheck.ERRCHECK(m_system.createSound(fileName, MODE.DEFAULT, ref sound));
            return new FMODSound(sound, this);
        }

        /// <summary>
        /// Plays a sound on a free channel
        /// </summary>
        public FMODChannel PlaySound(Sound sound, bool paused)
        {
            FMOD.Channel channel = null;
            FMODErrorCheck.ERRCHECK(m_system.playSound(CHANNELINDEX.FREE, sound, paused, ref channel));
            return new FMODChannel(channel);
        }

        /// <summary>
        /// Gets the number of speakers of the speaker mode
        /// </summary>
        public int SoundEnvironmentSpeakerSetup
        {
            get
            {
                switch (SpeakerMode)
                {
                    case SPEAKERMODE.MONO: return 1;
                    case SPEAKERMODE.QUAD: return 4;
                    case SPEAKERMODE.SURROUND: return 5;
                    case SPEAKERMODE._5POINT1: return 6;
                    case SPEAKERMODE._7POINT1: return 8;
                    default: return 2;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the speaker mode has a center speaker
        /// </summary>
        public bool HasCenterSpeaker
        {
            get
            {
                SPEAKERMODE speakerMode = SpeakerMode;
                return speakerMode == SPEAKERMODE.SURROUND || speakerMode == SPEAKERMODE._5POINT1 || speakerMode == SPEAKERMODE._7POINT1;
            }
        }

        /// <summary>
        /// Applies an HLS filter losing dbLoss dB around the frequency
        /// </summary>
        public void ApplyHLSEffect(int frequency, int dbLoss)
        {
            ApplyHLSEffect(frequency, (float)Math.Pow(10.0, -dbLoss / 20.0));
        }

        /// <summary>
        /// Applies an HLS filter with the gain (amplitude, 1 unchanged) around the frequency; a frequency has one filter
        /// </summary>
        public void ApplyHLSEffect(int frequency, float amplitude)
        {
            if (!m_hlsFilters.TryGetValue(frequency, out DSP filter))
            {
                FMODErrorCheck.ERRCHECK(m_system.createDSPByType(DSP_TYPE.PARAMEQ, ref filter));
                FMODErrorCheck.ERRCHECK(filter.setParameter((int)DSP_PARAMEQ.CENTER, frequency));
                FMODErrorCheck.ERRCHECK(filter.setParameter((int)DSP_PARAMEQ.BANDWIDTH, HLS_BANDWIDTH));
                FMODErrorCheck.ERRCHECK(m_system.addDSP(filter));
                m_hlsFilters.Add(frequency, filter);
            }
            FMODErrorCheck.ERRCHECK(filter.setParameter((int)DSP_PARAMEQ.GAIN, amplitude));
        }

        /// <summary>
        /// Removes all HLS filters
        /// </summary>
        public void ClearHLSEffects()
        {
            foreach (DSP filter in m_hlsFilters.Values)
            {
                FMODErrorCheck.ERRCHECK(filter.remove());
                FMODErrorCheck.ERRCHECK(filter.release());
            }
            m_hlsFilters.Clear();
        }

        /// <summary>
        /// Adds an echo to the master channel (replacing one added before)
        /// </summary>
        public void AddDSPEcho(float delay, float delayRatio, float maxChannels, float dryMix, float wetMix)
        {
            RemoveDSPEcho();
            DSP echo = null;
            FMODErrorCheck.ERRCHECK(m_system.createDSPByType(DSP_TYPE.ECHO, ref echo));
            m_echo = echo;
            UpdateDSPEcho(delay, delayRatio, maxChannels, dryMix, wetMix);
            FMODErrorCheck.ERRCHECK(m_system.addDSP(m_echo));
        }

        /// <summary>
        /// Removes the echo if it was added
        /// </summary>
        public void RemoveDSPEcho()
        {
            if (m_echo == null)
            {
                return;
            }
            FMODErrorCheck.ERRCHECK(m_echo.remove());
            FMODErrorCheck.ERRCHECK(m_echo.release());
            m_echo = null;
        }

        /// <summary>
        /// Sets the echo's settings if it was added
        /// </summary>
        public void UpdateDSPEcho(float delay, float delayRatio, float maxChannels, float dryMix, float wetMix)
        {
            if (m_echo == null)
            {
                return;
            }
            FMODErrorCheck.ERRCHECK(m_echo.setParameter((int)DSP_ECHO.DELAY, delay));
            FMODErrorCheck.ERRCHECK(m_echo.setParameter((int)DSP_ECHO.DECAYRATIO, delayRatio));
            FMODErrorCheck.ERRCHECK(m_echo.setParameter((int)DSP_ECHO.MAXCHANNELS, maxChannels));
            FMODErrorCheck.ERRCHECK(m_echo.setParameter((int)DSP_ECHO.DRYMIX, dryMix));
            FMODErrorCheck.ERRCHECK(m_echo.setParameter((int)DSP_ECHO.WETMIX, wetMix));
        }
    }
}
