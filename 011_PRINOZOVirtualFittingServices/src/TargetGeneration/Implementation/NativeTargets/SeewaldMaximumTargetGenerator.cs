/*
 * Turns a set of air conduction thresholds into a maximum target, one value per frequency, read
 * from a fixed per-frequency table. Each threshold is rounded to the nearest multiple of 5 dB and
 * clamped to 0–120 before the lookup. Each frequency row of the table has an entry for every level
 * from 0 to 120 in steps of 5, so the lookup always finds a value. Frequencies missing from the
 * input are skipped, and if nothing matches, the method returns null instead of an empty spectrum.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    /// <summary>
    /// Derived from the Seewaldt articulation function optimization research, this formula describes
    /// a smooth probability of error curve (P(e)) for each frequency band.
    /// </summary>
    public class SeewaldMaximumTargetGenerator : ISeewaldMaximumTargetGenerator
    {
        /// <summary>
        /// Generates a spectrum containing the maximum target based on the Seewald technique.
        /// </summary>
        /// <param name="airConductionThresholds">The air conduction thresholds.</param>
        /// <returns>A spectrum containing the generated maximum target.</returns>
        public Spectrum GenerateMaximumTarget(Spectrum airConductionThresholds)
        {
            // Collects table value by frequency. Each table frequency is visited once, so Add
            // never meets a duplicate key.
            var seewaldBaseValues = new Dictionary<int, double>();

            // The loop runs over the table's keys, not the input's. The result can therefore only
            // hold the nine table frequencies (250 to 6000 Hz), and any other input frequency,
            // such as 8000 Hz, is dropped.
            foreach (var frequency in SeewaldFrequencyLevelTable.Keys.ToArray())
            {
                // An input without a threshold at this frequency simply leaves it out of the
                // result. No value is interpolated or defaulted.
                if (!airConductionThresholds.ContainsKey(frequency))
                {
                    continue;
                }

                // Snaps the threshold to the 5 dB grid the table uses, with midpoints rounded
                // upward in magnitude. For example, 42.5 / 5 = 8.5 rounds to 9, giving 45, while
                // 37 / 5 = 7.4 rounds to 7, giving 35.
                var roundedLevel = Convert.ToInt32(System.Math.Round(airConductionThresholds[frequency] / 5F, MidpointRounding.AwayFromZero) * 5F);
                // Keeps the level within the table's 0–120 range. For example, 130 becomes 120,
                // and -7 rounds to -5 and then becomes 0. Both bounds are multiples of 5, so the
                // clamped level is still a valid table key.
                var boundedLevel = System.Math.Max(0, System.Math.Min(120, roundedLevel));
                if (SeewaldFrequencyLevelTable.ContainsKey(frequency))
                {
                    // Reads the tabulated value for this frequency and level. For example, a 42.5
                    // dB threshold at 1000 Hz rounds to 45 and yields 111.
                    seewaldBaseValues.Add(frequency, Convert.ToDouble(SeewaldFrequencyLevelTable[frequency][boundedLevel]));
                }
            }

            // This is true only when the input shares no frequency with the table.
            if (!seewaldBaseValues.Any())
            {
                // Callers get null, not an empty spectrum, and must check for it before using the
                // result.
                return null;
            }

            // A Dictionary's Keys and Values enumerate in matching order, so each value stays
            // paired with its frequency in the new spectrum definition.
            return new Spectrum(seewaldBaseValues.Values, new SpectrumDefinition(seewaldBaseValues.Keys));
        }

        /// <summary>
        /// Defines the tabulated values for the Seewald P(e) model.
        /// This table provides these values, indexed by frequency and air conduction threshold level, in dB HTL.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<int, int>> SeewaldFrequencyLevelTable = new Dictionary<int, Dictionary<int, int>>
        {
            {
                250, new Dictionary<int, int>
                {
                    {0, 94},
                    {5, 95},
                    {10, 95},
                    {15, 95},
                    {20, 96},
                    {25, 97},
                    {30, 98},
                    {35, 100},
                    {40, 102},
                    {45, 104},
                    {50, 106},
                    {55, 108},
                    {60, 111},
                    {65, 114},
                    {70, 117},
                    {75, 120},
                    {80, 123},
                    {85, 126},
                    {90, 129},
                    {95, 131},
                    {100, 132},
                    {105, 133},
                    {110, 133},
                    {115, 133},
                    {120, 133}
                }
            },
            {
                500, new Dictionary<int, int>
                {
                    {0, 102},
                    {5, 102},
                    {10, 102},
                    {15, 103},
                    {20, 104},
                    {25, 105},
                    {30, 106},
                    {35, 108},
                    {40, 109},
                    {45, 111},
                    {50, 113},
                    {55, 115},
                    {60, 117},
                    {65, 119},
                    {70, 121},
                    {75, 123},
                    {80, 126},
                    {85, 128},
                    {90, 130},
                    {95, 131},
                    {100, 133},
                    {105, 135},
                    {110, 136},
                    {115, 137},
                    {120, 138}
                }
            },
            {
                750, new Dictionary<int, int>
                {
                    {0, 101},
                    {5, 101},
                    {10, 102},
                    {15, 102},
                    {20, 103},
                    {25, 104},
                    {30, 106},
                    {35, 107},
                    {40, 109},
                    {45, 111},
                    {50, 113},
                    {55, 115},
                    {60, 117},
                    {65, 119},
                    {70, 121},
                    {75, 123},
                    {80, 125},
                    {85, 127},
                    {90, 129},
                    {95, 131},
                    {100, 132},
                    {105, 134},
                    {110, 135},
                    {115, 136},
                    {120, 136}
                }
            },
            {
                1000, new Dictionary<int, int>
                {
                    {0, 99},
                    {5, 100},
                    {10, 101},
                    {15, 101},
                    {20, 103},
                    {25, 104},
                    {30, 106},
                    {35, 107},
                    {40, 109},
                    {45, 111},
                    {50, 113},
                    {55, 115},
                    {60, 117},
                    {65, 119},
                    {70, 121},
                    {75, 123},
                    {80, 125},
                    {85, 127},
                    {90, 129},
                    {95, 130},
                    {100, 132},
                    {105, 133},
                    {110, 134},
                    {115, 135},
                    {120, 136}
                }
            },
            {
                1500, new Dictionary<int, int>
                {
                    {0, 99},
                    {5, 100},
                    {10, 100},
                    {15, 101},
                    {20, 103},
                    {25, 104},
                    {30, 106},
                    {35, 108},
                    {40, 109},
                    {45, 111},
                    {50, 113},
                    {55, 116},
                    {60, 118},
                    {65, 120},
                    {70, 122},
                    {75, 124},
                    {80, 126},
                    {85, 128},
                    {90, 130},
                    {95, 131},
                    {100, 133},
                    {105, 134},
                    {110, 135},
                    {115, 136},
                    {120, 137}
                }
            },
            {
                2000, new Dictionary<int, int>
                {
                    {0, 101},
                    {5, 102},
                    {10, 103},
                    {15, 104},
                    {20, 105},
                    {25, 107},
                    {30, 108},
                    {35, 110},
                    {40, 112},
                    {45, 114},
                    {50, 116},
                    {55, 118},
                    {60, 120},
                    {65, 122},
                    {70, 124},
                    {75, 126},
                    {80, 128},
                    {85, 130},
                    {90, 131},
                    {95, 133},
                    {100, 134},
                    {105, 135},
                    {110, 136},
                    {115, 136},
                    {120, 136}
                }
            },
            {
                3000, new Dictionary<int, int>
                {
                    {0, 100},
                    {5, 101},
                    {10, 102},
                    {15, 104},
                    {20, 105},
                    {25, 107},
                    {30, 109},
                    {35, 111},
                    {40, 113},
                    {45, 115},
                    {50, 117},
                    {55, 119},
                    {60, 121},
                    {65, 123},
                    {70, 125},
                    {75, 127},
                    {80, 129},
                    {85, 131},
                    {90, 133},
                    {95, 134},
                    {100, 135},
                    {105, 136},
                    {110, 137},
                    {115, 137},
                    {120, 137}
                }
            },
            {
                4000, new Dictionary<int, int>
                {
                    {0, 99},
                    {5, 100},
                    {10, 101},
                    {15, 103},
                    {20, 104},
                    {25, 106},
                    {30, 107},
                    {35, 109},
                    {40, 111},
                    {45, 113},
                    {50, 115},
                    {55, 117},
                    {60, 119},
                    {65, 121},
                    {70, 124},
                    {75, 126},
                    {80, 128},
                    {85, 130},
                    {90, 131},
                    {95, 133},
                    {100, 135},
                    {105, 136},
                    {110, 137},
                    {115, 137},
                    {120, 137}
                }
            },
            {
                6000, new Dictionary<int, int>
                {
                    {0, 97},
                    {5, 98},
                    {10, 98},
                    {15, 99},
                    {20, 101},
                    {25, 102},
                    {30, 104},
                    {35, 106},
                    {40, 107},
                    {45, 110},
                    {50, 112},
                    {55, 114},
                    {60, 116},
                    {65, 118},
                    {70, 120},
                    {75, 122},
                    {80, 124},
                    {85, 126},
                    {90, 128},
                    {95, 129},
                    {100, 130},
                    {105, 131},
                    {110, 132},
                    {115, 132},
                    {120, 132}
                }
            }
        };
    }
}
