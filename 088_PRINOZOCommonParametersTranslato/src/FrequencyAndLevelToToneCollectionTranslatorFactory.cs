/*
 * Pairs each available parameter whose name ends in "Level" with a frequency parameter that has
 * the same stem and preset. It then lazily yields a tone-collection translator when the level
 * parameter holds more than one element.
 */
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.Translators.ToneStructure
{
    /// <summary>
    /// Maps frequency and level instrument parameters to a tone collection in a structure.
    /// </summary>
    public class FrequencyAndLevelToToneCollectionTranslatorFactory : ParameterRenamingTranslatorFactory<ParameterRenamingTranslator<IEnumerable<Tone>>>
    {
        /// <inheritdoc />
        public override IEnumerable<ParameterRenamingTranslator<IEnumerable<Tone>>> CreateTranslatorAssociations(IParameterRenamingTranslatorDiscoveryContext context)
        {
            // The candidates are collected case-insensitively into a set. The lookups below then
            // need an identifier built from the exact same name and preset.
            var frequencyIdentifiers = context.AvailableParameters.Where(x => x.Name.EndsWith("Frequency", System.StringComparison.OrdinalIgnoreCase) || x.Name.EndsWith("Freq", System.StringComparison.OrdinalIgnoreCase)).ToHashSet();
            // This filter ignores case. IsComponentSupportedFor matches "Level" with an ordinal,
            // case-sensitive comparison.
            foreach (var levelParameterIdentifier in context.AvailableParameters.Where(pi =>
                pi.Name.EndsWith("Level", System.StringComparison.OrdinalIgnoreCase)))
            {
                var toneName = FrequencyAndLevelToToneTranslatorFactory.GetToneNameFromLevelName(levelParameterIdentifier.Name);
                // "Frequency" is tried before "Freq", so if both exist the "Frequency" parameter
                // wins.
                var frequencyParameterIdentifier = new[]
                    {
                        ParameterIdentifier.Create(toneName + "Frequency", levelParameterIdentifier.Preset),
                        ParameterIdentifier.Create(toneName + "Freq", levelParameterIdentifier.Preset),
                    }.FirstOrDefault(frequencyIdentifiers.Contains);

                // FirstOrDefault returns the default identifier when neither candidate exists, and
                // a null Name marks that case.
                if (frequencyParameterIdentifier.Name != null)
                {
                    var elementCount = context.ElementCount(levelParameterIdentifier);
                    // A count of 1 or less yields no translator for this level parameter.
                    if (elementCount > 1)
                    {
                        // For example, the stem "Beep" gives "BeepTone". A stem that already ends
                        // in "Tone" would produce "ToneTone", which the next line collapses.
                        var toneParameterName = toneName + "Tone";

                        // Collapse ToneTone -> Tone
                        toneParameterName = FrequencyAndLevelToToneTranslatorFactory.ToneToneRegex.Replace(toneParameterName, "Tone");

                        // The element count becomes the translator's OverrideElementCount. The
                        // tone identifier keeps the level parameter's preset.
                        yield return new FrequencyAndLevelToToneCollectionTranslator(
                            ParameterIdentifier.Create(toneParameterName, levelParameterIdentifier.Preset),
                            levelParameterIdentifier,
                            frequencyParameterIdentifier,
                            elementCount);
                    }
                }
            }
        }

        /// <inheritdoc />
        public override bool IsComponentSupportedFor(IParameterRenamingTranslatorDiscoveryContext context)
        {
            // Matching here is ordinal and case-sensitive, so a parameter ending in "LEVEL" does
            // not count.
            return context.AvailableParameters.Any(pi => pi.Name.EndsWith("Level", System.StringComparison.Ordinal));
        }
    }
}
