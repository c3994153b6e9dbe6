/*
 * Wraps a Math.NET linear interpolation built once from paired x and y samples; each Interpolate
 * call evaluates that interpolation at the given x.
 */
using System.Collections.Generic;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public class LinearInterpolator : IInterpolator
    {
        private readonly IInterpolation _interpolationMethod;

        public LinearInterpolator(IEnumerable<double> xValues, IEnumerable<double> yValues)
        {
            _interpolationMethod = MathNet.Numerics.Interpolate.Linear(xValues, yValues);
        }

        public double Interpolate(double xValue)
        {
            return _interpolationMethod.Interpolate(xValue);
        }
    }
}
