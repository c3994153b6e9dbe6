namespace CYNORIA.FenleRel
{
    /// <summary>
    /// One-dimensional FIR filter with a scalar denominator: y[n] = (b[0] x[n] + b[1] x[n-1] + ...) / a,
    /// with as many output samples as input samples.
    /// </summary>
    public static class Filter
    {
        public static DoubleVector Run(DoubleVector b, double a, DoubleVector x)
        {
            var y = new double[x.Length];
            for (var n = 0; n < y.Length; n++)
            {
                double sum = 0;
                for (var k = 0; k < b.Length && k <= n; k++)
                {
                    sum += b[k] * x[n - k];
                }

                y[n] = sum / a;
            }

            return y;
        }
    }
}
