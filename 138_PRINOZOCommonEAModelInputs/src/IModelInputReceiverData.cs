using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The receiver's sensitivity, the output at digital full scale in dB SPL, and the response of
    /// its receiver filter where one is fitted.
    /// </summary>
    public interface IModelInputReceiverData : IModelChangeNotifier
    {
        Spectrum ReceiverSensitivity { get; }

        Spectrum HearClear2Response { get; }
    }
}
