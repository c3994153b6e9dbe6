using System;

namespace CYNORIA.FenleRel
{
    /// <summary>
    /// Wrapper class around the boolean type
    /// </summary>
    public sealed class BooleanScalar : Scalar<Boolean>
    {
        /// <summary>
        /// Instances come only from the implicit conversion from Boolean.
        /// </summary>
        private BooleanScalar(Boolean value) : base(value) { }

        /// <summary>
        /// Implicitly cast a BooleanScalar instance to a boolean
        /// </summary>
        /// <param name="scalar">The scalar instance to cast</param>
        public static implicit operator Boolean(BooleanScalar scalar) {
            // Unwraps the stored boolean value.
            return scalar.Value;
        }

        /// <summary>
        /// Implicitly cast a boolean value to a BooleanScalar
        /// </summary>
        /// <param name="value">The boolean value to cast</param>
        public static implicit operator BooleanScalar(Boolean value) {
            // Each conversion creates a new wrapper instance.
            return new BooleanScalar(value);
        }

        /// <summary>
        /// Creates and returns a new instance that is a clone of this instance
        /// </summary>
        /// <returns>A clone of this instance</returns>
        public override Scalar<Boolean> Clone() {
            // A new wrapper with the same value is returned.
            return new BooleanScalar(Value);
        }
    }
}
