using System;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// Pure tone synthesis: a tone in input bin f (row f) takes the linear gain of its own channel
    /// only. The index is not used.
    /// </summary>
    public class OutputMatricesPuretone : IOutputMatrix, IConstantSetProvider
    {
        public ConstantTargets ConstantTargets => ConstantTargets.Puretone;

        public Type ConstantSetInterface => typeof(IOutputMatrix);

        public double this[int frequency, int channel, int index] =>
            FourSegmentChannelLayout.ChannelOfBin(frequency) == channel ? 1d : 0d;

        public double DotProduct(int frequency, int index, double[] values)
        {
            return values[FourSegmentChannelLayout.ChannelOfBin(frequency)];
        }
    }
}
