using System;
using System.Linq;
using System.Numerics;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// Broadband synthesis for output at the 24 channel centres: each channel's gain goes to its own
    /// centre.
    /// </summary>
    public class OutputMatrixBroadband24By24 : IInputMatrix<Complex[]>, IConstantSetProvider
    {
        private static readonly Complex[][] Rows = Enumerable.Range(0, FourSegmentChannelLayout.ChannelCount)
            .Select(channel => FourSegmentChannelLayout.DiagonalRow(channel, 1d).Select(w => new Complex(w, 0d)).ToArray()).ToArray();

        public ConstantTargets ConstantTargets => ConstantTargets.Broadband;

        public Type ConstantSetInterface => typeof(IInputMatrix<Complex[]>);

        public Complex[] this[int index] => Rows[index];
    }
}
