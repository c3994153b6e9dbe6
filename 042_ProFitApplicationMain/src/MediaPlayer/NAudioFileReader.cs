/*
 * Wraps either a WAV reader or an MP3 reader, chosen by file extension, behind one set of members
 * for samples, duration, position, WaveOut setup and frame reads. After construction exactly one
 * of the two reader fields is set, and each member checks which one it is and forwards to it.
 * Dispose releases that reader and nulls both fields, after which the members fall back to zero,
 * null, no-op or an exception.
 */
using NAudio.Wave;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ProFit.Application.Main.MediaPlayer
{
    public class NAudioFileReader : IDisposable
    {
        private WaveFileReader _waveReader;
        private Mp3FileReader _mp3Reader;

        /// <summary>
        /// The extension is lowercased with the invariant culture, so "A.MP3" opens as MP3. Any
        /// other extension, including none, throws.
        /// </summary>
        public NAudioFileReader(string path)
        {
            switch (Path.GetExtension(path).ToLower(CultureInfo.InvariantCulture))
            {
                case ".wav":
                    _waveReader = new WaveFileReader(path);
                    break;
                case ".mp3":
                    _mp3Reader = new Mp3FileReader(path);
                    break;
                default:
                    throw new Exception("Unexpected file type");
            }
        }

        /// <summary>
        /// After Dispose both readers are null, so this throws.
        /// </summary>
        public ISampleProvider GetSampleProvider()
        {
            if (_mp3Reader != null)
            {
                return _mp3Reader.ToSampleProvider();
            }

            if (_waveReader != null)
            {
                return _waveReader.ToSampleProvider();
            }

            throw new Exception("No valid audio reader");
        }

        public double Duration
        {
            get
            {
                // Gives seconds from whichever reader exists, or 0 after disposal; a TotalTime of
                // 1:30 gives 90.0.
                return (_waveReader?.TotalTime ?? _mp3Reader?.TotalTime)?.TotalSeconds ?? 0;
            }
        }
        
        public TimeSpan CurrentTime
        {
            get
            {
                if (_mp3Reader != null)
                {
                    return _mp3Reader.CurrentTime;
                }

                return _waveReader?.CurrentTime ?? TimeSpan.Zero;
            }

            // Seeks whichever reader is set; after disposal it does nothing.
            set
            {
                if (_waveReader != null)
                {
                    _waveReader.CurrentTime = value;
                }

                if (_mp3Reader != null)
                {
                    _mp3Reader.CurrentTime = value;
                }
            }
        }

        /// <summary>
        /// Does nothing when both readers are null.
        /// </summary>
        public void Init(WaveOut waveOut)
        {
            if (_mp3Reader != null)
            {
                waveOut.Init(_mp3Reader);
            }
            else if (_waveReader != null)
            {
                waveOut.Init(_waveReader);
            }
        }

        /// <summary>
        /// The WAV branch reads one sample frame, one float per channel, and casts each value to
        /// int. The MP3 branch returns the raw bytes of the next compressed frame as ints in 0–255.
        /// Each branch returns null at the end of the stream.
        /// </summary>
        public int[] ReadNextFrameData()
        {
            if (_waveReader != null)
            {
                var data = _waveReader.ReadNextSampleFrame();
                return data?.Select(f => (int)f).ToArray();
            }

            if (_mp3Reader != null)
            {
                var data = _mp3Reader.ReadNextFrame();
                return data?.RawData.Select(f => (int)f).ToArray();
            }

            return null;
        }

        private bool _disposedValue;
        /// <summary>
        /// Only the first call does anything. Readers are disposed only when called through
        /// Dispose(), but the fields are cleared either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _mp3Reader?.Dispose();
                    _waveReader?.Dispose();
                }

                _mp3Reader = null;
                _waveReader = null;

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
