using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    /// <summary>
    /// Receiver data of a product whose output limit can be boosted, with the saturation for that
    /// case.
    /// </summary>
    public class ModelInputOclPlusReceiverData : ModelInputReceiverData, IModelInputOclPlusSystemSaturation
    {
        public ModelInputOclPlusReceiverData(Spectrum receiverSensitivity, Spectrum hearClear2Response, Spectrum systemSaturation, Spectrum systemSaturationOclPlus)
            : base(receiverSensitivity, hearClear2Response, systemSaturation)
        {
            SystemSaturationOclPlus = systemSaturationOclPlus;
        }

        public Spectrum SystemSaturationOclPlus { get; set; }
    }
}
