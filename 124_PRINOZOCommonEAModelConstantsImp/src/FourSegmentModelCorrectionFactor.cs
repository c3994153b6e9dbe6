/*
 * Supplies 2.2 as the IModelCorrectionFactor constant with target All, so it answers lookups for
 * the default, Puretone and Broadband targets alike.
 */
using System;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    public class FourSegmentModelCorrectionFactor : IModelCorrectionFactor, IConstantSetProvider
    {
        public ConstantTargets ConstantTargets => ConstantTargets.All;
        public Type ConstantSetInterface => typeof(IModelCorrectionFactor);

        public double Value => 2.2;        
    }
}
