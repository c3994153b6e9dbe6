using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.SelfCheck
{
    /// <summary>
    /// Defines a feature that allows for applying self check settings.
    /// </summary>
    public interface ISelfCheckFeature : IFeature
    {
        /// <summary>
        /// Gets the self check stimulus level.
        /// </summary>
        IReadOnlyAcousticValuePair<double> SelfCheckStimulusLevel { get; }
    }
}
