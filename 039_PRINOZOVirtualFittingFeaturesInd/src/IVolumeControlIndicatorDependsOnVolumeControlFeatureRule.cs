namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// A rule that enables a volume control indicator by the volume control feature.
    /// </summary>
    public interface IVolumeControlIndicatorDependsOnVolumeControlFeatureRule
    {
        void Apply(bool isDeserializing);
    }
}
