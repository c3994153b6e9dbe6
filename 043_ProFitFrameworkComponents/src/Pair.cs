using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Factory class for <see cref="Pair"/> objects.
    /// </summary>
    public static class Pair
    {
        /// <summary>
        /// Creates a <see cref="Pair{T}"/> object by initializing the objects for both sides.
        /// </summary>
        /// <param name="factoryFunc">The factory function to create objects for a specific side.</param>
        /// <typeparam name="T">The type of the objects in the pair.</typeparam>
        /// <returns>The new <see cref="Pair{T}"/> object.</returns>
        public static Pair<T> Create<T>(Func<Dormerex2Side, T> factoryFunc)
        {
            // Left is always created before Right.
            return new Pair<T>(factoryFunc(Dormerex2Side.Left), factoryFunc(Dormerex2Side.Right));
        }

        /// <summary>
        /// Creates a <see cref="Pair{T}"/> object by initializing the objects on only supplied sides.
        /// </summary>
        /// <param name="fittingSide">The sides that should be initialized in the <see cref="Pair{T}"/>.</param>
        /// <param name="factoryFunc">The factory function to create objects for a specific side.</param>
        /// <typeparam name="T">The type of the objects in the pair.</typeparam>
        /// <returns>The new <see cref="Pair{T}"/> object.</returns>
        public static Pair<T> CreateWithSides<T>(FittingSide fittingSide, Func<Dormerex2Side, T> factoryFunc)
        {
            var pair = new Pair<T>();

            // Sides not included stay at default(T).
            if (fittingSide.IsSideIncluded(Dormerex2Side.Left))
            {
                pair.Left = factoryFunc(Dormerex2Side.Left);
            }

            if (fittingSide.IsSideIncluded(Dormerex2Side.Right))
            {
                pair.Right = factoryFunc(Dormerex2Side.Right);
            }

            return pair;
        }
    }
    
    /// <summary>
    /// A container of two objects of the same type that holds an object for each side of the head.
    /// </summary>
    /// <typeparam name="T">The type of the objects in the pair.</typeparam>
    [DebuggerDisplay("{Left} L|R {Right}")]
    public class Pair<T> : IPair<T>, IReadOnlyPair<T>
    {
        /// <inheritdoc />
        public T Left { get; set; }

        /// <inheritdoc />
        public T Right { get; set; }
        
        /// <summary>
        /// Creates an instance of <seealso cref="Pair{T}"/>.
        /// </summary>
        public Pair() { }
        
        /// <summary>
        /// Creates an instance of <seealso cref="Pair{T}"/>.
        /// </summary>
        /// <param name="left">The object for the left side of the head.</param>
        /// <param name="right">The object for the right side of the head.</param>
        public Pair(T left, T right)
        {
            Left = left;
            Right = right;
        }
        /// <inheritdoc />
        public FittingSide SupportedSide => NonDefaultSide;

        /// <summary>
        /// Gets the object at the provided side.
        /// </summary>
        /// <param name="side">The desired object.</param>
        public T this[FittingSide side]
        {
            get => GetValue(side);
            set => SetValue(side, value);
        }

        /// <summary>
        /// Gets the object at the provided side.
        /// </summary>
        public T this[Dormerex2Side side]
        {
            get =>
                side switch
                {
                    Dormerex2Side.Left => Left,
                    Dormerex2Side.Right => Right,
                    _ => throw new ArgumentException("Invalid Side")
                };
            set
            {
                switch (side)
                {
                    case Dormerex2Side.Left:
                        Left = value; break;
                    case Dormerex2Side.Right:
                        Right = value; break;
                    default:
                        throw new ArgumentException("Invalid Side");
                }
            }
        }

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator()
        {
            // Default values such as null or 0 are skipped, so an int pair of (0, 5) yields only
            // 5.
            if (!Equals(Left, default(T)))
            {
                yield return Left;
            }
            if (!Equals(Right, default(T)))
            {
                yield return Right;
            }
        }

        /// <inheritdoc />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets the object at the provided side.
        /// </summary>
        /// <param name="side">The desired object.</param>
        /// <returns>The object at the provided side.</returns>
        public T GetValue(FittingSide side)
        {
            // Binaural and None are rejected here; only a single side can be read.
            return side switch
            {
                FittingSide.Left => Left,
                FittingSide.Right => Right,
                _ => throw new ArgumentException("Invalid Side")
            };
        }
        
        /// <summary>
        /// Gets the object at the provided side.
        /// </summary>
        /// <param name="side">The desired object.</param>
        /// <returns>The object at the provided side.</returns>
        public T GetValue(Dormerex2Side side)
        {
            return side switch
            {
                Dormerex2Side.Left => Left,
                Dormerex2Side.Right => Right,
                _ => throw new ArgumentException("Invalid Side")
            };
        }
        
        /// <summary>
        /// Sets the object at the provided side.
        /// </summary>
        /// <param name="side">The side to set the object for.</param>
        /// <param name="value">The object to set.</param>
        protected void SetValue(FittingSide side, T value)
        {
            switch (side)
            {
                // Any side other than the three listed, including None, is ignored without
                // writing.
                default:
                    return;
                case FittingSide.Binaural:
                    Left = value;
                    Right = value;
                    break;
                case FittingSide.Left:
                    Left = value;
                    break;
                case FittingSide.Right:
                    Right = value;
                    break;
            }
        }
        
        /// <summary>
        /// Sets the object at the provided side.
        /// </summary>
        /// <param name="side">The side to set the object for.</param>
        /// <param name="value">The object to set.</param>
        public void SetValue(Dormerex2Side side, T value)
        {
            // Unknown sides are ignored here, unlike the indexer, which throws.
            switch (side)
            {
                case Dormerex2Side.Left:
                    Left = value;
                    break;
                case Dormerex2Side.Right:
                    Right = value;
                    break;
            }
        }

        /// <summary>
        /// Sets the object for both sides.
        /// </summary>
        /// <param name="left">The object for the left side.</param>
        /// <param name="right">The object for the right side.</param>
        public void SetValues(T left, T right)
        {
            Left = left;
            Right = right;
        }

        /// <summary>
        /// Converts the objects in this pair into a new type using the provided converter on each object.
        /// </summary>
        /// <param name="converter">The converter to perform the type conversion.</param>
        /// <typeparam name="TOutput">The new type parameter.</typeparam>
        public IPair<TOutput> Convert<TOutput>(SideConverter<T, TOutput> converter)
        {
            // A null side stays default and the converter is not called for it; value types are
            // never null, so they are always converted.
            var leftOut = Equals(Left, null) ? default : converter(Left, Dormerex2Side.Left);
            var rightOut = Equals(Right, null) ? default : converter(Right, Dormerex2Side.Right);
            return new Pair<TOutput>(leftOut, rightOut);
        }
        
        /// <summary>
        /// Converts the objects in this pair into a new type using the provided converter on each object.
        /// </summary>
        /// <param name="converter">The converter to perform the type conversion.</param>
        /// <typeparam name="TOutput">The new type parameter.</typeparam>
        public IPair<TOutput> Convert<TOutput>(Converter<T, TOutput> converter)
        {
            var leftOut = Equals(Left, null) ? default : converter(Left);
            var rightOut = Equals(Right, null) ? default : converter(Right);
            return new Pair<TOutput>(leftOut, rightOut);
        }

        /// <summary>
        /// Iterates over all values in the pair, returning true if all values match the condition specified by the check.
        /// </summary>
        /// <param name="predicate">The predicate function to be checked on each object in the pair.</param>
        public bool Both(SideConverter<T, bool> predicate)
        {
            // Unlike the other helpers, the predicate also receives null sides; Both stops after a
            // false left and Either after a true left.
            return predicate(Left, Dormerex2Side.Left) && predicate(Right, Dormerex2Side.Right);
        }

        /// <summary>
        /// Iterates over all values in the pair, returning true if any value match the condition specified by the check.
        /// </summary>
        /// <param name="predicate">The predicate function to be checked on each object in the pair.</param>
        public bool Either(SideConverter<T, bool> predicate)
        {
            return predicate(Left, Dormerex2Side.Left) || predicate(Right, Dormerex2Side.Right);
        }
        
        /// <summary>
        /// Gets the side that is true according te a predicate function where more than one side may return true.
        /// </summary>
        /// <param name="predicate">The predicate function to be checked on each object in the pair.</param>
        /// <returns>A side where true was returned from the predicate.</returns>
        public FittingSide GetTrueSide(SideConverter<T, bool> predicate)
        {
            // Null sides count as false without calling the predicate; for example, true on both
            // gives Binaural, on only Right gives Right.
            bool leftCheck = !Equals(Left, null) && predicate(Left, Dormerex2Side.Left);
            bool rightCheck = !Equals(Right, null) && predicate(Right, Dormerex2Side.Right);
            return leftCheck && rightCheck
                ? FittingSide.Binaural
                : leftCheck
                    ? FittingSide.Left
                    : rightCheck
                        ? FittingSide.Right
                        : FittingSide.None;
        }
        
        /// <summary>
        /// Gets the side that is true according te a predicate function where more than one side may return true.
        /// </summary>
        /// <param name="predicate">The predicate function to be checked on each object in the pair.</param>
        /// <returns>A side where true was returned from the predicate.</returns>
        public FittingSide GetTrueSide(Converter<T, bool> predicate)
        {
            bool leftCheck = !Equals(Left, null) && predicate(Left);
            bool rightCheck = !Equals(Right, null) && predicate(Right);
            return leftCheck && rightCheck
                ? FittingSide.Binaural
                : leftCheck
                    ? FittingSide.Left
                    : rightCheck
                        ? FittingSide.Right
                        : FittingSide.None;
        }

        /// <inheritdoc />
        public FittingSide NonDefaultSide => GetTrueSide((t, _) => !Equals(t, default(T)));

        /// <inheritdoc />
        public IReadOnlyPair<T> ViewFrom(FittingSide side)
        {
            // Returns a new pair; the excluded side is default, so writes to the view do not reach
            // this pair.
            return side switch
            {
                FittingSide.Binaural => new Pair<T>(Left, Right),
                FittingSide.Left => new Pair<T>(Left, default), 
                FittingSide.None => new Pair<T>(default, default),
                FittingSide.Right => new Pair<T>(default, Right),
                _ => throw new ArgumentException("Invalid Side")
            };
        }

        /// <inheritdoc cref="ViewFrom(FittingSide)"/>
        public IReadOnlyPair<T> ViewFrom(Dormerex2Side side)
        {
            return side switch
            {
                Dormerex2Side.Left => new Pair<T>(Left, default),
                Dormerex2Side.None => new Pair<T>(default, default),
                Dormerex2Side.Right => new Pair<T>(default, Right),
                _ => throw new ArgumentException("Invalid Side")
            };
        }

        /// <summary>
        /// Enumerates the objects contained in this pair struct. First item is in the right pair second item is the left pair.
        /// </summary>
        /// <returns>A enumerable object containing the items in this struct.</returns>
        public IEnumerable<T> Enumerate()
        {
            // We reverse SR1, SR2
            if (Right is not null)
            {
                yield return Right;
            }
            if (Left is not null)
            {
                yield return Left;
            }
        }

        /// <summary>
        /// Performs an action for each side in this pair.
        /// </summary>
        /// <param name="action">The action to perform for each side.</param>
        public void ForEachSide(SideAction<T> action)
        {
            // Only null sides are skipped here; default value types such as 0 are still passed to
            // the action.
            if (!Equals(Left, null))
            {
                action(Left, Dormerex2Side.Left);
            }
            if (!Equals(Right, null))
            {
                action(Right, Dormerex2Side.Right);
            }
        }
    }
}
