/*
 * Turns one ear's air-conduction audiogram into an 11-entry gain chart for the media player's
 * hearing-loss simulation, then logs that chart. RefreshEffect merges the audiogram's levels onto
 * a fixed frequency grid and re-interpolates them. It reads the grid's end levels through
 * GetSpectrumTolerances and negates each level into the chart. When the caller passes enabled as
 * false, or the side has no thresholds, or its spectrum is empty, the gain array sent to
 * MediaPlayerManager is all zeros instead.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.Main.MediaPlayer;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ProFit.Application.Main.Managers
{
    internal static class HearingLossEffectManager
    {
        /// <summary>
        /// Frequency grid shared by every step: the chart, the merged spectrum and the log string
        /// all index it by position, so its order is the order of the chart's entries.
        /// </summary>
        private static readonly IReadOnlyList<int> _frequencies = new List<int>(SpectrumDefinition.Audiogram11.Frequencies);

        /// <summary>
        /// Always ends by pushing a gain array to MediaPlayerManager, even when the effect turns
        /// out to be off, so an earlier simulation is replaced rather than left in place.
        /// </summary>
        public static void RefreshEffect(bool enabled, Pair<IAudiogram> audiogram, FittingSide side)
        {
            // Fixed at 11 slots, while the fill loop below runs over _frequencies.Count, so the
            // grid must not hold more than 11 frequencies.
            int[] hearingLossSimulatorChart = new int[11];

            // The null-conditional chain sends a missing pair, a missing side or missing
            // thresholds to the same disabled branch.
            if (audiogram?[side]?.AirConductionThresholds != null)
            {
                var audiogramAirConductionSpectrum = audiogram[side].AirConductionThresholds.ToSpectrum();
                if (audiogramAirConductionSpectrum != null && audiogramAirConductionSpectrum.Any())
                {
                    // Starts empty on the shared grid and serves only as a fallback source of
                    // levels during the merge.
                    var workingSpectrum = new Spectrum(new SpectrumDefinition(_frequencies));

                    workingSpectrum = MergeAudiogramSpectrumWithWorkingSpectrum(audiogramAirConductionSpectrum, workingSpectrum);
                    // Re-adapts the merged levels onto the same grid with the given interpolation
                    // and extrapolation options.
                    workingSpectrum = workingSpectrum.AdaptWithInterpolation(
                        workingSpectrum.Definition,
                        InterpolationAlgorithm.LineTwoNeighbours,
                        ExtrapolationMethod.Replicating);

                    GetSpectrumTolerances(workingSpectrum, out var lowestFrequency, out var highestFrequency, out var lowestFrequencyLevel, out var highestFrequencyLevel);

                    for (var i = 0; i < _frequencies.Count; i++)
                    {
                        var frequency = _frequencies[i];

                        if (frequency < lowestFrequency)
                        {
                            hearingLossSimulatorChart[i] = Convert.ToInt32(lowestFrequencyLevel) * (-1);
                        }
                        else if (frequency > highestFrequency)
                        {
                            hearingLossSimulatorChart[i] = Convert.ToInt32(highestFrequencyLevel) * (-1);
                        }
                        else
                        {
                            // Convert.ToInt32 rounds halves to the even integer before the sign
                            // flips, so a threshold of 42.5 becomes 42 and then a gain of -42; a
                            // larger loss gives a deeper cut.
                            hearingLossSimulatorChart[i] = Convert.ToInt32(workingSpectrum[frequency]) * (-1);
                        }
                    }
                }
                else
                {
                    // Clearing the local flag makes the code below send zero gains; the caller's
                    // own value is unaffected.
                    enabled = false;
                }
            }
            else
            {
                enabled = false;
            }

            // Stays all zeros unless enabled, so a disabled effect sends a zero for every band.
            var linearGain = new float[hearingLossSimulatorChart.Length];

            if (enabled)
            {
                for (int i = 0; i < hearingLossSimulatorChart.Length; i++)
                {
                    linearGain[i] = hearingLossSimulatorChart[i];
                }
            }

            MediaPlayerManager.Instance.ApplyHearingLossSimulatorGainOrLoss(linearGain);

            // The chart is logged even when zeros were sent, so the log can show a computed loss
            // that was not applied.
            BasicLogManager.GetLogger(typeof(HearingLossEffectManager)).Info(
                string.Format(CultureInfo.InvariantCulture,
                             "Hearing Loss Effect Audiogram: {0}",
                             GetChartLoggingString(hearingLossSimulatorChart)));
        }

        /// <summary>
        /// Builds "frequency,level:" pairs, one per chart entry and each ending in a colon. Two
        /// entries -20 and -35 give "f0,-20:f1,-35:". The chart must not be longer than
        /// _frequencies, or the lookup throws.
        /// </summary>
        private static string GetChartLoggingString(int[] chart)
        {
            StringBuilder builder = new StringBuilder();
            int counter = 0;

            foreach (var point in chart)
            {
                builder.Append(_frequencies[counter]);
                builder.Append(",");
                builder.Append(point);
                builder.Append(":");
                counter++;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Takes each grid frequency's level from the audiogram first, then from workingSpectrum. A
        /// frequency found in neither keeps the array default of 0.
        /// </summary>
        private static Spectrum MergeAudiogramSpectrumWithWorkingSpectrum(Spectrum audiogramSpectrum, Spectrum workingSpectrum)
        {
            double[] levels = new double[_frequencies.Count];
            int foundCount;
            double level, testLevel;

            for (foundCount = 0; foundCount < levels.Length; foundCount++)
            {
                if (audiogramSpectrum.TryGetValue(_frequencies[foundCount], out level))
                {
                    levels[foundCount] = level;
                }
                else if (workingSpectrum.TryGetValue(_frequencies[foundCount], out testLevel))
                {
                    levels[foundCount] = testLevel;
                }
            }

            return new Spectrum(levels, new SpectrumDefinition(_frequencies));
        }

        /// <summary>
        /// Scans the grid for its lowest and highest frequencies and reads the spectrum's level at
        /// each. The sentinels start at int.MaxValue and int.MinValue, so the first grid frequency
        /// replaces both. A null spectrum throws ArgumentNullException.
        /// </summary>
        private static void GetSpectrumTolerances(Spectrum spectrum, out int lowestFrequency, out int highestFrequency, out double lowestFrequencyLevel, out double highestFrequencyLevel)
        {
            if (spectrum == null)
            {
                throw new ArgumentNullException("spectrum", @"Null spectrum fed to GetLowestValidFrequency");
            }

            lowestFrequency = int.MaxValue;
            highestFrequency = int.MinValue;
            lowestFrequencyLevel = int.MaxValue;
            highestFrequencyLevel = int.MinValue;

            foreach (int freq in _frequencies)
            {
                if (freq < lowestFrequency)
                {
                    lowestFrequency = freq;
                    lowestFrequencyLevel = spectrum[lowestFrequency];
                }
                if (freq > highestFrequency)
                {
                    highestFrequency = freq;
                    highestFrequencyLevel = spectrum[highestFrequency];
                }
            }
        }
    }
}
