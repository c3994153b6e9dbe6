using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// The maximum level applied in one preset, recalculated on demand.
    /// </summary>
    public interface IAppliedMaximumLevelAccess : IDependencyResolutionListener
    {
        void ForceRefresh();
    }
}
