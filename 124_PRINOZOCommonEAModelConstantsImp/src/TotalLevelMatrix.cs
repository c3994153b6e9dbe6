using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// The total input level sums the power of all 100 input bins with unit weight (Q8).
    /// </summary>
    public class TotalLevelMatrix : ITotalLevelMatrix, IConstantSetProvider
    {
        private static readonly double[] ChannelValues = Enumerable.Repeat(FourSegmentChannelLayout.Unity, 100).ToArray();

        public ConstantTargets ConstantTargets => ConstantTargets.All;

        public Type ConstantSetInterface => typeof(ITotalLevelMatrix);

        public IReadOnlyList<double> Values => ChannelValues;
    }
}
