using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The receiver's sensitivity, the output at digital full scale in dB SPL, the response of its
    /// receiver filter where one is fitted, and the highest output the system can give (dB SPL).
    /// </summary>
    public interface IModelInputReceiverData : IModelChangeNotifier
    {
        Spectrum ReceiverSensitivity { get; }

        Spectrum HearClear2Response { get; }

        Spectrum SystemSaturation { get; }
    }
}
