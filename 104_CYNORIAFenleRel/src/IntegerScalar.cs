/*
 * Sealed int scalar whose constructor is private, so instances come only from the implicit
 * conversion from int; converting back to int needs an explicit cast.
 */
namespace CYNORIA.FenleRel
{
    public sealed class IntegerScalar : Scalar<int>
    {
        private IntegerScalar(int value) : base(value)
        {
        }

        public static implicit operator IntegerScalar(int value)
        {
            return new IntegerScalar(value);
        }

        public static explicit operator int(IntegerScalar scalar)
        {
            return scalar.Value;
        }

        public override Scalar<int> Clone()
        {
            return new IntegerScalar(Value);
        }
    }
}
