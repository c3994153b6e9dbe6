using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// Broadband channel detector for input given at the 24 channel centres: each channel takes the
    /// power at its own centre (Q8 weights).
    /// </summary>
    public class InputMatrixBroadband24By24 : IInputMatrix, IConstantSetProvider
    {
        private static readonly double[][] Rows = Enumerable.Range(0, FourSegmentChannelLayout.ChannelCount)
            .Select(channel => FourSegmentChannelLayout.DiagonalRow(channel, FourSegmentChannelLayout.Unity)).ToArray();

        public ConstantTargets ConstantTargets => ConstantTargets.Broadband;

        public Type ConstantSetInterface => typeof(IInputMatrix);

        public IReadOnlyList<double> this[int index] => Rows[index];
    }
}
