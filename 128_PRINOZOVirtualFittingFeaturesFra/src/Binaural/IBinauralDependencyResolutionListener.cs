namespace PRINOZO.VirtualFitting.Binaural.Framework
{
    /// <summary>
    /// A component told when its binaural dependencies (members marked <see cref="NeedsBinauralDependencyAttribute"/>)
    /// have been resolved.
    /// </summary>
    public interface IBinauralDependencyResolutionListener
    {
        void OnDependenciesResolved();
    }
}
