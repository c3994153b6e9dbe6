/*
 * Collects the frequency parameter names once, then walks the level names and derives each tone
 * name with the static helpers. For every level with a frequency partner, it yields one
 * translator. IsComponentSupportedFor is the cheaper pre-check on the same parameter list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators.ToneStructure
{
    /// <summary>
    /// Pairs each single-element "...Level" parameter with its "...Frequency" (or "...Freq")
    /// parameter into one "...Tone" parameter. Arrays of more than one element are left to
    /// FrequencyAndLevelToToneCollectionTranslatorFactory.
    /// </summary>
    public class FrequencyAndLevelToToneTranslatorFactory : ParameterRenamingTranslatorFactory<ParameterRenamingTranslator<Tone>>
    {
        private const string LevelSuffix = "Level";

        /// <summary>Collapses the doubled suffix of a tone name that already ends in "Tone".</summary>
        public static readonly Regex ToneToneRegex = new Regex("ToneTone$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>"IndicatorToneLevel" gives "IndicatorTone"; the suffix is matched ignoring case.</summary>
        public static string GetToneNameFromLevelName(string levelName) =>
            levelName.EndsWith(LevelSuffix, System.StringComparison.OrdinalIgnoreCase)
                ? levelName.Substring(0, levelName.Length - LevelSuffix.Length)
                : levelName;

        /// <summary>
        /// This is an iterator: nothing is matched until the result is enumerated, and each
        /// enumeration repeats the whole scan.
        /// </summary>
        public override IEnumerable<ParameterRenamingTranslator<Tone>> CreateTranslatorAssociations(IParameterRenamingTranslatorDiscoveryContext context)
        {
            // A set is built once so that each level's two candidate checks are hash lookups
            // rather than rescans of the parameter list.
            var frequencyIdentifiers = context.AvailableParameters.Where(x => x.Name.EndsWith("Frequency", System.StringComparison.OrdinalIgnoreCase) || x.Name.EndsWith("Freq", System.StringComparison.OrdinalIgnoreCase)).ToHashSet();
            foreach (var levelParameterIdentifier in context.AvailableParameters.Where(pi => pi.Name.EndsWith(LevelSuffix, System.StringComparison.OrdinalIgnoreCase)))
            {
                var toneName = GetToneNameFromLevelName(levelParameterIdentifier.Name);
                // Candidates are tried in order. For "BeepLevel", if both "BeepFrequency" and
                // "BeepFreq" are available, "BeepFrequency" wins. Both candidates carry the
                // level's preset.
                var frequencyParameterIdentifier = new[]
                    {
                        ParameterIdentifier.Create(toneName + "Frequency", levelParameterIdentifier.Preset),
                        ParameterIdentifier.Create(toneName + "Freq", levelParameterIdentifier.Preset),
                    }.FirstOrDefault(frequencyIdentifiers.Contains);

                // A null Name is how this code detects that neither candidate was available.
                // Levels with more than one element are skipped here.
                if (frequencyParameterIdentifier.Name != null && context.ElementCount(levelParameterIdentifier) == 1)
                {
                    // Example: "IndicatorToneLevel" gives "IndicatorTone", then
                    // "IndicatorToneTone", which the regex cuts back to "IndicatorTone".
                    // "BeepLevel" gives "BeepTone", which the regex leaves unchanged.
                    var toneParameterName = ToneToneRegex.Replace(toneName + "Tone", "Tone");
                    yield return new FrequencyAndLevelToToneTranslator(
                        ParameterIdentifier.Create(toneParameterName, levelParameterIdentifier.Preset),
                        levelParameterIdentifier,
                        frequencyParameterIdentifier);
                }
            }
        }

        public override bool IsComponentSupportedFor(IParameterRenamingTranslatorDiscoveryContext context)
        {
            // True when at least one available name ends with "Level" under an ordinal comparison.
            return context.AvailableParameters.Any(pi => pi.Name.EndsWith(LevelSuffix, System.StringComparison.Ordinal));
        }
    }
}
