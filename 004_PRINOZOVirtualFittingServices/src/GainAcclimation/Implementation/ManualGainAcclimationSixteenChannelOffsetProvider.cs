/*
 * Supplies 16-band gain offsets for the Novice and Familiar experience levels, picking a row of a
 * fixed table by the rounded pure tone average from an injected provider. Experienced always gives
 * an all-zero spectrum, and any other level is rejected with ArgumentOutOfRangeException. The PTA
 * is rounded up to the nearest table key and capped at the largest key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.GainAcclimation;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    /// <summary>
    /// Provides offset spectrum as per given pure tone average with 16 bands of frequency values.
    /// </summary>
    public class ManualGainAcclimationSixteenChannelOffsetProvider : IGainAcclimationOffsetProvider
    {
        #region Private Variables

        /// <summary>
        /// Read on every GetOffset call for Novice or Familiar, so a changed PTA changes the
        /// offset.
        /// </summary>
        private IPureToneAverageProvider _ptaProvider;

        /// <summary>
        /// Unknown, and any level not listed here, is rejected by GetOffset.
        /// </summary>
        private List<GainExperience> _allowedLevels = new List<GainExperience>
        {
            GainExperience.Novice,
            GainExperience.Familiar,
            GainExperience.Experienced
        };

        /// <summary>
        /// Indexed by experience level, then by PTA key; each row holds one value per band, in band
        /// order. Experienced has no entry because GetOffset returns zeros for it before any
        /// lookup, and Familiar's key 20 is an all-zero row.
        /// </summary>
        private Dictionary<GainExperience, Dictionary<int, double[]>> _offsetTable = new Dictionary<GainExperience, Dictionary<int, double[]>>
        {
            {
                GainExperience.Novice,
                new Dictionary<int, double[]>
                {
                    {
                        20,
                        new[] {0d, 0d, 0d, 0d, 0d, 0d, 0d, 0d, 0d, 0d, -2d, -2d, -2d, -2d, -2d, -2d}
                    },
                    {
                        30,
                        new[] {0d, 0d, -2d, -2d, -4d, -4d, -4d, -4d, 0d, 0d, 0d, 0d, -2d, -2d, -2d, -2d}
                    },
                    {
                        40,
                        new[] {0d, 0d, -2d, -2d, -4d, -4d, -4d, -4d, -2d, -2d, -2d, -2d, -2d, -2d, -2d, -2d}
                    },
                    {
                        50,
                        new[] {0d, 0d, -4d, -4d, -6d, -6d, -6d, -6d, -4d, -4d, -4d, -4d, -2d, -2d, -2d, -2d}
                    },
                    {
                        65,
                        new[] {-4d, -4d, -6d, -6d, -6d, -6d, -6d, -6d, -4d, -4d, -4d, -4d, -2d, -2d, -2d, -2d}
                    },
                    {
                        75,
                        new[] {-6d, -6d, -8d, -8d, -8d, -8d, -8d, -8d, -6d, -6d, -6d, -6d, -4d, -4d, -4d, -4d}
                    },
                    {
                        80,
                        new[] {-8d, -8d, -10d, -10d, -8d, -8d, -8d, -8d, -6d, -6d, -6d, -6d, -6d, -6d, -6d, -6d}
                    },
                    {
                        85,
                        new[] {-12d, -12d, -12d, -12d, -12d, -12d, -12d, -12d, -10d, -10d, -10d, -10d, -10d, -10d, -10d, -10d}
                    }
                }
            },
            {
                GainExperience.Familiar,
                new Dictionary<int, double[]>
                {
                    {
                        20,
                        new double[16]
                    },
                    {
                        30,
                        new[] {0d, 0d, 0d, 0d, -2d, -2d, -2d, -2d, 0d, 0d, 0d, 0d, 0d, 0d, 0d, 0d}
                    },
                    {
                        40,
                        new[] {0d, 0d, -2d, -2d, -2d, -2d, -2d, -2d, -2d, -2d, -2d, -2d, -2d, -2d, -2d, -2d}
                    },
                    {
                        50,
                        new[] {0d, 0d, -2d, -2d, -4d, -4d, -4d, -4d, -2d, -2d, -2d, -2d, -2d, -2d, -2d, -2d}
                    },
                    {
                        65,
                        new[] {-2d, -2d, -4d, -4d, -4d, -4d, -4d, -4d, -2d, -2d, -2d, -2d, -2d, -2d, -2d, -2d}
                    },
                    {
                        75,
                        new[] {-4d, -4d, -4d, -4d, -4d, -4d, -4d, -4d, -4d, -4d, -4d, -4d, -2d, -2d, -2d, -2d}
                    },
                    {
                        80,
                        new[] {-4d, -4d, -6d, -6d, -6d, -6d, -6d, -6d, -4d, -4d, -4d, -4d, -4d, -4d, -4d, -4d}
                    },
                    {
                        85,
                        new[] {-8d, -8d, -8d, -8d, -8d, -8d, -8d, -8d, -6d, -6d, -6d, -6d, -6d, -6d, -6d, -6d}
                    }
                }
            }
        };

        #endregion

        #region Ctor

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="ptaProvider">PTA provider.</param>
        public ManualGainAcclimationSixteenChannelOffsetProvider(IPureToneAverageProvider ptaProvider)
        {
            _ptaProvider = ptaProvider.ThrowIfNull("ptaProvider");
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public SpectrumDefinition SpectrumDefinition => SpectrumDefinition.Broadband16;

        #endregion

        #region Public APIs

        /// <inheritdoc />
        public Spectrum GetOffset(GainExperience experienceLevel)
        {
            // The check runs before the table lookup, so an unsupported level throws
            // ArgumentOutOfRangeException instead of KeyNotFoundException.
            if (!_allowedLevels.Contains(experienceLevel))
            {
                throw new ArgumentOutOfRangeException("experienceLevel");
            }

            // Experienced is the reference level, with no reduction in any band.
            if (experienceLevel == GainExperience.Experienced)
            {
                return new Spectrum(Enumerable.Repeat(0.0, 16), SpectrumDefinition.Broadband16);
            }

            int pta = GetRoundedPTA(experienceLevel);

            // GetRoundedPTA only returns existing keys, so this lookup cannot miss for Novice or
            // Familiar.
            return new Spectrum(_offsetTable[experienceLevel][pta], SpectrumDefinition.Broadband16);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps the measured PTA onto a key of the level's table, rounding up.
        /// </summary>
        private int GetRoundedPTA(GainExperience experienceLevel)
        {
            double pta = _ptaProvider.GetPureToneAverage();
            Dictionary<int, double[]>.KeyCollection ptaKeys = _offsetTable[experienceLevel].Keys;

            // PTAs above the largest key use the largest row: 90 gives 85.
            if (pta > ptaKeys.Max())
            {
                return ptaKeys.Max();
            }

            // Returns the first key, in enumeration order, that is not below the PTA. With keys
            // listed in ascending order, 42 gives 50, 40 gives 40 and 10 gives 20.
            return ptaKeys.FirstOrDefault(p => pta - p <= 0);
        }

        #endregion
    }
}
