/*
 * Builds waveform display data from a .wav or .mp3 file. It reads the audio in tenth-of-a-second
 * blocks and keeps each block's minimum and maximum as scaled integers, plus the overall extremes.
 * GetWfmData checks the path and extension, and CreateWaveFormFromFile does the reading.
 */
using NAudio.Wave;
using ProFit.Application.GlobalViews.Dialogs;
using ProFit.Framework.WaveForm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace ProFit.Application.Main.MediaPlayer
{
    public class NAudioWaveGenerator : IWaveFormGenerator
    {
        /// <summary>
        /// A null, empty or missing path gives empty data with zero extremes instead of an error;
        /// an existing file with any other extension throws.
        /// </summary>
        public WFMData GetWfmData(string soundFilePath)
        {
            if (string.IsNullOrEmpty(soundFilePath) || !File.Exists(soundFilePath))
            {
                return new WFMData() { Minimum = 0, Maximum = 0, MinimumData = new int[0], MaximumData = new int[0] };
            }

            var fileExtension = Path.GetExtension(soundFilePath).ToLower(CultureInfo.InvariantCulture);

            if (fileExtension == ".wav" || fileExtension == ".mp3")
            {
                return CreateWaveFormFromFile(soundFilePath);
            }
            else
            {
                throw new Exception("Unexpected file type");
            }
        }

        private WFMData CreateWaveFormFromFile(string waveFilePath)
        {
            WFMData wfmData = new() { };

            var minMaxData = new List<Tuple<int, int>>();
            var globalMinimum = int.MaxValue;
            var globalMaximum = int.MinValue;

            using (var audioFileReader = new AudioFileReader(waveFilePath))
            {
                // The buffer holds a tenth of a second of samples for every channel, so each bin
                // covers a tenth of a second whatever the channel count.
                float[] sampleData = new float[Math.Max(1, audioFileReader.WaveFormat.SampleRate / 10) * Math.Max(1, audioFileReader.WaveFormat.Channels)]; // .1 second samples

                int numRead;
                // Each read fills up to the whole buffer; the last may be shorter, and only
                // numRead values count toward its bin.
                while ((numRead = audioFileReader.Read(sampleData.AsSpan())) > 0)
                {
                    var maximum = int.MinValue;
                    var minimum = int.MaxValue;

                    for (int i = 0; i < numRead; i++)
                    {
                        // AudioFileReader yields floats around -1..1; each is scaled by 32738 and
                        // truncated toward zero, so 0.5 becomes 16369.
                        var sample = (int)(sampleData[i] * 32738.0f);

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

                // Bins are copied out in read order into parallel minimum and maximum arrays.
                wfmData.MinimumData = new int[minMaxData.Count];
                wfmData.MaximumData = new int[minMaxData.Count];

                for (var i = 0; i < minMaxData.Count; i++)
                {
                    var tuple = minMaxData[i];
                    wfmData.MinimumData[i] = tuple.Item1;
                    wfmData.MaximumData[i] = tuple.Item2;
                }
            }

            // For a file with no samples no bin is added, and the extremes keep their starting
            // values of int.MaxValue and int.MinValue.
            wfmData.Minimum = globalMinimum;
            wfmData.Maximum = globalMaximum;

            return wfmData;
        }
    }
}
