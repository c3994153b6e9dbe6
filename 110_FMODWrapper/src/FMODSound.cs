using System;
using System.Runtime.InteropServices;
using FMOD;
using ProFit.Framework.WaveForm;

namespace FMODWrapper
{
    /// <summary>
    /// Class to wrap a sound being played through FMOD.
    /// </summary>
    public class FMODSound : IFMODPlayable, IDisposable
    {
        private FMOD.Sound m_sound;
        private FMODSystem m_system;
        private FMODChannel m_channel;
        private Enums.LoopingBehavior m_loopingBehavior = Enums.LoopingBehavior.LOOP_FOREVER;

        /// <summary>
        /// Initializes a new instance of the <see cref="FMODSound"/> class.
        /// </summary>
        /// <param name="sound">Underlying <see cref="FMOD.Sound"/></param>
        /// <param name="system">Underlying <see cref="FMODSystem"/></param>
        public FMODSound(FMOD.Sound sound, FMODSystem system)
        {
            m_sound = sound;
            m_system = system;

            // Looping is set before the paused channel is created, so the loop points are in place
            // when playback starts.
            this.SetLoopingBehavior(Enums.LoopingBehavior.LOOP_FOREVER);
            // Creates a paused channel at once, so Volume, Mute and Position work before Start.
            LoadAudioFile();
        }

        /// <summary>
        /// Gets or sets the volume of the current <see cref="FMODSound"/>
        /// </summary>
        public float Volume
        {
            get
            {
                // Reads through the current channel, which Start replaces.
                return m_channel.Volume;
            }
            set
            {
                m_channel.Volume = value;
            }
        }
        /// <summary>
        /// Loads the given audio file
        /// </summary>
        private void LoadAudioFile()
        {
            // Starts the sound paused so it is ready without being heard.
            m_channel = m_system.PlaySound(m_sound, true);
            m_channel.SetLoopingBehavior(m_loopingBehavior);
        }

