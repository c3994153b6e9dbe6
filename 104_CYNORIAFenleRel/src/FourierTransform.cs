using MathNet.Numerics.IntegralTransforms;

namespace CYNORIA.FenleRel
{
    /// <summary>
    /// Discrete Fourier transform of a complex vector, in place: the forward transform is unscaled and the inverse
    /// includes the 1/N. The transform itself is MathNet.Numerics' Fourier transform.
    /// </summary>
    public sealed class FourierTransform
    {
        private int _length;

        /// <summary>
        /// Sets the transform length; vectors passed to <see cref="Run"/> are resized to it.
        /// </summary>
        public void Initialize(int length)
        {
            _length = length;
        }

        public void Run(ComplexVector vector, bool inverse = false)
        {
            if (_length > 0 && vector.Length != _length)
            {
                vector.Resize(_length);
            }

            if (inverse)
            {
                Fourier.Inverse(vector.Value, FourierOptions.Matlab);
            }
            else
            {
                Fourier.Forward(vector.Value, FourierOptions.Matlab);
            }
        }
    }
}
