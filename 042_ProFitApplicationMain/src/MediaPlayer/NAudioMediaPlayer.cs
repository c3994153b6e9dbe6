/*
 * Plays one audio file at a time with looping and optional equalization, plays lists of files back
 * to back, and mixes looping background sounds through an equalizer. It also records microphone
 * input to a WAV file while building waveform data as it goes. Playback state lives in
 * _fileReader, _waveOut and _isPlaying. ChangeMedia, reached through MediaPath, opens the reader
 * and equalizer; Play builds the output device; OnPlaybackStopped rewinds and replays unless a
 * PlaybackStopped listener cancels. Mixed sounds share one MixingSampleProvider and equalizer and,
 * together with PlaySequence, are serialised by a one-slot semaphore, while recording runs through
 * WaveIn callbacks.
 */
using PRINOZO.Common.ComponentFramework.Data;
using NAudio.CoreAudioApi;
using NAudio.Extras;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using ProFit.Application.GlobalViews.Dialogs;
using ProFit.Framework.Components;
using ProFit.Framework.WaveForm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace ProFit.Application.Main.MediaPlayer
{
    public class NAudioMediaPlayer : IMediaPlayer, IWfmDataSource
    {
        /// <summary>
        /// In simulator mode ChangeMedia keeps the current _equalizer instead of building one per
        /// file.
        /// </summary>
        private bool isHearingLossSimulator;
        /// <summary>
        /// Passed to every Equalizer this class builds.
        /// </summary>
        private const float MaxDbRange = 130f;
        /// <summary>
        /// Last gains given to ApplyMixEffectGainsInDb, kept so that equalizers built later start
        /// with them.
        /// </summary>
        private float[] _gains;
        private NAudioFileReader _fileReader;
        private readonly NAudioWaveGenerator _waveformGenerator;
        private WaveIn _waveIn;
        private WaveFileWriter _writer;
        private WaveOut _waveOut;
        private bool _isRecording;
        /// <summary>
        /// Accumulated length of recorded audio; Duration and CurrentPosition report it while
        /// recording.
        /// </summary>
        private TimeSpan _recordingTimeSpan;
        private string _mediaPath;
        private int _volume;
        private int _inputLevel;
        private bool _isPlaying;
        /// <summary>
        /// One slot only: serialises mixed-sound changes and PlaySequence, which holds it for the
        /// whole of its background playback.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        private MixingSampleProvider? _mixer;
        private Equalizer? _equalizer;
        /// <summary>
        /// Active mixed sounds, keyed by the exact file name string; while any exist, CanPlay
        /// refuses every file.
        /// </summary>
        private readonly Dictionary<string, MixedSoundFileInfo> _mixedFileInfo;
        private WFMData _waveformData;

        public event EventHandler MediaChanged;
        public event EventHandler RecordingComplete;
        /// <summary>
        /// Raised when the device stops on its own while _isPlaying is set; setting Cancel makes
        /// the player stop instead of replaying the file.
        /// </summary>
        public CancelEventHandler PlaybackStopped;

        public NAudioMediaPlayer(bool isHearingLossSimulator)
        {
            this.isHearingLossSimulator = isHearingLossSimulator;
            _waveformGenerator = new NAudioWaveGenerator();
            _volume = 50;
            _inputLevel = 50;
            _semaphore = new SemaphoreSlim(1);
            _mixedFileInfo = [];
        }

        public string MediaPath
        {
            get => _mediaPath;

            // Only a path that differs when case is ignored reloads the media, so setting the same
            // file again keeps playback going.
            set
            {
                if (!string.Equals(_mediaPath, value, StringComparison.OrdinalIgnoreCase))
                {
                    ChangeMedia(value);
                }
            }
        }

        public int VolumeMin => 0;
        public int VolumeMax => 100;

        public int Volume
        {
            get => _volume;

            set
            {
                // Clamped to 0..100 and applied to the live WaveOut as a fraction: 150 becomes
                // 100, which is 1.0, and 75 becomes 0.75.
                var volume = Math.Min(VolumeMax, Math.Max(VolumeMin, value));

                if (volume != _volume)
                {
                    _volume = volume;

                    if (_waveOut != null)
                    {
                        _waveOut.Volume = ConvertToFloatVolume(volume);
                    }
                }
            }
        }

        private static float ConvertToFloatVolume(int volume) => volume / 100F;

        /// <summary>
        /// While recording, this is the accumulated recorded time; otherwise it is the reader's
        /// length in seconds, or zero with no file open.
        /// </summary>
        public TimeSpan Duration => _isRecording ? _recordingTimeSpan : TimeSpan.FromSeconds(_fileReader?.Duration ?? 0);
        public event EventHandler DurationChanged;
        private void OnDurationChanged() => DurationChanged?.Invoke(this, EventArgs.Empty);

        public TimeSpan CurrentPosition
        {
            get => !_isRecording ? _fileReader?.CurrentTime ?? TimeSpan.Zero : _recordingTimeSpan;

            set
            {
                // Needs an open file; with none, _fileReader is null and this throws.
                _fileReader.CurrentTime = value;
                OnCurrentPositionChanged();
            }
        }
        private void OnCurrentPositionChanged() => CurrentPositionChanged?.Invoke(this, EventArgs.Empty);
        public event EventHandler CurrentPositionChanged;

        public int InputLevelMin => 0;
        public int InputLevelMax => 100;

        public int InputLevel
        {
            get => _inputLevel;

            set
            {
                // The event fires on every set, even when the clamped value is unchanged.
                _inputLevel = Math.Min(InputLevelMax, Math.Max(InputLevelMin, value));
                InputLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler InputLevelChanged;

        /// <summary>
        /// Refuses while any mixed sound is active. Otherwise the file must exist with a .wav or
        /// .mp3 extension in any letter case; with includeContentTest it must also open in
        /// NAudioFileReader.
        /// </summary>
        public bool CanPlay(string path, bool includeContentTest) =>
            !_mixedFileInfo.Any() &&
            File.Exists(path) &&
            ((Path.GetExtension(path) ?? string.Empty).ToLower(CultureInfo.InvariantCulture) == ".wav" ||
            (Path.GetExtension(path) ?? string.Empty).ToLower(CultureInfo.InvariantCulture) == ".mp3") &&
            (!includeContentTest || CanPlayContent(path));

        /// <summary>
        /// Only the opening is tested: the reader is disposed at once, and any exception means
        /// false.
        /// </summary>
        private bool CanPlayContent(string path)
        {
            try
            {
                using var source = new NAudioFileReader(path);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the device and its position, so a later Play resumes from there.
        /// </summary>
        public void Pause()
        {
            _isPlaying = false;
            _waveOut?.Pause();
        }

        /// <summary>
        /// Builds the output lazily: a new WaveOut is made only when none exists and the current
        /// path is still playable; otherwise the existing device resumes.
        /// </summary>
        public void Play()
        {
            if (_waveOut == null && CanPlay(_mediaPath, false))
            {
                _waveOut = new WaveOut();
                // The reader is bound to the device first. When an equalizer exists, the device is
                // then initialised with it, loaded with the latest _gains.
                _fileReader.Init(_waveOut);

                if (_equalizer != null)
                {
                    _equalizer.UpdateGains(_gains);
                    _waveOut.Init(_equalizer);
                }

                _waveOut.PlaybackStopped += OnPlaybackStopped;

                MediaChanged?.Invoke(this, EventArgs.Empty);
            }

            if (_waveOut != null)
            {
                _isPlaying = true;
                _waveOut.Play();
            }
        }

        /// <summary>
        /// Waits for the semaphore on the caller's thread, then plays every file back to back on a
        /// thread-pool thread and returns at once. The semaphore is released only when that
        /// playback ends or fails, so mixed-sound calls block until then.
        /// </summary>
        public void PlaySequence(IEnumerable<string> wavFilePaths)
        {
            _semaphore.Wait();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                AutoResetEvent playbackStopped = new(false);
                WaveOut playbackWaveOut = null;
                var wavProviders = new List<ISampleProvider>();

                void AnonymousPlaybackStopped(object sender, StoppedEventArgs e) => playbackStopped.Set();

                try
                {
                    var maxSampleRate = 0;
                    var sampleRateMismatch = false;

                    // Each reader joins wavProviders as soon as it opens, so the finally block
                    // disposes it even when a later file is missing.
                    foreach (var wavFile in wavFilePaths)
                    {
                        if (!File.Exists(wavFile))
                        {
                            throw new FileNotFoundException("File not found", wavFile);
                        }

                        var wavReader = new AudioFileReader(wavFile);
                        // The first file sets the rate; any other rate marks a mismatch and keeps
                        // the highest. With 44100 Hz and 48000 Hz files, every file is resampled
                        // to 48000 Hz.
                        if (maxSampleRate == 0)
                        {
                            maxSampleRate = wavReader.WaveFormat.SampleRate;
                        }
                        else if (maxSampleRate != wavReader.WaveFormat.SampleRate)
                        {
                            sampleRateMismatch = true;
                            maxSampleRate = Math.Max(maxSampleRate, wavReader.WaveFormat.SampleRate);
                        }

                        wavProviders.Add(wavReader);
                    }

                    ConcatenatingSampleProvider concatenatingProvider;

                    if (sampleRateMismatch)
                    {
                        var resampledProviders = new List<ISampleProvider>();

                        foreach (var wavProvider in wavProviders)
                        {
                            resampledProviders.Add(new WdlResamplingSampleProvider(wavProvider, maxSampleRate));
                        }

                        concatenatingProvider = new ConcatenatingSampleProvider(resampledProviders);
                    }
                    else
                    {
                        concatenatingProvider = new ConcatenatingSampleProvider(wavProviders);
                    }

                    playbackWaveOut = new WaveOut();
                    playbackWaveOut.PlaybackStopped += AnonymousPlaybackStopped;
                    playbackWaveOut.Init(concatenatingProvider);
                    playbackWaveOut.Play();
                    // Blocks this worker thread until the device reports the end of the
                    // concatenated stream.
                    playbackStopped.WaitOne();
                }
                catch (Exception ex)
                {
                    // Failures, a missing file included, are only logged; nothing reaches the
                    // caller.
                    Logger.LogDebugEntry("Error playing WAV file", ex);

                    return;
                }
                finally
                {
                    if (playbackWaveOut != null)
                    {
                        playbackWaveOut.PlaybackStopped -= AnonymousPlaybackStopped;
                        playbackWaveOut.Dispose();
                    }

                    playbackStopped.Dispose();

                    foreach (var wavProvider in wavProviders)
                    {
                        if (wavProvider is IDisposable disposableWavProvider)
                            disposableWavProvider.Dispose();
                    }

                    // Released last, after every device and reader is disposed.
                    _semaphore.Release();
                }
            });
        }

        /// <summary>
        /// One band per frequency with bandwidth 0.8 and a flat gain; the real gains arrive later
        /// through UpdateGains.
        /// </summary>
        private static EqualizerBand[] CreateEqBands(IEnumerable<int> frequencies)
        {
            var bands = new List<EqualizerBand>();

            foreach (var freq in frequencies)
            {
                bands.Add(new EqualizerBand()
                {
                    Frequency = freq,
                    Bandwidth = 0.8f,
                    Gain = 0.0f
                });
            }

            return bands.ToArray();
        }

        /// <summary>
        /// Starts a sound on the shared mixer. The first sound fixes the mixer's wave format, which
        /// every later MixingSampleProvider input must match. It also creates the equalizer over
        /// the mixer with the stored gains.
        /// </summary>
        public void AddMixedSound(string fileName)
        {
            _semaphore.Wait();

            if (!_mixedFileInfo.TryGetValue(fileName, out var mixedSound))
            {
                try
                {
                    mixedSound = new MixedSoundFileInfo(fileName);
                }
                catch
                {
                    // A missing or unreadable sound file must not keep the semaphore taken.
                    _semaphore.Release();
                    throw;
                }

                _mixedFileInfo[fileName] = mixedSound;
            }

            if (_mixer == null)
            {
                _mixer = new MixingSampleProvider(mixedSound.SampleProvider.WaveFormat);
                _equalizer = new Equalizer(_mixer, CreateEqBands(SpectrumDefinition.Audiogram11.Frequencies), MaxDbRange);
                _equalizer.UpdateGains(_gains);
            }

            _mixer.AddMixerInput(mixedSound.SampleProvider);

            // A device is created only when none exists; otherwise the Play below resumes the
            // existing one.
            if (_waveOut == null)
            {
                _waveOut = new WaveOut();
                if (_equalizer != null)
                {
                    _waveOut.Init(_equalizer);
                }
                else
                {
                    _waveOut.Init(_mixer);
                }
            }

            _waveOut.Play();
            _semaphore.Release();
        }

        /// <summary>
        /// Removes one sound. The last one is left to StopPlayingMixedSounds, which is called only
        /// after the release because it waits on the same non-reentrant semaphore. An unknown name
        /// changes nothing.
        /// </summary>
        public void RemoveMixedSound(string fileName)
        {
            var allMixedSoundsStopped = false;
            _semaphore.Wait();
            if (_mixedFileInfo.TryGetValue(fileName, out var mixedSound))
            {
                if (_mixedFileInfo.Count == 1)
                {
                    allMixedSoundsStopped = true;
                }
                else
                {
                    _mixer.RemoveMixerInput(mixedSound.SampleProvider);
                    _mixedFileInfo.Remove(fileName);
                    mixedSound.Dispose();
                }
            }

            _semaphore.Release();
            if (allMixedSoundsStopped)
            {
                StopPlayingMixedSounds();
            }
        }

        /// <summary>
        /// Updates the live equalizer when there is one, and stores the gains for equalizers built
        /// later.
        /// </summary>
        public void ApplyMixEffectGainsInDb(float[] gains)
        {
            _equalizer?.UpdateGains(gains);
            _gains = gains;
        }

        /// <summary>
        /// Tears down the whole mix: stops the device, detaches and disposes each sound, then drops
        /// the device and mixer so the next AddMixedSound rebuilds them. Does nothing when no
        /// device exists.
        /// </summary>
        public void StopPlayingMixedSounds()
        {
            _semaphore.Wait();
            if (_waveOut != null)
            {
                _waveOut.Stop();
                foreach (var sound in _mixedFileInfo.Values)
                {
                    _mixer.RemoveMixerInput(sound.SampleProvider);
                    sound.Dispose();
                }

                _mixedFileInfo.Clear();
                _waveOut.Dispose();
                _waveOut = null;
                _mixer = null;
            }

            _semaphore.Release();
        }

        /// <summary>
        /// While playing, the new reader and device are built before the old device stops. The old
        /// device's handler is detached first, so its stop is not taken for the end of the file.
        /// </summary>
        private void ChangeMedia(string mediaPath)
        {
            if (CanPlay(mediaPath, false))
            {
                _mediaPath = mediaPath;

                if (_isPlaying)
                {
                    var oldFileReader = _fileReader;
                    var oldWaveOut = _waveOut;

                    _fileReader = new NAudioFileReader(_mediaPath);

                    // In simulator mode the existing _equalizer is reused; otherwise each file
                    // gets its own equalizer over its samples with the stored gains.
                    if (!isHearingLossSimulator)
                    {
                        _equalizer = new Equalizer(_fileReader.GetSampleProvider(), CreateEqBands(SpectrumDefinition.Audiogram11.Frequencies), MaxDbRange);
                        _equalizer.UpdateGains(_gains);
                    }

                    _waveOut = new WaveOut();
                    _fileReader.Init(_waveOut);
                    _waveOut.Init(_equalizer);
                    _waveOut.PlaybackStopped += OnPlaybackStopped;

                    MediaChanged?.Invoke(this, EventArgs.Empty);

                    if (oldWaveOut != null)
                    {
                        oldWaveOut.PlaybackStopped -= OnPlaybackStopped;
                        oldWaveOut.Stop();
                        _waveOut.Play();
                        oldWaveOut.Dispose();
                    }
                    else
                    {
                        _waveOut.Play();
                    }

                    oldFileReader?.Dispose();
                }
                else
                {
                    // When not playing, only the reader and equalizer are replaced and any old
                    // device is dropped, so the next Play builds a fresh one.
                    _fileReader = new NAudioFileReader(_mediaPath);
                    if (!isHearingLossSimulator)
                    {
                        _equalizer = new Equalizer(_fileReader.GetSampleProvider(), CreateEqBands(SpectrumDefinition.Audiogram11.Frequencies), MaxDbRange);
                        _equalizer.UpdateGains(_gains);
                    }

                    if (_waveOut != null)
                    {
                        _waveOut.Dispose();
                        _waveOut = null;
                    }
                }

                // The waveform is computed by reading the file itself, apart from the playback
                // reader.
                WaveformData = _waveformGenerator.GetWfmData(mediaPath);
            }
            else
            {
                // An unplayable path tears down playback and clears the waveform; _mediaPath keeps
                // its old value.
                if (_waveOut != null)
                {
                    _waveOut.Dispose();
                    _waveOut = null;
                }

                if (_fileReader != null)
                {
                    _fileReader.Dispose();
                    _fileReader = null;
                }

                WaveformData = default;
            }

            // Raised in every case, so in the playing branch listeners receive it twice.
            MediaChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Acts only while _isPlaying is set. It rewinds to the start and asks the PlaybackStopped
        /// listeners; unless one sets Cancel, the file plays again, so playback loops by default.
        /// </summary>
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (_isPlaying)
            {
                _fileReader.CurrentTime = TimeSpan.Zero;

                var cancelEventArgs = new CancelEventArgs();
                PlaybackStopped?.Invoke(this, cancelEventArgs);

                if (!cancelEventArgs.Cancel)
                {
                    _waveOut.Play();
                }
                else
                {
                    Stop();
                }
            }
        }

        /// <summary>
        /// Playback is torn down only while playing, and _isPlaying is cleared first so
        /// OnPlaybackStopped ignores the device's own stop. Any active recording is also stopped,
        /// and RecordingStopped does its cleanup.
        /// </summary>
        public void Stop()
        {
            if (_isPlaying)
            {
                _isPlaying = false;
                _waveOut?.Stop();
                _waveOut?.Dispose();
                _waveOut = null;

                if (_fileReader != null)
                {
                    _fileReader.CurrentTime = TimeSpan.Zero;
                }

                MediaChanged?.Invoke(this, EventArgs.Empty);
            }

            if (_waveIn != null)
            {
                _waveIn.StopRecording();
            }
        }

        /// <summary>
        /// Checks that the default multimedia capture endpoint exists and is active; any exception
        /// is logged and reported as false.
        /// </summary>
        public bool IsAudioRecordingEnabled()
        {
            using var enumerator = new MMDeviceEnumerator();
            try
            {
                using var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);

                return device != null && device.State == DeviceState.Active;
            }
            catch (Exception ex)
            {
                Logger.LogDebugEntry("Error checking audio recording availability", ex);

                return false;
            }
        }

        /// <summary>
        /// Stops playback first, and starts only when no recording is running. new WaveFormat() is
        /// NAudio's default of 44.1 kHz, 16-bit stereo, which the byte conversion below supports.
        /// </summary>
        public void Record(string path)
        {
            if (_isPlaying)
            {
                Stop();
            }

            if (!_isRecording && _waveIn == null)
            {
                try
                {
                    _waveIn = new WaveIn
                    {
                        WaveFormat = new WaveFormat(),
                    };
                    _writer = new WaveFileWriter(path, _waveIn.WaveFormat);

                    _waveIn.DataAvailable += RecordingDataAvailable;
                    _waveIn.RecordingStopped += RecordingStopped;

                    // Waveform, recorded time and input level restart from zero for each
                    // recording.
                    WaveformData = default;
                    _recordingTimeSpan = TimeSpan.Zero;
                    InputLevel = 0;

                    _waveIn.StartRecording();
                    // Set only after StartRecording succeeds.
                    _isRecording = true;
                }
                catch
                {
                    // On any failure the half-built input and writer are released and the
                    // exception is rethrown, so a later call can try again.
                    if (_waveIn != null)
                    {
                        _waveIn.DataAvailable -= RecordingDataAvailable;
                        _waveIn.RecordingStopped -= RecordingStopped;
                        _waveIn.Dispose();
                        _waveIn = null;
                    }

                    _writer?.Dispose();
                    _writer = null;

                    throw;
                }
            }
        }

        /// <summary>
        /// Called for each captured buffer: appends the bytes to the file, adds the buffer's
        /// duration to the recorded time, then turns the buffer into waveform bins and an input
        /// level.
        /// </summary>
        private void RecordingDataAvailable(object sender, WaveInEventArgs e)
        {
            _writer?.Write(e.Buffer, 0, e.BytesRecorded);
            // Used only to measure how long the bytes last. At 44.1 kHz 16-bit stereo, 176400
            // bytes a second, a 17640-byte buffer adds 0.1 s.
            var waveProvider = new BufferedWaveProvider(_waveIn.WaveFormat);
            waveProvider.AddSamples(e.Buffer, 0, e.BytesRecorded);
            _recordingTimeSpan += waveProvider.BufferedDuration;

            var waveFormat = waveProvider.WaveFormat;

            var newData = CreateWaveformDataFromSamples(e.Buffer, e.BytesRecorded, waveFormat.SampleRate, waveFormat.BitsPerSample);

            // The input level is the buffer's peak-to-peak span as a percentage of positive full
            // scale. For 16-bit, max is 32768, and a span from -8192 to 8192 gives 100 * 16384 /
            // 32768 = 50. Spans above half the full range are clamped to 100 by the setter.
            var max = 1 << (waveFormat.BitsPerSample - 1);
            InputLevel = 100 * (newData.Maximum - newData.Minimum) / max;
            WaveformData = AppendWfmData(WaveformData, newData);

            OnDurationChanged();
            OnCurrentPositionChanged();
        }

        public WFMData WaveformData
        {
            get => _waveformData;

            private set
            {
                _waveformData = value;
                WaveformDataChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler WaveformDataChanged;

        /// <summary>
        /// Decodes signed PCM samples of 16, 24 or 32 bits into ints. Trailing bytes that do not
        /// fill a sample are dropped, and any other width throws.
        /// </summary>
        private static int[] ConvertRecordedBytesToInt(byte[] sampleData, int sampleDataLen, int bitsPerSample)
        {
            var bytesPerSample = bitsPerSample / 8;
            var numSamples = sampleDataLen / bytesPerSample;
            var samples = new int[numSamples];

            for (var i = 0; i < numSamples; i++)
            {
                switch (bitsPerSample)
                {
                    case 16: // 16-bit audio
                        var sample16 = BitConverter.ToInt16(sampleData, i * bytesPerSample);
                        samples[i] = sample16;
                        break;

                    case 24: // 24-bit audio
                        var sample24 = sampleData[i * 3 + 2] << 16 | sampleData[i * 3 + 1] << 8 | sampleData[i * 3];
                        // Bytes 00 00 80 assemble to 0x800000; filling the top byte then gives
                        // -8388608.
                        if ((sample24 & 0x800000) != 0) // Check for negative number (2's complement)
                            sample24 |= unchecked((int)0xFF000000);
                        samples[i] = sample24;
                        break;

                    case 32: // 32-bit audio
                        var sample32 = BitConverter.ToInt32(sampleData, i * bytesPerSample);
                        samples[i] = sample32;
                        break;

                    default:
                        throw new NotSupportedException($"Bits per sample {bitsPerSample} not supported.");
                }
            }

            return samples;
        }

        /// <summary>
        /// Merges a new chunk into the running waveform: the extremes combine and the bins append
        /// in order. When the old data has no bins yet, the new arrays are used as they are.
        /// </summary>
        private static WFMData AppendWfmData(WFMData oldData, WFMData newData) =>
            new()
            {
                Minimum = Math.Min(oldData.Minimum, newData.Minimum),
                Maximum = Math.Max(oldData.Maximum, newData.Maximum),
                MinimumData = oldData.MinimumData is not null ? oldData.MinimumData.Concat(newData.MinimumData).ToArray() : newData.MinimumData,
                MaximumData = oldData.MaximumData is not null ? oldData.MaximumData.Concat(newData.MaximumData).ToArray() : newData.MaximumData
            };

        /// <summary>
        /// Splits the samples into bins of sampleRate / 10 samples, at least one, and records each
        /// bin's minimum and maximum plus the overall extremes. With a divisor of 4410, 10000
        /// samples give bins starting at 0, 4410 and 8820; the last holds 1180 samples.
        /// </summary>
        private static WFMData CreateWaveformDataFromSamples(byte[] sampleData, int sampleDataLen, int sampleRate, int bitsPerSample)
        {
            var sampleDivisor = Math.Max(1, sampleRate / 10); // .1 second samples
            var globalMinimum = int.MaxValue;
            var globalMaximum = int.MinValue;

            var minMaxData = new List<Tuple<int, int>>();
            var samples = ConvertRecordedBytesToInt(sampleData, sampleDataLen, bitsPerSample);
            for (int i = 0; i < samples.Length; i += sampleDivisor)
            {
                var minimum = int.MaxValue;
                var maximum = int.MinValue;

                for (var j = 0; j < sampleDivisor; j++)
                {
                    if (j + i >= samples.Length)
                    {
                        break;
                    }

                    var sample = samples[j + i];

                    if (sample > maximum)
                    {
                        maximum = sample;
                    }

                    if (sample < minimum)
                    {
                        minimum = sample;
                    }
                }

                if (maximum > globalMaximum)
                {
                    globalMaximum = maximum;
                }

                if (minimum < globalMinimum)
                {
                    globalMinimum = minimum;
                }

                minMaxData.Add(new Tuple<int, int>(minimum, maximum));
            }

            var newData = new WFMData()
            {
                Minimum = globalMinimum,
                Maximum = globalMaximum
            };

            newData.MinimumData = new int[minMaxData.Count];
            newData.MaximumData = new int[minMaxData.Count];

            for (var i = 0; i < minMaxData.Count; i++)
            {
                var tuple = minMaxData[i];
                newData.MinimumData[i] = tuple.Item1;
                newData.MaximumData[i] = tuple.Item2;
            }

            return newData;
        }

        /// <summary>
        /// Runs when recording ends: detaches and disposes the input, and flushes and disposes the
        /// writer so the WAV file is finished. Then it clears the flag and notifies listeners.
        /// </summary>
        private void RecordingStopped(object sender, StoppedEventArgs e)
        {
            if (_waveIn != null)
            {
                _waveIn.DataAvailable -= RecordingDataAvailable;
                _waveIn.RecordingStopped -= RecordingStopped;
                _waveIn.Dispose();
                _waveIn = null;
            }

            if (_writer != null)
            {
                _writer.Flush();
                _writer.Dispose();
                _writer = null;
            }

            _isRecording = false;

            RecordingComplete?.Invoke(this, EventArgs.Empty);
            OnDurationChanged();
            OnCurrentPositionChanged();
        }

        /// <summary>
        /// Owns one mixed sound: its file reader wrapped in a LoopStream, exposed as the sample
        /// provider handed to the mixer.
        /// </summary>
        private class MixedSoundFileInfo : IDisposable
        {
            private readonly AudioFileReader _reader;
            private readonly LoopStream _loopStream;

            public MixedSoundFileInfo(string fileName)
            {
                _reader = new AudioFileReader(fileName);
                _loopStream = new LoopStream(_reader);
                SampleProvider = _loopStream.ToSampleProvider();
            }

            public ISampleProvider SampleProvider { get; }

            /// <summary>
            /// Disposes the wrapper before the reader it reads from.
            /// </summary>
            public void Dispose()
            {
                _loopStream.Dispose();
                _reader.Dispose();
            }
        }
    }
}
