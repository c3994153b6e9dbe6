namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// Recalculates the maximum applied level of every preset of a volume control.
    /// </summary>
    public interface IAppliedMaximumLevelFeatureAccess
    {
        void ForceRefresh();
    }
}
