using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Streaming
{
    /// <summary>
    /// Contains the MECO parameters (except for OCLPlus) that are required to support streaming.
    /// </summary>
    public interface IStreamingFeaturePreset : IFeaturePreset
    {
        /// <summary>
        /// Gets the preset streaming equalizer gain. This is the equalizer gain that gets loaded into the instrument when this preset is selected
        /// if the user has updated the streaming equalizer gain in the GUI and there's not a more specific equalizer gain profile that should
        /// take priority according to the hierarchy of preset streaming, global streaming, or factory presets.
        /// </summary>
        IReadOnlyList<double> PresetStreamingEqualizerGain { get; }

        /// <summary>
        /// Resets the streaming equalizer gains to default values.
        /// </summary>
        void ResetStreamingEqualizerGain();
    }
}
