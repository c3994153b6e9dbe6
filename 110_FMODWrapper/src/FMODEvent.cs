using System;
using System.Runtime.InteropServices;
using FMOD;
using ProFit.Framework.WaveForm;

namespace FMODWrapper
{
    /// <summary>
    /// Class to wrap Event and Oneshot functionality for FMOD
    /// </summary>
    public class FMODEvent : IFMODPlayable, IDisposable
    {
        /// <summary>
        /// Instance of the underlying <see cref="FMOD.Event"/>
        /// </summary>
        private FMOD.Event m_event;
        private FMODChannel m_channel;

        /// <summary>
        /// Performs necessary cleanup tasks for the object
        /// </summary>
        public void Dispose()
        {

            // The result of stop is ignored here so disposal never throws.
            m_event.stop();

            m_event = null;
        }

        /// <summary>
        /// Cached duration value. -1 if duration hasn't been read yet.
        /// </summary>
        private int m_duration = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="FMODEvent"/> class.
        /// </summary>
        /// <param name="ev">Underlying <see cref="FMOD.Event"/> object.</param>
        public FMODEvent(FMOD.Event ev)
        {
            m_event = ev;
            // Reading the name forces a getInfo call, so an event handle that cannot be queried
            // fails in the constructor.
            string name = this.Name;
        }

        /// <summary>
        /// Initializes the 3D position of the current <see cref="FMODEvent"/>
        /// </summary>
        public void InitializePosition()
        {
            float x = 0;
            float y = 0;
            float z = 0;

            string name = "PositionX";
            // Four bytes hold one float or int property; the same buffer is reused for all three
            // position reads.
            IntPtr ptr = Marshal.AllocHGlobal(4);
            FMODErrorCheck.ERRCHECK(m_event.getProperty(name, ptr, true));
            // AllocHGlobal throws rather than returning zero, so this check does not catch a
            // failed property read; ERRCHECK above does.
            if (ptr != IntPtr.Zero)
            {
                x = (float)Marshal.PtrToStructure(ptr, typeof(float));
            }

            name = "PositionY";
            FMODErrorCheck.ERRCHECK(m_event.getProperty(name, ptr, true));
            if (ptr != IntPtr.Zero)
            {
                y = (float)Marshal.PtrToStructure(ptr, typeof(float));
            }

            name = "PositionZ";
            FMODErrorCheck.ERRCHECK(m_event.getProperty(name, ptr, true));
            if (ptr != IntPtr.Zero)
            {
                z = (float)Marshal.PtrToStructure(ptr, typeof(float));
            }

            // The buffer is leaked if any getProperty call above throws.
            Marshal.FreeHGlobal(ptr);

            this.Set3DAttributes(x, y, z);
        }

        /// <summary>
        /// Initializes the volume of the current <see cref="FMODEvent"/>
        /// </summary>
        public void InitializeVolume()
        {
            int volume = 0;

            string name = "DefaultVolume";
            IntPtr ptr = Marshal.AllocHGlobal(4);
            FMODErrorCheck.ERRCHECK(m_event.getProperty(name, ptr, true));
            if (ptr != IntPtr.Zero)
            {
                volume = (int)Marshal.PtrToStructure(ptr, typeof(int));
            }
            Marshal.FreeHGlobal(ptr);

            // The stored default volume is treated as a percentage, e.g. 75 becomes 0.75.
            this.Volume = volume / 100.0f;
        }

        public void DebugOutputRaw()
        {
        }

        /// <summary>
        /// Starts the current <see cref="FMODEvent"/>
        /// </summary>
        public void Start()
        {
            FMODErrorCheck.ERRCHECK(m_event.start());
        }

        /// <summary>
        /// Stops the current <see cref="FMODEvent"/>
        /// </summary>
        public void Stop()
        {
            // Unpausing first so that a paused event is not left paused after stop.
            this.Paused = false;
            FMODErrorCheck.ERRCHECK(m_event.stop());
            // The cached channel is dropped because FMOD may hand out a different channel on the
            // next start.
            if (m_channel != null)
            {
                m_channel.Dispose();
                m_channel = null;
            }
        }

