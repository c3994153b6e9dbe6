// Stand-in for the FMOD sound engine (native outside code with its C# binding, not served): the members that the
// FMOD wrapper (part 110) calls. An engine is not rebuilt: this one has no output driver and plays nothing.
// Sounds are read for real from WAV files (through NAudio), so their length, format and sample data can be had;
// channels keep the state they are given (paused, volume, mute, position). The event system reads no FMOD
// Designer event data: a loaded event project holds only its Master category and no event groups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_CHANNEL_STOLEN,
        ERR_EVENT_NOTFOUND,
        ERR_FILE_NOTFOUND,
        ERR_FORMAT,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_INVALID_POSITION,
        ERR_OUTPUT_CREATEBUFFER,
    }

    public static class Error
    {
        public static string String(RESULT errcode)
        {
            switch (errcode)
            {
                case RESULT.OK: return "No errors.";
                case RESULT.ERR_CHANNEL_STOLEN: return "The channel was stolen by another sound.";
                case RESULT.ERR_EVENT_NOTFOUND: return "No event or event group of that name is loaded.";
                case RESULT.ERR_FILE_NOTFOUND: return "File not found.";
                case RESULT.ERR_FORMAT: return "Unsupported file or audio format.";
                case RESULT.ERR_INVALID_HANDLE: return "An invalid object handle was used.";
                case RESULT.ERR_INVALID_PARAM: return "An invalid parameter was passed to this function.";
                case RESULT.ERR_INVALID_POSITION: return "The position is outside the sound.";
                case RESULT.ERR_OUTPUT_CREATEBUFFER: return "The output buffer could not be created.";
                default: return "Unknown error.";
            }
        }
    }

    public enum TIMEUNIT { MS, PCM, PCMBYTES }

    public enum SPEAKERMODE { RAW, MONO, STEREO, QUAD, SURROUND, _5POINT1, _7POINT1 }

    public enum OUTPUTTYPE { AUTODETECT, NOSOUND }

    [Flags]
    public enum CAPS { NONE = 0, HARDWARE_EMULATED = 1 }

    [Flags]
    public enum INITFLAGS { NORMAL = 0 }

    [Flags]
    public enum EVENT_INITFLAGS { NORMAL = 0 }

    [Flags]
    public enum MODE { DEFAULT = 0 }

    public enum CHANNELINDEX { FREE = -1 }

    public enum SOUND_TYPE { UNKNOWN, MPEG, WAV }

    public enum SOUND_FORMAT { NONE, PCM8, PCM16, PCM24, PCM32, PCMFLOAT, GCADPCM }

    public enum DSP_TYPE { PARAMEQ, ECHO }

    public enum DSP_PARAMEQ { CENTER, BANDWIDTH, GAIN }

    public enum DSP_ECHO { DELAY, DECAYRATIO, MAXCHANNELS, DRYMIX, WETMIX }

    [Flags]
    public enum EVENT_STATE { READY = 0, LOADING = 1, ERROR = 2, PLAYING = 4, CHANNELSACTIVE = 8 }

    public enum EVENT_MODE { DEFAULT, USERDSP, INFOONLY }

    public enum EVENT_RESOURCE { STREAMS_AND_SAMPLES, SAMPLES }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EVENT_INFO
    {
        public int memoryused;
        public int positionms;
        public int lengthms;
    }

    public class System
    {
        private OUTPUTTYPE _output = OUTPUTTYPE.AUTODETECT;
        private SPEAKERMODE _speakerMode = SPEAKERMODE.STEREO;
        private readonly List<DSP> _dsps = new List<DSP>();

        /// <summary>No output driver here.</summary>
        public RESULT getNumDrivers(ref int numdrivers)
        {
            // Always reports zero drivers, where FMOD counts the sound output devices present.
            numdrivers = 0;
            return RESULT.OK;
        }

        public RESULT getDriverCaps(int id, ref CAPS caps, ref int controlpaneloutputrate, ref SPEAKERMODE controlpanelspeakermode)
        {
            return RESULT.ERR_INVALID_PARAM;
        }

        public RESULT setOutput(OUTPUTTYPE output)
        {
            _output = output;
            return RESULT.OK;
        }

        public RESULT getOutput(ref OUTPUTTYPE output)
        {
            output = _output;
            return RESULT.OK;
        }

        public RESULT setSpeakerMode(SPEAKERMODE speakermode)
        {
            _speakerMode = speakermode;
            return RESULT.OK;
        }

        public RESULT getSpeakerMode(ref SPEAKERMODE speakermode)
        {
            speakermode = _speakerMode;
            return RESULT.OK;
        }

        public RESULT setDSPBufferSize(uint bufferlength, int numbuffers)
        {
            return bufferlength == 0 || numbuffers < 2 ? RESULT.ERR_INVALID_PARAM : RESULT.OK;
        }

        public RESULT set3DSettings(float dopplerscale, float distancefactor, float rolloffscale)
        {
            return distancefactor <= 0 ? RESULT.ERR_INVALID_PARAM : RESULT.OK;
        }

        public RESULT update()
        {
            // Does nothing, where FMOD's update advances the mixer and the playback state.
            return RESULT.OK;
        }

        /// <summary>Reads the whole WAV file into memory (PCM as the file holds it).</summary>
        public RESULT createSound(string name, MODE mode, ref Sound sound)
        {
            // Only WAV files are read and mode is ignored; FMOD also decodes formats such as MP3
            // and Ogg Vorbis and honours mode flags such as streaming.
            if (!File.Exists(name))
                return RESULT.ERR_FILE_NOTFOUND;
            try
            {
                using (var reader = new WaveFileReader(name))
                {
                    var data = new byte[reader.Length];
                    int read = reader.Read(data, 0, data.Length);
                    Array.Resize(ref data, read);
                    sound = new Sound(reader.WaveFormat, data);
                }
                return RESULT.OK;
            }
            catch (Exception e) when (e is FormatException || e is EndOfStreamException)
            {
                return RESULT.ERR_FORMAT;
            }
        }

        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            if (sound == null)
                return RESULT.ERR_INVALID_PARAM;
            // channelid is ignored and a new channel is made on every call, where FMOD picks a
            // free channel and can steal one when all are busy.
            channel = new Channel(sound, paused);
            return RESULT.OK;
        }

        public RESULT createDSPByType(DSP_TYPE type, ref DSP dsp)
        {
            dsp = new DSP(type, this);
            return RESULT.OK;
        }

        /// <summary>Adds the unit to the master output (which processes nothing here).</summary>
        public RESULT addDSP(DSP dsp)
        {
            if (dsp == null || _dsps.Contains(dsp))
                return RESULT.ERR_INVALID_PARAM;
            _dsps.Add(dsp);
            return RESULT.OK;
        }

        internal bool RemoveDSP(DSP dsp) => _dsps.Remove(dsp);
    }

    public class DSP
    {
        private readonly Dictionary<int, float> _parameters = new Dictionary<int, float>();
        private readonly System _system;

        internal DSP(DSP_TYPE type, System system)
        {
            Type = type;
            _system = system;
        }

        internal DSP_TYPE Type { get; }

        public RESULT setParameter(int index, float value)
        {
            // Any index and value are accepted, where FMOD rejects an index that the unit does not
            // have.
            _parameters[index] = value;
            return RESULT.OK;
        }

        public RESULT getParameter(int index, ref float value)
        {
            // A parameter that was never set gives ERR_INVALID_PARAM, where FMOD returns the
            // unit's default value.
            if (!_parameters.TryGetValue(index, out value))
                return RESULT.ERR_INVALID_PARAM;
            return RESULT.OK;
        }

        public RESULT remove()
        {
            return _system.RemoveDSP(this) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT release()
        {
            _system.RemoveDSP(this);
            return RESULT.OK;
        }
    }

    public class Sound
    {
        private readonly WaveFormat _format;
        private byte[] _data;
        private int _readCursor;
        private readonly Dictionary<IntPtr, int> _locked = new Dictionary<IntPtr, int>();

        internal Sound(WaveFormat format, byte[] data)
        {
            _format = format;
            _data = data;
        }

        internal int SampleRate => _format.SampleRate;

        internal int LoopCount { get; private set; }

        public RESULT getLength(ref uint length, TIMEUNIT lengthtype)
        {
            if (_data == null)
                return RESULT.ERR_INVALID_HANDLE;
            length = FromBytes(_data.Length, lengthtype);
            return RESULT.OK;
        }

        internal uint FromBytes(long bytes, TIMEUNIT unit)
        {
            long frames = bytes / _format.BlockAlign;
            switch (unit)
            {
                case TIMEUNIT.PCM: return (uint)frames;
                case TIMEUNIT.PCMBYTES: return (uint)bytes;
                default: return (uint)(frames * 1000 / _format.SampleRate);
            }
        }

        public RESULT getFormat(ref SOUND_TYPE type, ref SOUND_FORMAT format, ref int channels, ref int bits)
        {
            if (_data == null)
                return RESULT.ERR_INVALID_HANDLE;
            type = SOUND_TYPE.WAV;
            bits = _format.BitsPerSample;
            channels = _format.Channels;
            if (_format.Encoding == WaveFormatEncoding.IeeeFloat)
                format = SOUND_FORMAT.PCMFLOAT;
            else
                format = bits == 8 ? SOUND_FORMAT.PCM8 : bits == 16 ? SOUND_FORMAT.PCM16 : bits == 24 ? SOUND_FORMAT.PCM24 : SOUND_FORMAT.PCM32;
            return RESULT.OK;
        }

        public RESULT setLoopPoints(uint loopstart, TIMEUNIT loopstarttype, uint loopend, TIMEUNIT loopendtype)
        {
            uint length = 0;
            getLength(ref length, loopendtype);
            // Only checks the points and stores nothing, and loopstart is compared in
            // loopendtype's unit; FMOD keeps the loop points for playback.
            return loopstart > loopend || loopend > length ? RESULT.ERR_INVALID_PARAM : RESULT.OK;
        }

        public RESULT setLoopCount(int loopcount)
        {
            LoopCount = loopcount;
            return RESULT.OK;
        }

        /// <summary>Reads the next bytes of sample data from the read cursor.</summary>
        public RESULT readData(IntPtr buffer, uint lenbytes, ref uint read)
        {
            if (_data == null)
                return RESULT.ERR_INVALID_HANDLE;
            // At the end of the data this returns OK with read set to 0, where FMOD returns
            // FMOD_ERR_FILE_EOF.
            int count = (int)Math.Min(lenbytes, (uint)(_data.Length - _readCursor));
            Marshal.Copy(_data, _readCursor, buffer, count);
            _readCursor += count;
            read = (uint)count;
            return RESULT.OK;
        }

        /// <summary>Hands out a copy of the sample bytes at offset (the part that exists) until unlock.</summary>
        public RESULT @lock(uint offset, uint length, ref IntPtr ptr1, ref IntPtr ptr2, ref uint len1, ref uint len2)
        {
            if (_data == null)
                return RESULT.ERR_INVALID_HANDLE;
            if (offset >= _data.Length)
                return RESULT.ERR_INVALID_PARAM;
            // A range past the end is cut short and ptr2 is always zero, where FMOD gives the part
            // that wraps past the end of the buffer in ptr2.
            int count = (int)Math.Min(length, (uint)_data.Length - offset);
            ptr1 = Marshal.AllocHGlobal(count);
            Marshal.Copy(_data, (int)offset, ptr1, count);
            _locked[ptr1] = (int)offset;
            len1 = (uint)count;
            ptr2 = IntPtr.Zero;
            len2 = 0;
            return RESULT.OK;
        }

        /// <summary>Writes the locked bytes back and frees them.</summary>
        public RESULT unlock(IntPtr ptr1, IntPtr ptr2, uint len1, uint len2)
        {
            if (!_locked.TryGetValue(ptr1, out int offset))
                return RESULT.ERR_INVALID_PARAM;
            Marshal.Copy(ptr1, _data, offset, (int)len1);
            Marshal.FreeHGlobal(ptr1);
            _locked.Remove(ptr1);
            return RESULT.OK;
        }

        public RESULT release()
        {
            _data = null;
            return RESULT.OK;
        }
    }

    /// <summary>A channel that plays nothing: it keeps its sound, state and position.</summary>
    public class Channel
    {
        private readonly Sound _sound;
        private bool _paused;
        private bool _mute;
        private float _volume = 1.0f;
        private uint _positionMs;

        internal Channel(Sound sound, bool paused)
        {
            _sound = sound;
            _paused = paused;
        }

        /// <summary>
        /// The loop count is ignored, where FMOD applies it to the channel.
        /// </summary>
        public RESULT setLoopCount(int loopcount) => RESULT.OK;

        public RESULT getVolume(ref float volume)
        {
            volume = _volume;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            _volume = Math.Max(0.0f, Math.Min(1.0f, volume));
            return RESULT.OK;
        }

        public RESULT getPaused(ref bool paused)
        {
            paused = _paused;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            _paused = paused;
            return RESULT.OK;
        }

        public RESULT getMute(ref bool mute)
        {
            mute = _mute;
            return RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            _mute = mute;
            return RESULT.OK;
        }

        public RESULT getPosition(ref uint position, TIMEUNIT postype)
        {
            // Only milliseconds are accepted, where FMOD also gives positions in PCM samples and
            // bytes; the position here never moves on its own.
            if (postype != TIMEUNIT.MS)
                return RESULT.ERR_INVALID_PARAM;
            position = _positionMs;
            return RESULT.OK;
        }

        public RESULT setPosition(uint position, TIMEUNIT postype)
        {
            uint length = 0;
            _sound.getLength(ref length, TIMEUNIT.MS);
            if (postype != TIMEUNIT.MS || position > length)
                return RESULT.ERR_INVALID_POSITION;
            _positionMs = position;
            return RESULT.OK;
        }

        public RESULT isPlaying(ref bool isplaying)
        {
            // Always true, where FMOD reports false once the sound has ended or the channel was
            // stopped.
            isplaying = true;
            return RESULT.OK;
        }

        public RESULT getCurrentSound(ref Sound sound)
        {
            sound = _sound;
            return RESULT.OK;
        }

        public RESULT getFrequency(ref float frequency)
        {
            frequency = _sound.SampleRate;
            return RESULT.OK;
        }
    }

    public class ChannelGroup
    {
        public RESULT getNumChannels(ref int numchannels)
        {
            numchannels = 0;
            return RESULT.OK;
        }

        public RESULT getChannel(int index, ref Channel channel) => RESULT.ERR_INVALID_PARAM;
    }

    public static class Event_Factory
    {
        public static RESULT EventSystem_Create(ref EventSystem eventsystem)
        {
            eventsystem = new EventSystem();
            return RESULT.OK;
        }
    }

    public class EventSystem
    {
        private System _system = new System();
        private bool _initialized;
        private string _loaded;
        private VECTOR _position, _velocity, _forward, _up;

        public RESULT getSystemObject(ref System system)
        {
            if (_system == null)
                return RESULT.ERR_INVALID_HANDLE;
            system = _system;
            return RESULT.OK;
        }

        public RESULT init(int maxchannels, INITFLAGS flags, IntPtr extradriverdata, EVENT_INITFLAGS eventflags = EVENT_INITFLAGS.NORMAL)
        {
            if (_system == null)
                return RESULT.ERR_INVALID_HANDLE;
            if (maxchannels < 1)
                return RESULT.ERR_INVALID_PARAM;
            _initialized = true;
            return RESULT.OK;
        }

        public RESULT release()
        {
            _system = null;
            _initialized = false;
            return RESULT.OK;
        }

        public RESULT update() => _initialized ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;

        /// <summary>Takes the event file by name; no event data is read from it.</summary>
        public RESULT load(string name_or_data)
        {
            if (!_initialized)
                return RESULT.ERR_INVALID_HANDLE;
            _loaded = name_or_data;
            return RESULT.OK;
        }

        public RESULT getCategory(string name, ref EventCategory category)
        {
            if (_loaded == null || name != "Master")
                return RESULT.ERR_EVENT_NOTFOUND;
            category = new EventCategory();
            return RESULT.OK;
        }

        public RESULT getGroup(string name, bool cacheevents, ref EventGroup group) => RESULT.ERR_EVENT_NOTFOUND;

        public RESULT set3DListenerAttributes(int listener, ref VECTOR pos, ref VECTOR vel, ref VECTOR forward, ref VECTOR up)
        {
            if (listener != 0)
                return RESULT.ERR_INVALID_PARAM;
            _position = pos;
            _velocity = vel;
            _forward = forward;
            _up = up;
            return RESULT.OK;
        }

        public RESULT get3DListenerAttributes(int listener, ref VECTOR pos, ref VECTOR vel, ref VECTOR forward, ref VECTOR up)
        {
            if (listener != 0)
                return RESULT.ERR_INVALID_PARAM;
            pos = _position;
            vel = _velocity;
            forward = _forward;
            up = _up;
            return RESULT.OK;
        }
    }

    public class EventCategory
    {
    }

    /// <summary>An event group; the stand-in's event projects hold none, so none is ever handed out.</summary>
    public class EventGroup
    {
        public RESULT getEventByIndex(int index, EVENT_MODE mode, ref Event @event) => RESULT.ERR_EVENT_NOTFOUND;

        public RESULT getEvent(string name, EVENT_MODE mode, ref Event @event) => RESULT.ERR_EVENT_NOTFOUND;

        public RESULT getGroupByIndex(int index, bool cacheevents, ref EventGroup group) => RESULT.ERR_EVENT_NOTFOUND;

        public RESULT getNumEvents(ref int numevents)
        {
            numevents = 0;
            return RESULT.OK;
        }

        public RESULT getNumGroups(ref int numgroups)
        {
            numgroups = 0;
            return RESULT.OK;
        }

        public RESULT loadEventData(EVENT_RESOURCE resource, EVENT_MODE mode) => RESULT.OK;
    }

    /// <summary>An event; never handed out by the stand-in (see EventGroup).</summary>
    public class Event
    {
        public RESULT start() => RESULT.ERR_INVALID_HANDLE;

        public RESULT stop() => RESULT.ERR_INVALID_HANDLE;

        public RESULT getProperty(string propertyname, IntPtr value, bool this_instance) => RESULT.ERR_INVALID_HANDLE;

        public RESULT getPropertyByIndex(int propertyindex, IntPtr value, bool this_instance) => RESULT.ERR_INVALID_HANDLE;

        public RESULT getChannelGroup(ref ChannelGroup channelgroup) => RESULT.ERR_INVALID_HANDLE;

        public RESULT getPaused(ref bool paused) => RESULT.ERR_INVALID_HANDLE;

        public RESULT setPaused(bool paused) => RESULT.ERR_INVALID_HANDLE;

        public RESULT getVolume(ref float volume) => RESULT.ERR_INVALID_HANDLE;

        public RESULT setVolume(float volume) => RESULT.ERR_INVALID_HANDLE;

        public RESULT getMute(ref bool mute) => RESULT.ERR_INVALID_HANDLE;

        public RESULT setMute(bool mute) => RESULT.ERR_INVALID_HANDLE;

        public RESULT getState(ref EVENT_STATE state) => RESULT.ERR_INVALID_HANDLE;

        public RESULT getInfo(ref int index, ref IntPtr name, ref EVENT_INFO info) => RESULT.ERR_INVALID_HANDLE;

        public RESULT set3DAttributes(ref VECTOR position, ref VECTOR velocity) => RESULT.ERR_INVALID_HANDLE;

        public RESULT get3DAttributes(ref VECTOR position, ref VECTOR velocity) => RESULT.ERR_INVALID_HANDLE;
    }
}
