// Stand-in for the outside MathNet.Filtering library (not served as a package here): its online FIR
// filter, as the acoustic model optimization's model prediction algorithm (004) calls it: a causal
// convolution of the samples with the coefficients, state carried from one call to the next.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MathNet.Filtering.FIR
{
    public class OnlineFirFilter
    {
        private readonly double[] _coefficients;
        private readonly double[] _buffer;
        private int _offset;

        public OnlineFirFilter(IList<double> coefficients)
        {
            if (coefficients == null) throw new ArgumentNullException(nameof(coefficients));
            _coefficients = coefficients.ToArray();
            _buffer = new double[_coefficients.Length];
        }

        /// <summary>y[n] = sum over k of c[k] * x[n - k], the samples before the first taken as zero.</summary>
        public double ProcessSample(double sample)
        {
            _offset = (_offset != 0) ? _offset - 1 : _coefficients.Length - 1;
            _buffer[_offset] = sample;
            var acc = 0d;
            for (int i = 0, j = _offset; i < _coefficients.Length; i++, j = (j + 1) % _coefficients.Length)
            {
                acc += _buffer[j] * _coefficients[i];
            }
            return acc;
        }

        public double[] ProcessSamples(double[] samples)
        {
            if (samples == null) return null;
            return samples.Select(ProcessSample).ToArray();
        }
    }
}
