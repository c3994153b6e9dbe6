using System;

namespace CYNORIA.FenleRel
{
    /// <summary>
    /// Base of the typed scalars: holds one value that can be read and replaced.
    /// </summary>
    public abstract class Scalar<T> : IScalar<T> where T : struct, IEquatable<T>
    {
        protected Scalar(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public abstract Scalar<T> Clone();

        object ICloneable.Clone() => Clone();
    }
}
