namespace PRINOZO.VirtualFitting.Binaural.Framework
{
    /// <summary>
    /// A component told when its binaural dependencies (members marked <see cref="NeedsBinauralDependencyAttribute"/>)
    /// have been resolved, and when the two hearing aids are disconnected again.
    /// </summary>
    public interface IBinauralDependencyResolutionListener
    {
        void OnDependenciesResolved();

        void OnBinauralDisconnectReferences();
    }
}