        /// <summary>
        /// Gets the underlying <see cref="FMODChannel"/> for the current <see cref="FMODEvent"/>
        /// </summary>
        private FMODChannel Channel
        {
            get
            {
                // The channel is looked up lazily and cached until Stop.
                if (m_channel == null)
                {
                    ChannelGroup channelGroup = null;
                    FMODErrorCheck.ERRCHECK(m_event.getChannelGroup(ref channelGroup));

                    FMOD.Channel channel = null;
                    int numChannels = 0;
                    channelGroup.getNumChannels(ref numChannels);
                    // Only the first channel of the event's group is wrapped; events with several
                    // channels are controlled through that one.
                    FMODErrorCheck.ERRCHECK(channelGroup.getChannel(0, ref channel));
                    m_channel = new FMODChannel(channel);
                }
                return m_channel;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current <see cref="FMODEvent"/> is pausede
        /// </summary>
        public bool Paused
        {
            get
            {
                bool isPaused = false;
                FMODErrorCheck.ERRCHECK(m_event.getPaused(ref isPaused));
                return isPaused;
            }
            set
            {
                if (this.Paused != value)
                {
                    FMODErrorCheck.ERRCHECK(m_event.setPaused(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the volume of the current <see cref="FMODEvent"/>
        /// </summary>
        public float Volume
        {
            get
            {
                float volume = 0;
                FMODErrorCheck.ERRCHECK(m_event.getVolume(ref volume));
                return volume;
            }
            set
            {
                if (this.Volume != value)
                {
                    FMODErrorCheck.ERRCHECK(m_event.setVolume(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current <see cref="FMODEvent"/> is muted
        /// </summary>
        public bool Mute
        {
            get
            {
                bool mute = false;
                FMODErrorCheck.ERRCHECK(m_event.getMute(ref mute));
                return mute;
            }
            set
            {
                if (this.Mute != value)
                {
                    FMODErrorCheck.ERRCHECK(m_event.setMute(value));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current <see cref="FMODEvent"/> is playing
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                EVENT_STATE state = FMOD.EVENT_STATE.ERROR;

                FMODErrorCheck.ERRCHECK(m_event.getState(ref state));

                // Playing counts whenever the playing flag is set, whatever other flags accompany it.
                return (state & EVENT_STATE.PLAYING) == EVENT_STATE.PLAYING;
            }
        }

        /// <summary>
        /// Gets the name of the current <see cref="FMODEvent"/>
        /// </summary>
        public string Name
        {
            get
            {
                int index = 0;
                IntPtr ptr = IntPtr.Zero;
                EVENT_INFO info = new EVENT_INFO();

                FMODErrorCheck.ERRCHECK(m_event.getInfo(ref index, ref ptr, ref info));

                // The name pointer belongs to FMOD and is copied into a managed string here.
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public void Set3DAttributes(float x, float y, float z)
        {
            VECTOR pos = new VECTOR();
            // Velocity is always zero, so no doppler is applied to events.
            VECTOR vel = new VECTOR();
            pos.x = x;
            pos.y = y;
            pos.z = z;

            FMODErrorCheck.ERRCHECK(m_event.set3DAttributes(ref pos, ref vel));
        }

        public float Get3Dx()
        {
            VECTOR pos = new VECTOR(), vel = new VECTOR();
            m_event.get3DAttributes(ref pos, ref vel);

            return pos.x;
        }

        public float Get3Dy()
        {
            VECTOR pos = new VECTOR(), vel = new VECTOR();
            m_event.get3DAttributes(ref pos, ref vel);

            return pos.y;
        }

        public float Get3Dz()
        {
            VECTOR pos = new VECTOR(), vel = new VECTOR();
            m_event.get3DAttributes(ref pos, ref vel);

            return pos.z;
        }

        public bool IsOneshot()
        {
            // The boxed int starts as -1 and is pinned so FMOD can write the property value into
            // it.
            GCHandle bHandle = GCHandle.Alloc(-1, GCHandleType.Pinned);
            IntPtr bPtr = bHandle.AddrOfPinnedObject();
            // Property index 35 is read as an int; zero means not a oneshot.
            FMODErrorCheck.ERRCHECK(m_event.getPropertyByIndex(35, bPtr, true));
            if ((int)bHandle.Target == 0)
            {
                bHandle.Free();
                return false;
            }

            bHandle.Free();
            return true;
        }

        public int Duration
        {
            get
            {
                // -1 marks the duration as not yet read; the first read needs a channel, so the
                // event must have one at that time.
                if (m_duration == -1)
                {
                    m_duration = Channel.CurrentSoundLength;
                }

                return m_duration;
            }
        }

        public int Position
        {
            get
            {
                // A stopped event reports 0, but a muted one still asks the channel.
                if (!this.IsPlaying && !Mute)
                {
                    return 0;
                }
                return this.Channel.Position;
            }
            set
            {
                this.Channel.Position = value;
            }
        }

        public WFMData GetWaveformData(string exeFolder)
        {
            return GetWaveformData(exeFolder, string.Empty);
        }

        public WFMData GetWaveformData(string exeFolder, string locale)
        {
            if (locale != string.Empty)
            {
                // With a locale the file is named "<event>.<locale>.wfm" in the EventWaveforms
                // folder, e.g. "Boom.fr.wfm".
                exeFolder = string.Format(@"{0}\EventWaveforms\{1}.{2}.wfm", exeFolder, this.Name, locale);
            }
            else
            {
                exeFolder = string.Format(@"{0}\EventWaveforms\{1}.wfm", exeFolder, this.Name);
            }
            return WaveFormGenerator.ReadWFMData(exeFolder);
        }
    }
}
