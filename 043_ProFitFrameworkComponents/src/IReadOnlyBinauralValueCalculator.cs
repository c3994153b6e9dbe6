using System;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Read-only pair with a computed Binaural value, so the FittingSide indexer can also answer
    /// Binaural.
    /// </summary>
    public interface IReadOnlyBinauralValueCalculator<T> : IReadOnlyPair<T>
    {
        /// <summary>
        /// Gets the binaural value, calculated from <see cref="IReadOnlyPair{T}.Left"/> and <see cref="IReadOnlyPair{T}.Right"/>.
        /// </summary>
        /// <returns>The binaural value.</returns>
        T Binaural { get; }

        /// <summary>
        /// Gets the value with the specified <paramref name="side"/>.
        /// </summary>
        /// <param name="side">The side from which to get the value.</param>
        /// <returns>The value on the specified <paramref name="side"/>.</returns>
        new T this[FittingSide side] { get; }

        /// <summary>
        /// Occurs when any component of the binaural value changes.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<T>> BinauralValueChanged;

        /// <summary>
        /// Occurs when the value on any side changes, including Binaural.
        /// </summary>
        event EventHandler<SingleSideValueChangedEventArgs<T>> SideValueChanged;

        /// <summary>
        /// Occurs when the value on any side changes.
        /// </summary>
        /// <remarks>
        /// This event is a combination of <see cref="BinauralValueChanged"/> and
        /// <see cref="SideValueChanged"/>.
        /// </remarks>
        event EventHandler<FittingSideValueChangedEventArgs<T>> AnyValueChanged;
    }
}
