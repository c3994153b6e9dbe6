using System;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;

using MathNet.Numerics.Interpolation;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation
{
    public class CubicSplineHelper
    {
        /// <summary>
        /// Spectrum frequencies become the spline knots, so they must be ascending and number at
        /// least 3.
        /// </summary>
        public static double[] Interpolate(Spectrum sampleData, double[] targetFrequencies)
        {
            return Interpolate(
                sampleData.Frequencies.Select(x => (double)x).ToArray(),
                sampleData.Values.ToArray(),
                targetFrequencies);
        }

        public static double[] Interpolate(double[] xValuesSample, double[] yValuesSample, double[] xValuesNew)
        {
            // One spline is built from the samples, then evaluated at each requested x. Points
            // outside the sample range are extrapolated by the end cubic pieces.
            var interpolation = InterpolateNotAKnotSorted(xValuesSample, yValuesSample);

            var y = new double[xValuesNew.Length];

            for (var i = 0; i < xValuesNew.Length; i++)
            {
                y[i] = interpolation.Interpolate(xValuesNew[i]);
            }

            return y;
        }

        /// <summary>
        /// <para>
        /// Interpolates with a spline with not-a-knot boundary condition. Data points must be sorted. Only works for vectors of size >= 3.
        /// You may use Interpolate if you want to create a spline from unsorted data but it is a lot slower and the API is more obscure.
        /// </para>
        /// </summary>
        /// <param name="x">A sorted array of values, must be of size >= 3</param>
        public static CubicSpline InterpolateNotAKnotSorted(double[] x, double[] y)
        {
            if (x.Length != y.Length)
            {
                throw new ArgumentException("All vectors must have the same dimensionality.");
            }

            if (x.Length < 3)
            {
                throw new ArgumentException("The given array is too small. It must be at least 3 long.", nameof(x));
            }

            // This sets up a tridiagonal system for the knot slopes. b, c and d are the sub-, main
            // and super-diagonals, and a is the right-hand side.
            var n = x.Length;
            var a = new double[n];
            var b = new double[n];
            var c = new double[n];
            var d = new double[n];

            // Fit to a not-a-knot cubic spline
            // left boundary conditions
            double h0 = x[1] - x[0];
            double h1 = x[2] - x[1];
            double h2 = x[2] - x[0];
            double s0 = (y[1] - y[0]) / h0;
            double s1 = (y[2] - y[1]) / h1;

            // The first row expresses that the third derivative is continuous at x[1]. Only the
            // first two intervals enter, and b[0]=0 keeps the matrix tridiagonal.
            b[0] = 0;
            c[0] = h1;
            d[0] = h2;
            a[0] = ((h0 + 2 * h2) * h1 * s0 + Math.Pow(h0, 2) * s1) / h2;
            // right boundary conditions
            double hk = x[n - 1] - x[n - 2];
            double hkk = x[n - 2] - x[n - 3];
            double hn = x[n - 1] - x[n - 3];
            double sk = (y[n - 1] - y[n - 2]) / hk;
            double skk = (y[n - 2] - y[n - 3]) / hkk;
            // The last row is the mirror of the first, for continuity of the third derivative at
            // x[n-2]. Setting d[n-1]=0 closes the system.
            b[n - 1] = hn;
            c[n - 1] = hkk;
            d[n - 1] = 0;
            a[n - 1] = (Math.Pow(hk, 2) * skk + (2 * hn + hk) * hkk * sk) / hn;
            // fit the cubic spline
            for (int j = 1; j < x.Length - 1; j++)
            {
                double hi = x[j] - x[j - 1];
                double hj = x[j + 1] - x[j];
                double di = y[j] - y[j - 1];
                double dj = y[j + 1] - y[j];
                double si = di / hi;
                double sj = dj / hj;
                // Each interior row is the standard condition for equal second derivatives at knot
                // j, in slope form.
                b[j] = hj;
                c[j] = 2 * (x[j + 1] - x[j - 1]);
                d[j] = hi;
                a[j] = 3 * (si * hj + sj * hi);
            }

            // Solve system
            var k = SolveTridiagonal(b, c, d, a);

            // Return
            return CubicSpline.InterpolateHermiteSorted(x, y, k);
        }

        /// <summary>
        /// Solving tridiagonal linear systems.
        /// </summary>
        static double[] SolveTridiagonal(double[] a, double[] b, double[] c, double[] d)
        {
            // This is the Thomas algorithm without pivoting. It overwrites b and d in place and
            // divides by zero if a pivot vanishes, for example when knots repeat.
            for (var i = 1; i < a.Length; i++)
            {
                var m = a[i] / b[i - 1];
                b[i] = b[i] - m * c[i - 1];
                d[i] = d[i] - m * d[i - 1];
            }

            var result = new double[a.Length];

            result[result.Length - 1] = d[d.Length - 1] / b[b.Length - 1];

            for (var i = result.Length - 2; i >= 0; i--)
            {
                result[i] = (d[i] - c[i] * result[i + 1]) / b[i];
            }

            return result;
        }
    }
}
