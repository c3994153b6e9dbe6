/*
 * Supplies the name maps between two naming schemes for the three gain-at-kneepoint curves and the
 * third compression ratio, with one dictionary for each direction. ThreadSafe.LazyInit builds each
 * dictionary on first access and keeps it in its backing field for later reads.
 */
namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    using System.Collections.Generic;
    using Common.Extensions.System;

    public class FourSegmentRamEepromParameterTransformer : RamEepromParameterTransformer
    {
        private IDictionary<string, string> _ramToEeprom;
        private IDictionary<string, string> _eepromToRam;

        protected override IDictionary<string, string> RamToEeprom => ThreadSafe.LazyInit(ref this._ramToEeprom, () => new Dictionary<string, string>(4)
        {
            { "GainAtTK1inSpeechMusicMECO", "GTK1" },
            { "GainAtTK2inSpeechMusicMECO", "GTK2" },
            { "GainAtTK3inSpeechMusicMECO", "GTK3" },
            { "CompressionRatio3inSpeechMusicMECO", "CR3" }
        });

        /// <summary>
        /// Must stay the exact inverse of RamToEeprom; a pair added to only one map converts in one
        /// direction only.
        /// </summary>
        protected override IDictionary<string, string> EepromToRam => ThreadSafe.LazyInit(ref this._eepromToRam, () => new Dictionary<string, string>(4)
        {
            { "GTK1", "GainAtTK1inSpeechMusicMECO" },
            { "GTK2", "GainAtTK2inSpeechMusicMECO" },
            { "GTK3", "GainAtTK3inSpeechMusicMECO" },
            { "CR3", "CompressionRatio3inSpeechMusicMECO" }
        });
    }
}
