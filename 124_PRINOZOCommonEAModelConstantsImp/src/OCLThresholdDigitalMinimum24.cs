using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// The output limit of each of the 24 channels can be lowered to 40 dB below digital full scale.
    /// </summary>
    public class OCLThresholdDigitalMinimum24 : IOCLThresholdDigitalMinimum, IConstantSetProvider
    {
        private static readonly double[] MinimumValues = Enumerable.Repeat(-40d, 24).ToArray();

        public ConstantTargets ConstantTargets => ConstantTargets.All;

        public Type ConstantSetInterface => typeof(IOCLThresholdDigitalMinimum);

        public IEnumerable<double> OCLThresholdMinValues => MinimumValues;
    }
}
