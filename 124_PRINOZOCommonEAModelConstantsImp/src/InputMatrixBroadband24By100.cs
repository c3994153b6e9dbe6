using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// Broadband channel detector: each of the 24 channels sums the power of its 100 Hz input bins
    /// (Q8 weights).
    /// </summary>
    public class InputMatrixBroadband24By100 : IInputMatrix, IConstantSetProvider
    {
        private static readonly double[][] Rows = Enumerable.Range(0, FourSegmentChannelLayout.ChannelCount)
            .Select(channel => FourSegmentChannelLayout.ChannelRow(channel, FourSegmentChannelLayout.Unity)).ToArray();

        public ConstantTargets ConstantTargets => ConstantTargets.Broadband;

        public Type ConstantSetInterface => typeof(IInputMatrix);

        public IReadOnlyList<double> this[int index] => Rows[index];
    }
}
