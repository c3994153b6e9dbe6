/*
 * Applies music adaptation for one firmware channel index to a given hearing aid configuration,
 * tied to a preset through IHasPresetIndex.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Features.AEC
{
    public interface IMusicAdaptationApplier : IHasPresetIndex
    {
        void ApplyMusicAdaptation(int firmwareChannelIndex, IHearingAidConfiguration hearingAidConfiguration);
    }
}
