/*
 * Converts a Spectrum to and from one XML-serializable string of tones, each written as
 * "[frequency:level]" with invariant-culture numbers and joined by commas.
 */
using System;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;

namespace ProFit.Framework.Components.Xml {
    [Serializable]
    public class SerializableSpectrum : XmlSerializableBase<SerializableSpectrum> {
        [System.Xml.Serialization.XmlElement("SerializedTones")]
        public string SerializedTones { get; set; } = "";

        /// <summary>
        /// A null spectrum becomes an empty string, which ToSpectrum maps back to null. Example:
        /// tones 500 at 20.5 and 1000 at 30 give "[500:20.5],[1000:30]".
        /// </summary>
        public static SerializableSpectrum FromSpectrum(Spectrum spectrum) {
            if (spectrum == null)
                return new SerializableSpectrum();

            return new SerializableSpectrum {
                SerializedTones = string.Join(",", spectrum.Tones.Select(tone =>
                    $"[{tone.Frequency.ToString(CultureInfo.InvariantCulture)}:{tone.Level.ToString(CultureInfo.InvariantCulture)}]"))
            };
        }

        public Spectrum ToSpectrum() {
            if (string.IsNullOrEmpty(this.SerializedTones))
                return null;

            try {
                var tonesList = this.SerializedTones
                    .Split(',')
                    .Select(part => {
                        // Brackets are trimmed from each part before splitting at ':'; a part
                        // without exactly one ':' is rejected. Frequencies must parse as integers,
                        // levels may be decimals.
                        var innerParts = part.Trim('[', ']').Split(':');
                        if (innerParts.Length != 2)
                            throw new System.FormatException("Invalid tone format: " + part);
                        var parsedFrequency = int.Parse(innerParts[0], CultureInfo.InvariantCulture);
                        var parsedLevel = double.Parse(innerParts[1], CultureInfo.InvariantCulture);
                        return new Tone(parsedFrequency, parsedLevel);
                    })
                    .ToList();

                var parsedFrequencies = tonesList.Select(tone => tone.Frequency);
                var parsedLevels = tonesList.Select(tone => tone.Level);

                // Both projections keep the parsed order, so each level stays paired with its
                // frequency.
                var spectrumDefinition = new SpectrumDefinition(parsedFrequencies);
                return new Spectrum(parsedLevels, spectrumDefinition);
            }
            catch (Exception ex) {
                BasicLogManager.GetLogger<SerializableSpectrum>().Error(
                    "Failed to parse serialized tones from string: " + this.SerializedTones, ex);
                return null;
            }
        }
    }
}
