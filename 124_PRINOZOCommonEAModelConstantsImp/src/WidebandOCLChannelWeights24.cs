using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// Every channel weighs the same in the wideband output limit.
    /// </summary>
    public class WidebandOCLChannelWeights24 : IWidebandOCLChannelWeight24, IConstantSetProvider
    {
        private static readonly double[] ChannelValues = Enumerable.Repeat(0d, 24).ToArray();

        public ConstantTargets ConstantTargets => ConstantTargets.All;

        public Type ConstantSetInterface => typeof(IWidebandOCLChannelWeight24);

        public IReadOnlyList<double> Values => ChannelValues;
    }
}
