using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// Receiver data that also knows the system saturation with the output limit boost on (dB SPL).
    /// </summary>
    public interface IModelInputOclPlusSystemSaturation
    {
        Spectrum SystemSaturationOclPlus { get; }
    }
}
