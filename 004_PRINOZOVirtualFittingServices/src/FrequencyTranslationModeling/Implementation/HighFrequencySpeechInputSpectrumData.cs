using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using MathNet.Numerics.Data.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;

namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling.Implementation
{
    /// <summary>
    /// Reads a high-frequency speech input's spectra from comma separated files in a FrequencyTranslationModeling/Data
    /// folder beside the executing assembly, as the Talnomex based modeling data provider reads its tables:
    /// "&lt;name&gt;.csv" holds the frequencies in Hz on the first line and the reference levels on the second;
    /// "&lt;name&gt;Modeled.csv" one modeled spectrum a line: knee frequency, warping ratio, splitting frequency, gain,
    /// then the levels at those frequencies. No data ships with this source.
    /// </summary>
    internal static class HighFrequencySpeechInputSpectrumData
    {
        private static string PathOf(string name) =>
            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FrequencyTranslationModeling", "Data", name + ".csv");

        public static bool IsHeld(string name) => File.Exists(PathOf(name)) && File.Exists(PathOf(name + "Modeled"));

        public static (double[] ReferenceLevels, SpectrumDefinition Definition, IReadOnlyDictionary<ModeledHighFrequencySpeechInputSpectrumKey, Spectrum> Modeled) Read(string name)
        {
            if (!IsHeld(name))
            {
                return (null, null, null);
            }

            var reference = DelimitedReader.Read<double>(PathOf(name), false, ",", false, CultureInfo.InvariantCulture);
            var definition = new SpectrumDefinition(reference.Row(0).Select(frequency => (int)frequency));
            var modeled = DelimitedReader.Read<double>(PathOf(name + "Modeled"), false, ",", false, CultureInfo.InvariantCulture).EnumerateRows().ToDictionary(
                row => new ModeledHighFrequencySpeechInputSpectrumKey(new BandwidthParameterSet((int)row[0], row[1], (SplittingFrequency)(int)row[2], 0), (int)row[3]),
                row => new Spectrum(row.SubVector(4, row.Count - 4).ToArray(), definition));
            return (reference.Row(1).ToArray(), definition, modeled);
        }
    }
}
