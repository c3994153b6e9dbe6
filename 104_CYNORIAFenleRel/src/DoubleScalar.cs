/*
 * Wraps a single double as a Scalar<double>. Instances are created only through the implicit
 * conversion from double and read back with an explicit cast, and Clone makes a new wrapper
 * holding the same value.
 */
using JetBrains.Annotations;

namespace CYNORIA.FenleRel
{
    public sealed class DoubleScalar : Scalar<double>
    {
        private DoubleScalar(double value)
			: base(value)
		{
		}

		#region Implicit Conversion Operator
        [NotNull]
		public static implicit operator DoubleScalar(double value) 
		{
			return new DoubleScalar(value);
		}
 
        public static explicit operator double(DoubleScalar scalar)
        {
            return scalar.Value;
        }

        #endregion


        #region Cloning
        public override Scalar<double> Clone()
        {
            return new DoubleScalar(Value);
        } 
        #endregion
    }
}