        /// <summary>
        /// Sets the looping behavior of the current <see cref="FMODSound"/>
        /// </summary>
        /// <param name="behavior">Desired looping behaviour</param>
        private void SetLoopingBehavior(Enums.LoopingBehavior behavior)
        {

            m_loopingBehavior = behavior;

            // Looping doesn't work very well for continuous (.fsb) audio 
            // because it doesn't know how to encode for a loop point when
            // the file is being encoded, so let's set it ourselves
            if (m_loopingBehavior == Enums.LoopingBehavior.LOOP_FOREVER)
            {
                uint loopStart = 0;
                uint loopEnd = 0;
                // The loop end is the last PCM sample, so the loop covers the whole
                // sound.
                FMODErrorCheck.ERRCHECK(m_sound.getLength(ref loopEnd, TIMEUNIT.PCM));
                FMODErrorCheck.ERRCHECK(m_sound.setLoopPoints(loopStart, TIMEUNIT.PCM, loopEnd - 1, TIMEUNIT.PCM));
                // The enum value is used as FMOD's loop count.
                FMODErrorCheck.ERRCHECK(m_sound.setLoopCount((int)m_loopingBehavior));
                return;
            }
            else if (m_loopingBehavior == Enums.LoopingBehavior.PLAY_ONCE)
            {
                // Only the loop count changes here; loop points are left as they were.
                FMODErrorCheck.ERRCHECK(m_sound.setLoopCount((int)m_loopingBehavior));
                return;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current <see cref="FMODSound"/> is playing
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return m_channel.IsPlaying;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current <see cref="FMODSound"/> is muted
        /// </summary>
        public bool Mute
        {
            get
            {
                return m_channel.Mute;
            }
            set
            {
                m_channel.Mute = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current <see cref="FMODSound"/> is paused
        /// </summary>
        public bool Paused
        {
            get
            {
                return m_channel.Paused;
            }
            set
            {
                m_channel.Paused = value;
            }
        }

        /// <summary>
        /// Starts the current <see cref="FMODSound"/>
        /// </summary>
        public void Start()
        {
            // Start unpauses the prepared channel, so settings made before Start are kept.
            m_channel.Paused = false;
        }

        /// <summary>
        /// Stops the current <see cref="FMODSound"/>
        /// </summary>
        public void Stop()
        {
            // Unpausing before Stop has no lasting effect, since Stop pauses the channel and
            // rewinds it to 0.
            Paused = false;
            m_channel.Stop();
        }

        /// <summary>
        /// Gets the duration (in milliseconds) of the current <see cref="FMODSound"/>
        /// </summary>
        public int Duration
        {
            get
            {
                uint length = 0;
                FMODErrorCheck.ERRCHECK(m_sound.getLength(ref length, TIMEUNIT.MS));
                return (int)length;
            }
        }

        /// <summary>
        /// Gets or sets the playback position of the current <see cref="FMODSound"/>
        /// </summary>
        public int Position
        {
            get
            {
                return m_channel.Position;
            }
            set
            {
                m_channel.Position = value;
            }
        }

        /// <summary>
        /// Sets the 3D position of the current <see cref="FMODSound"/>. Unimplemented. Does nothing.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public void Set3DAttributes(float x, float y, float z)
        {
            return;
        }

        /// <summary>
        /// Performs necessary cleanup tasks for the object
        /// </summary>
        public void Dispose()
        {
            // The sound itself is not released here; only references are dropped.
            if (m_channel != null)
            {
                m_channel.Dispose();
                m_channel = null;
            }
            m_system = null;
            m_sound = null;
        }

        /// <summary>
        /// Reads a byte stream off the current <see cref="FMODSound"/>
        /// </summary>
        /// <param name="size">Number of bytes to read</param>
        /// <returns>Byte stream as an array</returns>
        public byte[] ReadData(int size)
        {
            IntPtr ptr = Marshal.AllocHGlobal(size);
            byte[] bytes = new byte[size];
            uint read = 0;

            // readData reads from the current read cursor, so repeated calls return successive
            // data.
            FMODErrorCheck.ERRCHECK(m_sound.readData(ptr, (uint)size, ref read));

            // A short read returns null, so the final partial block at the end of the sound is
            // dropped.
            if (read < size)
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
                return null;
            }
            // Sound is ready
            Marshal.Copy(ptr, bytes, 0, size);
            if (ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        private byte[] ReadData(int offset, int size)
        {
            IntPtr data1 = IntPtr.Zero;
            IntPtr data2 = IntPtr.Zero;
            byte[] bytes = new byte[size];
            uint len1 = 0;
            uint len2 = 0;

            // The lock result is not checked; a failed lock leaves len1 at 0 and returns null
            // below.
            m_sound.@lock((uint)offset, (uint)size, ref data1, ref data2, ref len1, ref len2);

            // Returns null once fewer than size bytes are available, which ends the waveform loop,
            // so a trailing partial block is skipped.
            if (len1 < size)
            {
                m_sound.unlock(data1, data2, len1, len2);
                return null;
            }
            // Sound is ready
            Marshal.Copy(data1, bytes, 0, size);
            // Only the first locked region is copied; data2 is ignored because len1 already covers
            // size.
            FMODErrorCheck.ERRCHECK(m_sound.unlock(data1, data2, len1, len2));

            return bytes;
        }
        /// <summary>
        /// Gets the number of channels for the current <see cref="FMODSound"/>
        /// </summary>
        public int Channels
        {
            get
            {
                // These starting values are only placeholders that getFormat overwrites.
                SOUND_TYPE type = FMOD.SOUND_TYPE.MPEG;
                SOUND_FORMAT format = FMOD.SOUND_FORMAT.GCADPCM;

                int channels = 0;
                int bitsPerSample = 0;
                FMODErrorCheck.ERRCHECK(m_sound.getFormat(ref type, ref format, ref channels, ref bitsPerSample));
                return channels;
            }
        }

        /// <summary>
        /// Gets the number of bits per sample for the current <see cref="FMODSound"/>
        /// </summary>
        public int BitsPerSample
        {
            get
            {
                SOUND_TYPE type = FMOD.SOUND_TYPE.MPEG;
                SOUND_FORMAT format = FMOD.SOUND_FORMAT.GCADPCM;
                int channels = 0;
                int bitsPerSample = 0;
                FMODErrorCheck.ERRCHECK(m_sound.getFormat(ref type, ref format, ref channels, ref bitsPerSample));
                return bitsPerSample;
            }
        }

        /// <summary>
        /// Gets the number of bytes per sample for the current <see cref="FMODSound"/>
        /// </summary>
        public int BytesPerSample
        {
            get
            {
                // Integer division, so 16 bits gives 2 bytes and 24 bits gives 3.
                return this.BitsPerSample / 8;
            }
        }

        /// <summary>
        /// Gets the name of the current <see cref="FMODSound"/>
        /// </summary>
        public string Name
        {
            get
            {
                return "tempName";
            }
        }

        /// <summary>
        /// Gets the waveform data as a binary array
        /// </summary>
        public WFMData GetWaveformData(string exeFolder)
        {
            int blockSize = 0;
            int readOffset = 0;
            WaveFormGenerator wfGenrator;

            blockSize = WaveFormGenerator.WaveBlockSize;
            wfGenrator = new WaveFormGenerator();
            // Blocks are read in WaveBlockSize steps from offset 0 until a block comes back short.
            byte[] bytes = ReadData(readOffset, blockSize);

            readOffset += blockSize;
            while (bytes != null)
            {
                wfGenrator.AddNextBlock(bytes);
                bytes = ReadData(readOffset, blockSize);
                readOffset += blockSize;
            }
            return wfGenrator.BuildWFMData();
        }

        /// <summary>
        /// Gets the waveform data as a binary array
        /// </summary>
        public WFMData GetWaveformData(string exeFolder, string locale)
        {
            // The locale is ignored, because loose sounds are read directly rather than from a
            // stored waveform file.
            return GetWaveformData(exeFolder);
        }
    }
}
