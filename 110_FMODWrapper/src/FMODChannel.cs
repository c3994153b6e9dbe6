using FMOD;

namespace FMODWrapper
{
    /// <summary>
    /// Wrapper for an FMOD::Channel
    /// </summary>
    public class FMODChannel
    {
        private FMOD.Channel m_channel;
        private Enums.LoopingBehavior m_loopingBehavior = Enums.LoopingBehavior.LOOP_FOREVER;

        /// <summary>
        /// Initializes a new instance of the <see cref="FMODChannel"/> class
        /// </summary>
        /// <param name="channel">Underlying <see cref="FMOD.Channel"/></param>
        public FMODChannel(FMOD.Channel channel)
        {
            m_channel = channel;
        }

        /// <summary>
        /// Performs necessary cleanup tasks for the object
        /// </summary>
        public void Dispose()
        {
            m_channel = null;
        }

        /// <summary>
        /// Sets the looping behavior for this <see cref="FMODChannel"/>
        /// </summary>
        /// <param name="loopingBehavior">Desired looping behavior</param>
        public void SetLoopingBehavior(Enums.LoopingBehavior loopingBehavior)
        {
            // The enum value is passed straight through as the FMOD loop count, so its numeric
            // values must match FMOD's meaning of a loop count.
            FMODErrorCheck.ERRCHECK(m_channel.setLoopCount((int)loopingBehavior));
        }

        /// <summary>
        /// Gets or sets the volume of the current <see cref="FMODChannel"/>
        /// </summary>
        public float Volume
        {
            get
            {
                float volume = 0;
                FMODErrorCheck.ERRCHECK(m_channel.getVolume(ref volume));
                return volume;
            }
            set
            {
                // Setting the same volume again is skipped; the comparison costs one getVolume
                // call on every set.
                if (value != this.Volume)
                {
                    FMODErrorCheck.ERRCHECK(m_channel.setVolume(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the current <see cref="FMODChannel"/> is paused
        /// </summary>
        public bool Paused
        {
            get
            {
                bool pause = false;
                FMODErrorCheck.ERRCHECK(m_channel.getPaused(ref pause));
                return pause;
            }
            set 
            {
                FMODErrorCheck.ERRCHECK(m_channel.setPaused(value));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current <see cref="FMODChannel"/> is muted
        /// </summary>
        public bool Mute
        {
            get
            {
                bool mute = false;
                FMODErrorCheck.ERRCHECK(m_channel.getMute(ref mute));
                return mute;
            }
            set
            {
                FMODErrorCheck.ERRCHECK(m_channel.setMute(value));
            }
        }

        /// <summary>
        /// Stops the current <see cref="FMODChannel"/>
        /// </summary>
        public void Stop()
        {
            // Stopping is done as pause plus rewind rather than a real stop, so the channel stays
            // alive and can be resumed from the start.
            FMODErrorCheck.ERRCHECK(m_channel.setPaused(true));
            // Resets playback to 0 ms so the next unpause starts from the beginning.
            FMODErrorCheck.ERRCHECK(m_channel.setPosition(0, TIMEUNIT.MS));
        }

        /// <summary>
        /// Gets or sets the position of the current <see cref="FMODChannel"/>
        /// </summary>
        public int Position
        {
            get
            {
                uint position = 0;
                FMODErrorCheck.ERRCHECK(m_channel.getPosition(ref position, TIMEUNIT.MS));
                // FMOD reports milliseconds as unsigned; values above int.MaxValue would wrap to
                // negative here.
                return (int)position;
            }
            set
            {
                // A negative value wraps to a large unsigned position, so callers must pass 0 or
                // more.
                uint position = (uint)value;
                FMODErrorCheck.ERRCHECK(m_channel.setPosition(position, TIMEUNIT.MS));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current <see cref="FMODChannel"/> is playing
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                bool isPlaying = false;

                FMODErrorCheck.ERRCHECK(m_channel.isPlaying(ref isPlaying));

                return isPlaying;
            }
        }

        /// <summary>
        /// Gets the length of the current <see cref="FMODChannel"/>'s current sound
        /// </summary>
        public int CurrentSoundLength
        {
            get
            {
                Sound currentSound = null;
                // Throws if the channel has no current sound, and the length lookup below assumes
                // one was returned.
                FMODErrorCheck.ERRCHECK(m_channel.getCurrentSound(ref currentSound));

                uint length = 0;
                FMODErrorCheck.ERRCHECK(currentSound.getLength(ref length, TIMEUNIT.MS));
                return (int)length;
            }
        }

        /// <summary>
        /// Checks whether the current <see cref="FMODChannel"/> is still valid
        /// </summary>
        /// <returns>True if valid</returns>
        public bool IsValid
        {
            // Only a stolen channel counts as invalid; any other error from getFrequency still
            // reports the channel as valid.
            get
            {
                float frequency = 0;
                // getFrequency is used only as a cheap probe and its result value is ignored.
                RESULT result = m_channel.getFrequency(ref frequency);
                return result != RESULT.ERR_CHANNEL_STOLEN;
            }
        }
    }
}
