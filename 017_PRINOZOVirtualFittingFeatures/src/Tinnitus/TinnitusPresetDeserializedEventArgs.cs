/*
 * Carries to event handlers the index of a tinnitus preset whose deserialization has finished.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    public class TinnitusPresetDeserializedEventArgs: EventArgs
    {
        public TinnitusPresetDeserializedEventArgs(int presetIndex)
        {
            PresetIndex = presetIndex;
        }

        public int PresetIndex { get; }
    }
}
