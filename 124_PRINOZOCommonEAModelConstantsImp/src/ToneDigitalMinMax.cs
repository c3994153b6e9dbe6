using System;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// The tone generator plays from 60 dB below digital full scale up to full scale.
    /// </summary>
    public class ToneDigitalMinMax : IToneDigitalMinMax, IConstantSetProvider
    {
        public ConstantTargets ConstantTargets => ConstantTargets.All;

        public Type ConstantSetInterface => typeof(IToneDigitalMinMax);

        public double ToneDigitalMin => -60d;

        public double ToneDigitalMax => 0d;
    }
}
