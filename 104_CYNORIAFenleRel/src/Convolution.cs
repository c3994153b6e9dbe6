using System;
using System.Numerics;
namespace CYNORIA.FenleRel
{
    /// <summary>
    /// Performs Convolution
    /// </summary>
    public static class Convolution
    {
        /// <summary>
        /// Convolves two vectors of real numbers u and v
        /// </summary>
        /// <param name="u">vector u.</param>
        /// <param name="v">vector v.</param>
        /// <returns>The result of convolving u and v.</returns>
        public static DoubleVector Convolve(DoubleVector u, DoubleVector v)
        {
if(u==null)
    throw new ArgumentNullException(nameof(u));
            if(v==null)
    throw new ArgumentNullException(nameof(v));

            var uLength = u.Length;
            var vLength = v.Length;

            // A full linear convolution of lengths m and n has m + n - 1 samples.
            var maxLength = uLength + vLength - 1;

            // The transform length is the smallest power of two that holds the full linear result,
            // so the circular convolution done by the transform does not wrap around. Example:
            // lengths 5 and 4 give maxLength 8, log2(8) = 3, so fftLength is 8. Lengths 5 and 5
            // give 9, which rounds up to 16.
            var fftLength = (int) (Math.Pow(2, Math.Ceiling(Math.Log10(maxLength) / Math.Log10(2))));

            var uForDft = (ComplexVector)u;
            var vForDft = (ComplexVector)v;

            // Both inputs are zero-padded to the same power-of-two length, because the transform
            // is initialized for exactly that length and the element-wise product needs equal
            // lengths.
            uForDft.Resize(fftLength);
            vForDft.Resize(fftLength);

            var dft = new FourierTransform();
            dft.Initialize(fftLength);

            dft.Run(uForDft, false);
            dft.Run(vForDft, false);

            // Element-wise multiplication in the frequency domain corresponds to convolution in
            // the time domain.
            var multiply = uForDft * vForDft;

            // The inverse transform is run in place on the product.
            dft.Run(multiply, true);

            // Only the real parts are kept. For real inputs the imaginary parts of the inverse are
            // expected to be rounding residue.
            var convolvedPart = (DoubleVector) multiply;

            // The padding beyond the linear result length is dropped.
            convolvedPart.Resize(maxLength);

            return convolvedPart;
        }

        /// <summary>
        /// Deconvolve u and v
        /// </summary>
        /// <param name="u">vector u.</param>
        /// <param name="v">vector v.</param>
        /// <param name="removeHighFrequency">Whether the frequency components around the middle of the spectrum are removed.</param>
        /// <returns>The result of deconvolve u and v.</returns>
        public static DoubleVector Deconvolve(DoubleVector u, DoubleVector v, Boolean removeHighFrequency = false)
        {
            if (u == null)
                throw new ArgumentNullException(nameof(u));
            if (v == null)
                throw new ArgumentNullException(nameof(v));
            // u and v must be the same length, because both are padded to one transform length
            // derived from u.
            if (u.Length != v.Length)
                throw new ArgumentOutOfRangeException(nameof(v), "Vectors u and v should be of the same length.");

            // The length is twice the next power of two at or above u's length. Example: length 5
            // gives 8, so fftLength is 16.
            var fftLength = GetFftLength(u) * 2;

            var uComplexVector = (ComplexVector) u;
            var vComplexVector = (ComplexVector) v;

            uComplexVector.Resize(fftLength);
            vComplexVector.Resize(fftLength);

            var dft = new FourierTransform();
            dft.Initialize(fftLength);
            dft.Run(uComplexVector, false);
            dft.Run(vComplexVector,false);
            vComplexVector.Resize(fftLength);

            if (removeHighFrequency)
            {
                // This zeroes up to 101 bins centred on fftLength / 2, limited to the indices that
                // lie inside the vector.
                for (var i = Math.Max(0, fftLength / 2 - 50); i <= Math.Min(fftLength - 1, fftLength / 2 + 50); i++)
                {
                    vComplexVector[i] = 0;
                }
            }
            // V times conj(U) divided by |U|^2 is V / U written with a real denominator. Adding
            // double.Epsilon keeps the denominator nonzero in bins where U is exactly zero.
            var deconvolved = vComplexVector * uComplexVector.ConjugateVector / ( uComplexVector * uComplexVector.ConjugateVector + double.Epsilon);
            // The first ten frequency bins are forced to zero before the inverse transform.
            for (var i = 0; i < 10; i++)
            {
                deconvolved[i] = 0;
            }

            // The last nine frequency bins are forced to zero before the inverse transform.
            for (var i = deconvolved.Length - 9; i <  deconvolved.Length; i++)
            {
                deconvolved[i] = deconvolved[i] * 0;
            }
            dft.Run(deconvolved, true);
            // Only the first half of u's length is returned. Example: u of length 10 yields 5
            // samples.
            deconvolved.Resize(u.Length / 2);
            return (DoubleVector) deconvolved;
        }

        private static int GetFftLength<T>(IVector<T> vector) where T : new()
        {
            // This rounds the length up to a power of two. Example: 5 gives 8, and 8 stays 8.
            return (int) Math.Pow(2, Math.Ceiling(Math.Log(vector.Length, 2)));
        }
    }
}
