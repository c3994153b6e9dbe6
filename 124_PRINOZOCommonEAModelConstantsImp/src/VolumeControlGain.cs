using System;
using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// Volume control tables with a fixed step per position: the gain of a position is its distance
    /// from the table's zero position times the step. The linear table steps 1 dB, the log and UK
    /// tables 2 dB; the UK table leaves room above 0 dB.
    /// </summary>
    public class VolumeControlGain : IVolumeControlGain, IConstantSetProvider
    {
        private static readonly IReadOnlyDictionary<VolumeControlGainTaperType, double> StepIndB =
            new Dictionary<VolumeControlGainTaperType, double>
            {
                [VolumeControlGainTaperType.Linear] = 1d,
                [VolumeControlGainTaperType.Log] = 2d,
                [VolumeControlGainTaperType.TypeUK] = 2d,
            };

        public ConstantTargets ConstantTargets => ConstantTargets.All;

        public Type ConstantSetInterface => typeof(IVolumeControlGain);

        /// <summary>
        /// Positions run from 0 to PositionCount - 1.
        /// </summary>
        protected virtual int PositionCount => 16;

        public virtual int ZeroPositionFor(VolumeControlGainTaperType taper)
        {
            return taper == VolumeControlGainTaperType.TypeUK ? PositionCount - 5 : PositionCount - 1;
        }

        /// <summary>
        /// A position outside the table throws ArgumentOutOfRangeException.
        /// </summary>
        public double this[VolumeControlGainTaperType taper, int index]
        {
            get
            {
                if (index < 0 || index >= PositionCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), index, "Volume control position is outside the table.");
                }
                return (index - ZeroPositionFor(taper)) * StepIndB[taper];
            }
        }
    }
}
