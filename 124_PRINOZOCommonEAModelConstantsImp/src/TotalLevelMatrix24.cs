using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// The total input level sums the power of the 24 channel centre bins with unit weight (Q8).
    /// </summary>
    public class TotalLevelMatrix24 : ITotalLevelMatrix, IConstantSetProvider
    {
        private static readonly double[] ChannelValues = Enumerable.Repeat(FourSegmentChannelLayout.Unity, 24).ToArray();

        public ConstantTargets ConstantTargets => ConstantTargets.All;

        public Type ConstantSetInterface => typeof(ITotalLevelMatrix);

        public IReadOnlyList<double> Values => ChannelValues;
    }
}
