using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Writable pair; the new members hide the read-only ones of IReadOnlyPair so one instance
    /// serves both.
    /// </summary>
    public interface IPair<T> : IReadOnlyPair<T>
    {
        /// <summary>
        /// Gets or sets the left entity.
        /// </summary>
        /// <returns>The entity on the left side.</returns>
        new T Left { get; set; }

        /// <summary>
        /// Gets or sets the right entity.
        /// </summary>
        /// <returns>The entity on the right side.</returns>
        new T Right { get; set; }

        /// <summary>
        /// Gets or sets the entity with the specified <paramref name="side"/>.
        /// </summary>
        /// <param name="side">The side from which to get or set the entity.</param>
        /// <returns>The entity on the specified <paramref name="side"/>.</returns>
        new T this[FittingSide side] { get; set; }

        /// <summary>
        /// Gets or sets the entity with the specified <paramref name="side"/>.
        /// </summary>
        /// <param name="side">The side from which to get or set the entity.</param>
        /// <returns>The entity on the specified <paramref name="side"/>.</returns>
        new T this[Side side] { get; set; }

        /// <summary>
        /// Sets the <see cref="Left"/> and <see cref="Right"/>
        /// </summary>
        /// <param name="left">The value to be set on <see cref="Left"/></param>
        /// <param name="right">The value to be set on <see cref="Right"/></param>
        void SetValues(T left, T right);
    }
}
