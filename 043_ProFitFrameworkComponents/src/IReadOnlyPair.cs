using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Defines a read-only container of <typeparamref name="T"/> instances, one for each <see cref="FittingSide"/>.
    /// </summary>
    /// <typeparam name="T">Type of container elements.</typeparam>
    public interface IReadOnlyPair<T> : IEnumerable<T>
    {
        /// <summary>
        /// Gets the element with the specified <paramref name="side"/>.
        /// </summary>
        /// <param name="side">The side for which to retrieve the element.</param>
        /// <returns>The element with the specified <paramref name="side"/>.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="side"/> does not exist in the class definition or is <see cref="FittingSide.Undefined"/> or <see cref="FittingSide.None"/>.
        /// </exception>
        T this[FittingSide side] { get; }

        /// <summary>
        /// Gets the element with the specified <paramref name="side"/>.
        /// </summary>
        /// <param name="side">The side for which to retrieve the element.</param>
        /// <returns>The element with the specified <paramref name="side"/>.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="side"/> does not exist in the class definition or is <see cref="Side.None"/>.
        /// </exception>
        T this[Side side] { get; }

        /// <summary>
        /// Gets the element for <see cref="FittingSide.Left"/>.
        /// </summary>
        T Left { get; }

        /// <summary>
        /// Gets the element for <see cref="FittingSide.Right"/>
        /// </summary>
        T Right { get; }

        /// <summary>
        /// Gets the side supported by this instance.
        /// </summary>
        FittingSide SupportedSide { get; }

        /// <summary>
        /// Determines whether this instance is true on all sides using function pointer: TReturnType TReturnTypeName(TInputType input).
        /// When the side of the element is needed for further calculations, use the <see cref="SideConverter{TInput, TOutput}"/>
        /// overload.
        /// </summary>
        /// <returns>
        /// True, if this instance is true on all sides, otherwise False.
        /// </returns>
        bool Both(SideConverter<T, bool> predicate);

        /// <summary>
        /// Determines whether this instance is true on either of its sides using function pointer: TReturnType TReturnTypeName(TInputType input).
        /// When the side of the element is needed for further calculations, use the <see cref="SideConverter{TInput, TOutput}"/>
        /// overload.
        /// </summary>
        /// <returns>
        /// True, if this instance is true on either side, otherwise False.
        /// </returns>
        bool Either(SideConverter<T, bool> predicate);

        /// <summary>
        /// Converts to <see cref="IPair{TOutput}"/> by applying <paramref name="converter"/> to each side.
        /// </summary>
        /// <typeparam name="TOutput">The output element type.</typeparam>
        /// <param name="converter">The converter function pointer: TReturnType TReturnTypeName(TInputType input).
        /// When the side of the element is needed for further calculations, use the <see cref="SideConverter{TInput, TOutput}"/>
        /// overload.</param>
        /// <returns>The converted pair.</returns>
        IPair<TOutput> Convert<TOutput>(Converter<T, TOutput> converter);
        /// <summary>
        /// Same as the Converter overload but passes each element's side to the converter.
        /// </summary>
        IPair<TOutput> Convert<TOutput>(SideConverter<T, TOutput> converter);

        /// <summary>
        /// Gets an enumerable of elements from <see cref="Left"/> to <see cref="Right"/>.
        /// </summary>
        /// <returns>An enumerable of elements from <see cref="Left"/> to <see cref="Right"/>.</returns>
        IEnumerable<T> Enumerate();

        /// <summary>
        /// Gets an enumerator from <see cref="Left"/> to <see cref="Right"/>.
        /// </summary>
        /// <returns>An enumerator from <see cref="Left"/> to <see cref="Right"/>.</returns>
        new IEnumerator<T> GetEnumerator();

        /// <summary>
        /// Returns the side whose element satisfies the predicate, expressed as a FittingSide.
        /// </summary>
        FittingSide GetTrueSide(SideConverter<T, bool> predicate);
        /// <summary>
        /// Same as the side-aware overload, without passing the side to the predicate.
        /// </summary>
        FittingSide GetTrueSide(Converter<T, bool> predicate);

        /// <summary>
        /// Creates a one-sided view of this pair from the specified <paramref name="side"/>.
        /// </summary>
        /// <param name="side">The side from which to get the value(s).</param>
        IReadOnlyPair<T> ViewFrom(FittingSide side);

        /// <summary>
        /// Safely gets each side with action method: TReturnType TReturnTypeName(TInputType input)
        /// </summary>
        void ForEachSide(SideAction<T> action);

        /// <summary>
        /// Side-typed counterpart of ViewFrom(FittingSide).
        /// </summary>
        IReadOnlyPair<T> ViewFrom(Side side);
    }
}
