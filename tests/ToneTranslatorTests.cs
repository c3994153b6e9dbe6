/*
 * Tests the multi-tone translator. A tone is read as a slice of the shared frequency table,
 * starting at the tone's index and running for its count, together with its level. Writing back
 * produces only the level.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using Xunit;

namespace ProFit.Tests.ToneTranslators
{
    public class MultiToneTranslatorTests
    {
        [Fact]
        public void AToneIsItsTableEntriesFromItsIndexForItsCountAndOnlyItsLevelIsWrittenBack()
        {
            // Supplies the identifier of the frequency table that the translator slices.
            var provider = new FrequencyAndLevelParameterProviderSsi();
            var level = new ParameterIdentifier("EEPROM_Indicator_Tone:ToneLevel");
            var index = new ParameterIdentifier("EEPROM_Indicator_Tone:ToneIndex");
            var count = new ParameterIdentifier("EEPROM_Indicator_Tone:ToneCount");
            var translator = new MultiToneTranslator(new ParameterIdentifier("EEPROM_Indicator_Tone"), level, index, count, provider);

            var tone = translator.Deserialize(new DigitalInstrumentValues
            {
                [provider.ToneFrequencyParameterIdentifier] = new List<double> { 250, 500, 1000, 2000, 4000 },
                [index] = 1,
                [count] = 3,
                [level] = -12.0,
            });

            // Worked example: index 1 and count 3 take table entries 1 to 3 of {250, 500, 1000,
            // 2000, 4000}, giving 500, 1000 and 2000.
            Assert.Equal(new[] { 500.0, 1000.0, 2000.0 }, tone.Frequencies);
            Assert.Equal(-12.0, tone.Level);
            var written = translator.Serialize(tone, new Dictionary<ParameterIdentifier, object>());
            // The frequencies, index and count are not written back; only the level key appears.
            Assert.Equal(new[] { level }, written.Keys);
        }
    }
}
