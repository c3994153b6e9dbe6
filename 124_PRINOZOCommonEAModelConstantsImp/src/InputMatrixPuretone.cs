using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// Pure tone channel detector: row i holds, for a tone in input bin i, the level of each of the
    /// 24 channels relative to the tone, in dB; the tone's own channel reads it unchanged and the
    /// others 100 dB lower.
    /// </summary>
    public class InputMatrixPuretone : IInputMatrix, IConstantSetProvider
    {
        private const double OutOfChannelAttenuation = -100d;

        private static readonly double[][] Rows = Enumerable.Range(0, FourSegmentChannelLayout.BinCount)
            .Select(bin => Enumerable.Range(0, FourSegmentChannelLayout.ChannelCount)
                .Select(channel => channel == FourSegmentChannelLayout.ChannelOfBin(bin) ? 0d : OutOfChannelAttenuation).ToArray())
            .ToArray();

        public ConstantTargets ConstantTargets => ConstantTargets.Puretone;

        public Type ConstantSetInterface => typeof(IInputMatrix);

        public IReadOnlyList<double> this[int index] => Rows[index];
    }
}
