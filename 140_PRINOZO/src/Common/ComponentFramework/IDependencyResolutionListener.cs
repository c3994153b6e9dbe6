namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Implemented by components that want to be told once their dependencies have been set.
    /// </summary>
    public interface IDependencyResolutionListener
    {
        void OnDependenciesResolved();
    }
}
