/*
 * Pairs a tone indicator with a voice indicator in one group.
 */
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public interface IDemoIndicatorGroup
    {
        IDemoIndicator ToneIndicator { get; }
        IDemoIndicator VoiceIndicator { get; }
    }
}
