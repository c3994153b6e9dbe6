using System.Collections.Generic;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit
{
    /// <summary>
    /// A swap fit step that copies one feature's per-preset settings along the preset map.
    /// </summary>
    public interface ISwapFitFeatureWithPresetsSubService : ISwapFitSubService
    {
        void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange);
    }
}
