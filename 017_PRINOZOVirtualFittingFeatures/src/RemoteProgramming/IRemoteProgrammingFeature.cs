using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.RemoteProgramming
{
    /// <summary>
    /// Defines the remote programming feature contract.
    /// </summary>
    public interface IRemoteProgrammingFeature : IFeature
    {
        /// <summary>
        /// Gets a value indicating whether this instance is cloud programming enabled.
        /// </summary>
        IAdjustment<bool> IsCloudProgrammingEnabled { get; }
    }
}
