using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Streaming
{
    /// <summary>
    /// Provides the components required for managing gain and compression for the streaming programs. This extends
    /// the controls provided by the MECO feature to include a multi-channel equalizer with the same channel
    /// morphology as streaming. This means that the master and slave positions of the hearing aids operating the
    /// StreamingFeautre will share the same gain profile. This is different from the MECO feature where the gain
    /// profile of the slave position will be different than that of the master position.
    /// </summary>
    public interface IStreamingFeature : IFeature, IHasFeaturePresets<IStreamingFeaturePreset>
    {
        /// <summary>
        /// Gets the streaming meco controls. There appeared to never be a need for exposing the streaming meco gain/rr adjustments.
        /// </summary>
        Meco.IMecoControls StreamingMecoControls { get; }

        /// <summary> 
        /// Gets the global streaming equalizer gain. This is the equalizer gain that will be loaded into the HA as a means for providing the
        /// user with an initial gain profile for an environment. The Streaming Equalizer GUI will change the equalizer gain profile that is
        /// loaded into the instrument during a sync operation to the contents of this property.
        /// </summary>
        IReadOnlyList<double> GlobalStreamingEqualizerGain { get; }

        /// <summary>
        /// Gets a value indicating whether either a preset OR the global streaming gain is in use. This will be <c>true</c> if the global streaming
        /// gain is in use, and <c>false</c> if the values from the preset's streaming equalizer gain are in use.
        /// </summary>
        bool IsGlobalStreamingEqualizerGainInUse { get; }

        /// <summary>
        /// Resets the global and preset streaming equalizer gains to default values.
        /// </summary>
        void ResetStreamingEqualizerGain();
    }
}
