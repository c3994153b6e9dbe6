namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// What an attribute marking a dependency tells the <see cref="DependencyResolver"/>.
    /// </summary>
    public interface INeedsDependencyAttribute
    {
        /// <summary>
        /// A required member left without a candidate makes resolution fail.
        /// </summary>
        bool Required { get; }

        /// <summary>
        /// A rebindable member is set again on every resolution, even when it already holds a value.
        /// </summary>
        bool Rebindable { get; }
    }
}
