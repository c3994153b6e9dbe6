/*
 * Feeds synthetic audio blocks to WaveFormGenerator, writes its waveform data and checksum files
 * and reads them back, and checks that an empty sound file stops LoopStream from looping. File
 * tests work in their own temporary folder and delete it.
 */
using NAudio.Extras;
using NAudio.Utils;
using NAudio.Wave;
using ProFit.Framework.WaveForm;
using Xunit;

namespace ProFit.Tests.WaveForm
{
    public class WaveFormTests
    {
        /// <summary>
        /// One block of WaveBlockSize bytes of 16-bit samples, silent except low at sample 10 and
        /// high at sample 700, so those are the block's extremes.
        /// </summary>
        private static byte[] Block(short low, short high)
        {
            var samples = new short[WaveFormGenerator.WaveBlockSize / 2];
            samples[10] = low;
            samples[700] = high;
            var bytes = new byte[WaveFormGenerator.WaveBlockSize];
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        [Fact]
        public void WaveformOfTheAudioBlocksIsWrittenAndReadBack()
        {
            var generator = new WaveFormGenerator();
            generator.AddNextBlock(Block(-1200, 900));
            generator.AddNextBlock(Block(-300, 2500));
            var folder = Directory.CreateTempSubdirectory("profit-wfm-").FullName;

            // The waveform file takes the media name with a .wfm extension, hence speech.wfm
            // below.
            WaveFormGenerator.WriteWFMData("speech.wav", generator.BuildWFMData(), folder);
            var read = WaveFormGenerator.ReadWFMData(Path.Combine(folder, "speech.wfm"));

            // Per block the maxima are 900 and 2500 and the minima -1200 and -300, so the overall
            // extremes are 2500 and -1200.
            Assert.Equal((2500, -1200), (read.Maximum, read.Minimum));
            Assert.Equal(new[] { 900, 2500 }, read.MaximumData);
            Assert.Equal(new[] { -1200, -300 }, read.MinimumData);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ChecksumFileMatchesTheMediaItWasMadeFromAndAMissingOneNever()
        {
            var folder = Directory.CreateTempSubdirectory("profit-wfm-").FullName;
            var media = Path.Combine(folder, "speech.wav");
            File.WriteAllBytes(media, new byte[] { 1, 2, 3 });

            string written = WaveFormGenerator.CreateCheckSumFile(media, Path.Combine(folder, "speech.md5"));

            Assert.Equal(WaveFormGenerator.GetCheckSum(media), WaveFormGenerator.ReadMD5File(Path.Combine(folder, "speech.md5")));
            Assert.Equal("5289df737df57326fcdd22597afb1fac", written);
            // Missing files raise no error: the checksum reads empty and the waveform has no
            // maximum array.
            Assert.Equal(string.Empty, WaveFormGenerator.ReadMD5File(Path.Combine(folder, "none.md5")));
            Assert.Null(WaveFormGenerator.ReadWFMData(Path.Combine(folder, "none.wfm")).MaximumData);
            Directory.Delete(folder, true);
        }

        // The hearing-loss simulator loops its sound files (LoopStream): a file holding no samples gives no data
        // instead of looping for ever.
        [Fact]
        public void LoopingAnEmptySoundFileReadsNothing()
        {
            var stream = new MemoryStream();
            // IgnoreDisposeStream keeps the MemoryStream open after the writer writes its header
            // on dispose, so it can be rewound.
            using (new WaveFileWriter(new IgnoreDisposeStream(stream), new NAudio.Wave.WaveFormat(8000, 16, 1))) { }
            stream.Position = 0;
            using var loop = new LoopStream(new WaveFileReader(stream));

            // Reading on a task lets an endless loop fail the wait instead of blocking the test.
            var read = Task.Run(() => loop.Read(new byte[1600], 0, 1600));

            Assert.True(read.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(0, read.Result);
        }
    }
}
