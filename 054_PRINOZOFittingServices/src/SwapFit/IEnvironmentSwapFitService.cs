using System.Collections.Generic;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit
{
    /// <summary>
    /// Maps the source aid's presets onto this aid's presets and copies their environments.
    /// </summary>
    public interface IEnvironmentSwapFitService
    {
        IReadOnlyList<PresetMapping> GeneratePresetMapping(IVirtualHearingAid sourceVha, bool isDuringReceiverChange = false);

        void SwapFitForNonMusic(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap);

        void SwapFitForMusic(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap);
    }
}
