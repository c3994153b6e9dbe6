namespace PRINOZO.VirtualFitting.Features.Framework
{
    /// <summary>
    /// Marks a feature of the virtual hearing aid: a component that a <see cref="FeatureFactory"/> creates and the
    /// hearing aid holds.
    /// </summary>
    public interface IFeature
    {
    }
}
