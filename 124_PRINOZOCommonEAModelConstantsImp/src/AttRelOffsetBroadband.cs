/*
 * Supplies the fixed value 4 as the IAttRelOffset constant, keyed to the Broadband target so that
 * broadband lookups find it.
 */
using System;
using PRINOZO.Common.EAModel.Constants;


namespace PRINOZO.Common.EAModel.Constants.Implementation
{
	public class AttRelOffsetBroadband : IAttRelOffset, IConstantSetProvider
	{
        public ConstantTargets ConstantTargets => ConstantTargets.Broadband;

        public Type ConstantSetInterface => typeof(IAttRelOffset);

		public double Value => 4d;
	}
}
