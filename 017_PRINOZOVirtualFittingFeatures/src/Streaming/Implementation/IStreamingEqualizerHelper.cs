using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Features.Streaming.Implementation
{
    /// <summary>
    /// Method for updating streaming equalizer gains.
    /// </summary>
    public interface IStreamingEqualizerHelper
    {
        /// <summary>
        /// Resets the streaming equalizer gains.
        /// </summary>
        void ResetStreamingEqualizerGains();
    }
}
