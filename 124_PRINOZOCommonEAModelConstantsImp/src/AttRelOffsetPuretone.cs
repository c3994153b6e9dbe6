/*
 * Supplies zero as the IAttRelOffset constant for the Puretone target, alongside the broadband
 * entry of 4.
 */
using System;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    public class AttRelOffsetPuretone : IAttRelOffset, IConstantSetProvider
    {
        public ConstantTargets ConstantTargets => ConstantTargets.Puretone;

        public Type ConstantSetInterface => typeof(IAttRelOffset);

        public double Value => 0;
    }
}
