using System;
using System.Linq;
using System.Numerics;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// Broadband synthesis: row c spreads the amplitude of channel c's gain over its 100 Hz output
    /// bins.
    /// </summary>
    public class OutputMatrixBroadband24By100 : IInputMatrix<Complex[]>, IConstantSetProvider
    {
        private static readonly Complex[][] Rows = Enumerable.Range(0, FourSegmentChannelLayout.ChannelCount)
            .Select(channel => FourSegmentChannelLayout.ChannelRow(channel, 1d).Select(w => new Complex(w, 0d)).ToArray()).ToArray();

        public ConstantTargets ConstantTargets => ConstantTargets.Broadband;

        public Type ConstantSetInterface => typeof(IInputMatrix<Complex[]>);

        public Complex[] this[int index] => Rows[index];
    }
}
