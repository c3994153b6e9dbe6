using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit
{
    /// <summary>
    /// A swap fit step that copies one feature's settings from the source aid.
    /// </summary>
    public interface ISwapFitFeatureSubService : ISwapFitSubService
    {
        void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange);
    }
}
