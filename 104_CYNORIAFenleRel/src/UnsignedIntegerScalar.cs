/*
 * Sealed uint scalar built only through the implicit conversion from uint, because the constructor
 * is private; Clone returns a new instance holding the same value.
 */
namespace CYNORIA.FenleRel
{
    public sealed class UnsignedIntegerScalar : Scalar<uint>
    {
        private UnsignedIntegerScalar(uint value) : base(value)
        {
        }

        public static implicit operator UnsignedIntegerScalar(uint value)
        {
            return new UnsignedIntegerScalar(value);
        }

        public static explicit operator uint(UnsignedIntegerScalar scalar)
        {
            return scalar.Value;
        }

        public override Scalar<uint> Clone()
        {
            return new UnsignedIntegerScalar(Value);
        }
    }
}
