namespace ProFit.Framework.Components
{
    /// <summary>
    /// Writable form of the calculator; the side indexer replaces the read-only one from both
    /// bases.
    /// </summary>
    public interface IBinauralValueCalculator<T>
        : IReadOnlyBinauralValueCalculator<T>,
        IPair<T>
    {
        /// <summary>
        /// Gets or sets the value with the specified <paramref name="side"/>.
        /// </summary>
        /// <param name="side">The side from which to get or set the value.</param>
        /// <returns>The value on the specified <paramref name="side"/>.</returns>
        new T this[FittingSide side] { get; set; }
    }
}
