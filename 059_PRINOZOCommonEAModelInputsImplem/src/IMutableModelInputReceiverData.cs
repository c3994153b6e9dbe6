using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    /// <summary>
    /// Receiver data that can be replaced as a whole, as when the receiver is changed.
    /// </summary>
    public interface IMutableModelInputReceiverData : IModelInputReceiverData
    {
        void SetAllReceiverData(Spectrum hearClear2Response, Spectrum systemSaturation, Spectrum receiverSensitivity);
    }
}
