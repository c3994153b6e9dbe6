/*
 * Presents an audiogram spectrum as a named list of point view models, one for each frequency in
 * AudiogramSpectrum.SpectrumDefinition and in that order. A frequency missing from the source
 * spectrum, or every frequency when the spectrum is null, gets a point with a null level and the
 * frequency text, so the list always covers every defined frequency. ToSpectrum goes the other
 * way: it keeps only the points that convert and returns null when none do.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// A view model for the spectrum class.
    /// </summary>
    public class AudiogramSpectrumViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AudiogramSpectrumViewModel"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="spectrum">The spectrum.</param>
        public AudiogramSpectrumViewModel(String name, AudiogramSpectrum spectrum)
        {
            Name = name;
            Points = CreateAudiogramPoints(spectrum);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public String Name { get; }

        /// <summary>
        /// Gets the audiogram points.
        /// </summary>
        public IReadOnlyList<AudiogramPointViewModel> Points { get; }

        /// <summary>
        /// Convertes this instance to a spectrum of audiogram points.
        /// </summary>
        public AudiogramSpectrum ToSpectrum()
        {
            // Points with null or non-integer text drop out here. For example, if only the 500 and
            // 1000 entries hold levels, the result is a two-point spectrum.
            IReadOnlyList<AudiogramPoint> points = Points.Select(x => x.ToPoint()).Where(x => x != null).ToList();
            // Returns null rather than an empty spectrum, so callers must treat null as "no data".
            if (!points.Any())
            {
                return null;
            }

            return new AudiogramSpectrum(points);
        }

        private List<AudiogramPointViewModel> CreateAudiogramPoints(AudiogramSpectrum spectrum)
        {
            // The list is sized to the defined frequency count because exactly one entry is added
            // for each frequency.
            var frequencies = AudiogramSpectrum.SpectrumDefinition.Frequencies.AsReadOnlyList();
            var audiogramPoints = new List<AudiogramPointViewModel>(frequencies.Count);
            foreach (var frequency in frequencies)
            {
                var point = TryGetPoint(spectrum, frequency);
                if (point == null)
                {
                    audiogramPoints.Add(new AudiogramPointViewModel(null, frequency.ToString(CultureInfo.InvariantCulture)));
                }
                else
                {
                    audiogramPoints.Add(new AudiogramPointViewModel(point));
                }
            }

            return audiogramPoints;
        }

        private static AudiogramPoint TryGetPoint(AudiogramSpectrum spectrum, int frequency)
        {
            if (spectrum == null)
            {
                return null;
            }

            // Checking the key first lets the common missing case return null without relying on
            // the exception path below.
            if (!spectrum.ContainsKey(frequency))
            {
                return null;
            }

            try
            {
                return spectrum[frequency];
            }
            catch (ArgumentException)
            {
                // Any exceptions that the dictionary may have been, when out of range are normal cases we want to handle as
                // missing points.
                return null;
            }
        }
    }
}
