/*
 * Exercises the shared sound-environment manager and its FMOD wrapper on files written to
 * temporary folders. A generated one-second WAV is loaded into the media player to check its
 * duration, position clamping, volume and min/max waveform. A text file named as a WAV must be
 * refused with the engine's format error. The event system must be created once and report its
 * null driver once. All tests use the same process-wide manager instance, so state such as the
 * loaded media carries across calls.
 */
using FMODWrapper;
using ProFit.Framework.WaveForm;
using ProFit.Helpers.SoundEnvironments;
using ProFit.Helpers.SoundEnvironments.FMOD;
using Xunit;

namespace ProFit.Tests.SoundEnvironments
{
    public class SoundEnvironmentsTests
    {
        /// <summary>
        /// 8000 samples at this rate make exactly one second, which is why the duration is 1000 ms
        /// and shown as "00:01".
        /// </summary>
        private const int SampleRate = 8000;

        /// <summary>A 16-bit mono WAV file of one second: in each 1280-sample block i the peaks are 1000(i+1) and -500(i+1).</summary>
        private static string WriteSpeechFile(string folder)
        {
            var samples = new short[SampleRate];
            for (int i = 0; i < samples.Length; i++)
            {
                // 8000 / 1280 gives six whole blocks plus 320 samples. Sample 100 of that partial
                // seventh block carries a 7000 peak, so a maximum of 6000 shows the partial block
                // is dropped.
                int block = i / 1280;
                samples[i] = (short)(i % 1280 == 100 ? 1000 * (block + 1) : i % 1280 == 900 ? -500 * (block + 1) : 0);
            }
            var path = Path.Combine(folder, "speech.wav");
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF"u8.ToArray());
                // RIFF size counts everything after this field: the 36 remaining header bytes plus
                // 16000 data bytes.
                writer.Write(36 + samples.Length * 2);
                writer.Write("WAVEfmt "u8.ToArray());
                // Standard PCM fmt chunk: 16-byte chunk, format 1, one channel, sample rate, byte
                // rate 8000 * 2, block align 2, 16 bits per sample.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data"u8.ToArray());
                writer.Write(samples.Length * 2);
                foreach (short sample in samples)
                    writer.Write(sample);
            }
            return path;
        }

        [Fact]
        public void MediaPlayerLoadsASoundFileWithItsDurationAndWaveform()
        {
            var folder = Directory.CreateTempSubdirectory("profit-sound-").FullName;
            string speech = WriteSpeechFile(folder);
            IMediaPlayerSoundEnvironment player = SoundEnvironmentManagerBase.Instance.MediaPlayerSoundEnvironment;

            player.SetCurrentMedia(speech, false);
            player.Volume = 50;
            // A position past the end (5000 ms in a 1000 ms file) is expected to clamp to 999.
            player.CurrentPosition = 5000;
            WFMData waveform = player.GetWaveformDataForFile(speech);

            Assert.True(player.EventOrSoundLoaded);
            Assert.Equal(1000, player.Duration);
            Assert.Equal("00:01", player.DurationString);
            Assert.Equal(999, player.CurrentPosition);
            Assert.Equal(50, player.Volume);
            // Six whole blocks of 2560 bytes; the short rest of the file is left out.
            Assert.Equal(new[] { 1000, 2000, 3000, 4000, 5000, 6000 }, waveform.MaximumData);
            Assert.Equal(new[] { -500, -1000, -1500, -2000, -2500, -3000 }, waveform.MinimumData);
            Assert.Equal((6000, -3000), (waveform.Maximum, waveform.Minimum));
            // A missing file yields waveform data with null peaks rather than an exception.
            Assert.Null(player.GetWaveformDataForFile(Path.Combine(folder, "none.wav")).MaximumData);
            // An empty path unloads the media, so the loaded flag drops.
            player.SetCurrentMedia(string.Empty, false);
            Assert.False(player.EventOrSoundLoaded);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AFileThatIsNoSoundIsRefusedWithTheEnginesReason()
        {
            var folder = Directory.CreateTempSubdirectory("profit-sound-").FullName;
            var notes = Path.Combine(folder, "notes.wav");
            File.WriteAllText(notes, "no sound here");

            // The constructor itself throws, and the message must equal the engine's own text for
            // ERR_FORMAT.
            var error = Assert.Throws<FMODException>(() => new FMODSoundWrapper(notes));

            Assert.Equal(FMOD.Error.String(FMOD.RESULT.ERR_FORMAT), error.Message);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AMachineWithoutSoundDriverIsReportedOnceToTheListener()
        {
            int reports = 0;
            // Counts every null-driver report raised by the shared manager.
            SoundEnvironmentManagerBase.Instance.FMODEventSystem_UsingNullDriver += (sender, e) => reports++;

            var first = SoundEnvironmentManagerBase.Instance.FMODEventSystem;
            // Reading the property twice must return the cached system and must not raise the
            // report again.
            var second = SoundEnvironmentManagerBase.Instance.FMODEventSystem;

            Assert.Same(first, second);
            Assert.True(first.IsUsingNullDriver);
            Assert.Equal(1, reports);
        }
    }
}
