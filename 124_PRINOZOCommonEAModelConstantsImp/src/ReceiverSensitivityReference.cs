using System;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// Receiver sensitivities are given as the output at digital full scale, so no reference is added.
    /// </summary>
    public class ReceiverSensitivityReference : IReceiverSensitivityReference, IConstantSetProvider
    {
        public ConstantTargets ConstantTargets => ConstantTargets.All;

        public Type ConstantSetInterface => typeof(IReceiverSensitivityReference);

        public double Value => 0d;
    }
}
