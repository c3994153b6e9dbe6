/*
 * Maps a numeric application ID to a fixed table that gives, for each MemoryIdentifier, a
 * MemoryProperties built from a byte value and a second integer. GetMemoryBankPropertiesForAppId
 * is the only public entry point. It groups IDs in a switch and returns one of the private static
 * readonly dictionaries below. Every caller in a group therefore receives the same dictionary
 * instance, and any change a caller makes to it is seen by later lookups for every ID in that
 * group. IDs that no case lists raise an InvalidOperationException rather than returning an empty
 * or null table.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Holds only static data and one lookup method; there is no instance state, and the static
    /// field initializers build the tables before the method first reads them.
    /// </summary>
    public static class SsiMemoryBankProperties
    {
        /// <summary>
        /// Returns a table by reference, not a copy. For example, appId 70 returns
        /// TeslaSsiMemoryBankProperties, while 69 matches no case and throws.
        /// </summary>
        public static Dictionary<MemoryIdentifier, MemoryProperties> GetMemoryBankPropertiesForAppId(int appId)
        {
            // Cases are plain integer matches with no ranges, so a new application ID must be
            // added to exactly one group; listing it in two groups would not compile because case
            // labels must be unique.
            switch (appId)
            {
                // IDs 64 and 66 to 68 share the six-entry table; 65 is not listed and falls
                // through to the default throw.
                case 64:
                case 66:
                case 67:
                case 68:
                    return DeprecatedTeslaMemoryBankProperties;

                // The three IDs here are not contiguous; 71, 72, 73 and the others in between
                // belong to the WSSI or wired-only groups below.
                case 70:
                case 74:
                case 79:
                    return TeslaSsiMemoryBankProperties;

                // This group mixes low IDs with 176, 178, 189, 226 and 242. Because 226 and 242
                // sit between IDs that return the Turing table, each value must be checked on its
                // own rather than assumed from its neighbours.
                case 72:
                case 75:
                case 78:
                case 80:
                case 82:
                case 83:
                case 176:
                case 178:
                case 189:
                case 226:
                case 242:
                    return TeslaWiredOnlyMemoryBankProperties;

                // These IDs get a table like the Tesla SSI one but without RadioGroup, which
                // leaves SurfRegisters alone on byte 4.
                case 71:
                case 73:
                case 76:
                case 81:
                case 84:
                    return TeslaWssiMemoryBankProperties;

                // Only 77 reaches this table, whose four entries match
                // TeslaWiredOnlyMemoryBankProperties value for value; the two are still separate
                // dictionary instances.
                case 77:
                    return TeslaLizardBrainMemoryBankProperties;

                // IDs 112 to 115 map to the table that adds BluetoothEeprom and BluetoothRam on
                // bytes 4 and 5.
                case 112:
                case 113:
                case 114:
                case 115:
                    return MorseWiredOnlyMemoryBankProperties;

                // IDs 162 and 163 select the only table that passes 2 as the second argument for
                // every entry.
                case 162:
                case 163:
                    return RoxoMemoryBankProperties;

                // IDs 208 to 211 select the table that places M2Memory on byte 5.
                case 208:
                case 209:
                case 210:
                case 211:
                    return MarconiSsiMemoryBankProperties;

                // IDs 224, 225, 227, 228, 240 and 241 share the eight-entry Turing table.
                case 224:
                case 225:
                case 227:
                case 228:
                case 240:
                case 241:
                    return TuringSsiMemoryBankProperties;

                // The Faraday family is split by ID: 48 to 51 use the nine-entry table, 52 and 53
                // use the V2 table, and 54 to 59 use the V3 table.
                case 48:
                case 49:
                case 50:
                case 51:
                    return DeprecatedFaradaySsiMemoryBankProperties;

                case 52:
                case 53:
                    return FaradaySsiMemoryBankPropertiesV2;

                case 54:
                case 55:
                case 56:
                case 57:
                case 58:
                case 59:
                    return FaradaySsiMemoryBankPropertiesV3;

                // IDs 128 to 131 use the Hopper table, which has no NfmiEeprom or SurfRegisters
                // entry, so lookups of those identifiers on its result find no key.
                case 128:
                case 129:
                case 130:
                case 131:
                    return HopperSsiMemoryBankPropertiesV3;

                // Any ID not listed above, including negative values, ends here.
                default:
                    // FormattableString.Invariant formats the ID with the invariant culture, so
                    // the message text does not depend on the current thread's culture.
                    throw new InvalidOperationException(FormattableString.Invariant($"No memory bank properties found for Application ID {appId}."));
            }
        }

        /// <summary>
        /// The constructor argument is only an initial capacity; the dictionary still grows if more
        /// entries are added, and several tables below pass a larger number than they hold, such as
        /// 17 for nine entries. RadioGroup and SurfRegisters both use byte 4 here, so mapping a
        /// byte back to a single identifier is not unique.
        /// </summary>
        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> DeprecatedTeslaMemoryBankProperties = new Dictionary<MemoryIdentifier, MemoryProperties>(6)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) },
            { MemoryIdentifier.RadioGroup, new MemoryProperties((byte)4, 1) },
            { MemoryIdentifier.SurfRegisters, new MemoryProperties((byte)4, 1) }
        };

        /// <summary>
        /// Same entries as the deprecated Tesla table plus DspCm3Ram on byte 5 with 4 as the second
        /// argument.
        /// </summary>
        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> TeslaSsiMemoryBankProperties = new Dictionary<MemoryIdentifier, MemoryProperties>(7)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) },
            { MemoryIdentifier.RadioGroup, new MemoryProperties((byte)4, 1) },
            { MemoryIdentifier.SurfRegisters, new MemoryProperties((byte)4, 1) },
            { MemoryIdentifier.DspCm3Ram, new MemoryProperties((byte)5, 4) }
        };

        /// <summary>
        /// Four entries only: Xram, Yram, Pram and Eeprom on bytes 0 to 3, the prefix that every
        /// table here starts with.
        /// </summary>
        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> TeslaWiredOnlyMemoryBankProperties = new Dictionary<MemoryIdentifier, MemoryProperties>(4)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) }
        };

        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> TeslaWssiMemoryBankProperties = new Dictionary<MemoryIdentifier, MemoryProperties>(6)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) },
            { MemoryIdentifier.SurfRegisters, new MemoryProperties((byte)4, 1) },
            { MemoryIdentifier.DspCm3Ram, new MemoryProperties((byte)5, 4) },
        };

        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> TeslaLizardBrainMemoryBankProperties = new Dictionary<MemoryIdentifier, MemoryProperties>(4)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) }
        };

        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> MorseWiredOnlyMemoryBankProperties = new Dictionary<MemoryIdentifier, MemoryProperties>(6)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) },
            { MemoryIdentifier.BluetoothEeprom, new MemoryProperties((byte)4, 1) },
            { MemoryIdentifier.BluetoothRam, new MemoryProperties((byte)5, 1) }
        };

        /// <summary>
        /// Keeps the same bytes 0 to 3 as the other tables but differs in every second argument:
        /// Xram and Yram use 2 instead of 3, Pram uses 2 instead of 4, and Eeprom uses 2 instead of
        /// 1.
        /// </summary>
        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> RoxoMemoryBankProperties = new Dictionary<MemoryIdentifier, MemoryProperties>(4)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 2) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 2) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 2) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 2) }
        };

        /// <summary>
        /// Like the Tesla SSI tables, this one again shares byte 4 between RadioGroup and
        /// SurfRegisters, then adds M2Memory on byte 5.
        /// </summary>
        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> MarconiSsiMemoryBankProperties = new Dictionary<MemoryIdentifier, MemoryProperties>(7)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) },
            { MemoryIdentifier.RadioGroup, new MemoryProperties((byte)4, 1) },
            { MemoryIdentifier.SurfRegisters, new MemoryProperties((byte)4, 1) },
            { MemoryIdentifier.M2Memory, new MemoryProperties((byte)5, 1) }
        };

        /// <summary>
        /// Bytes 0 to 7 each appear exactly once here, with no shared byte.
        /// </summary>
        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> TuringSsiMemoryBankProperties = new Dictionary<MemoryIdentifier, MemoryProperties>(8)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) },
            { MemoryIdentifier.SurfRegisters, new MemoryProperties((byte)4, 1) },
            { MemoryIdentifier.DspCm3Ram, new MemoryProperties((byte)5, 4) },
            { MemoryIdentifier.BluetoothEeprom, new MemoryProperties((byte)6, 1) },
            { MemoryIdentifier.BluetoothRam, new MemoryProperties((byte)7, 1) }
        };
        
        /// <summary>
        /// Extends the Turing entries with NfmiEeprom on byte 8. The V2 table that follows moves
        /// bytes 6 and 7 to the BluetoothLowEnergy identifiers and adds BluetoothLowEnergyNvr on
        /// byte 9. The V3 and Hopper tables omit SurfRegisters and so leave byte 4 unused.
        /// </summary>
        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> DeprecatedFaradaySsiMemoryBankProperties = new Dictionary<MemoryIdentifier, MemoryProperties>(17)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) },
            { MemoryIdentifier.SurfRegisters, new MemoryProperties((byte)4, 1) },
            { MemoryIdentifier.DspCm3Ram, new MemoryProperties((byte)5, 4) },
            { MemoryIdentifier.BluetoothEeprom, new MemoryProperties((byte)6, 1) },
            { MemoryIdentifier.BluetoothRam, new MemoryProperties((byte)7, 1) },
            { MemoryIdentifier.NfmiEeprom, new MemoryProperties((byte)8, 4) }
        };

        /// <summary>
        /// Memory bank properties for HAP2.X firmware on Faraday platform.
        /// </summary>
        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> FaradaySsiMemoryBankPropertiesV2 = new Dictionary<MemoryIdentifier, MemoryProperties>(17)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) },
            { MemoryIdentifier.SurfRegisters, new MemoryProperties((byte)4, 1) },
            { MemoryIdentifier.DspCm3Ram, new MemoryProperties((byte)5, 4) },
            { MemoryIdentifier.BluetoothLowEnergyNvm, new MemoryProperties((byte)6, 1) },
            { MemoryIdentifier.BluetoothLowEnergyRam, new MemoryProperties((byte)7, 1) },
            { MemoryIdentifier.NfmiEeprom, new MemoryProperties((byte)8, 4) },
            { MemoryIdentifier.BluetoothLowEnergyNvr, new MemoryProperties((byte)9, 1) }
        };
        
        /// <summary>
        /// Memory bank properties for HAP3+ firmware on Faraday platform
        /// </summary>
        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> FaradaySsiMemoryBankPropertiesV3 = new Dictionary<MemoryIdentifier, MemoryProperties>(17)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) },
            { MemoryIdentifier.DspCm3Ram, new MemoryProperties((byte)5, 4) },
            { MemoryIdentifier.BluetoothLowEnergyNvm, new MemoryProperties((byte)6, 1) },
            { MemoryIdentifier.BluetoothLowEnergyRam, new MemoryProperties((byte)7, 1) },
            { MemoryIdentifier.NfmiEeprom, new MemoryProperties((byte)8, 4) },
            { MemoryIdentifier.BluetoothLowEnergyNvr, new MemoryProperties((byte)9, 1) }
        };

        /// <summary>
        /// Memory bank properties for HAP3+ firmware on Hopper platform
        /// </summary>
        private static readonly Dictionary<MemoryIdentifier, MemoryProperties> HopperSsiMemoryBankPropertiesV3 = new Dictionary<MemoryIdentifier, MemoryProperties>(17)
        {
            { MemoryIdentifier.Xram, new MemoryProperties((byte)0, 3) },
            { MemoryIdentifier.Yram, new MemoryProperties((byte)1, 3) },
            { MemoryIdentifier.Pram, new MemoryProperties((byte)2, 4) },
            { MemoryIdentifier.Eeprom, new MemoryProperties((byte)3, 1) },
            { MemoryIdentifier.DspCm3Ram, new MemoryProperties((byte)5, 4) },
            { MemoryIdentifier.BluetoothLowEnergyNvm, new MemoryProperties((byte)6, 1) },
            { MemoryIdentifier.BluetoothLowEnergyRam, new MemoryProperties((byte)7, 1) },
            { MemoryIdentifier.BluetoothLowEnergyNvr, new MemoryProperties((byte)9, 1) }
        };
    }
}
