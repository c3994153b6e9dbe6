using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    public class LinearInterpolatorFactory : IInterpolatorFactory
    {
        /// <summary>
        ///     Interpolates with the x Values and y Values using LinearInterpolator
        /// </summary>
        /// <param name="xValues">x values of Interpolation</param>
        /// <param name="yValues">y values of Interpolation</param>
        public IInterpolator CreateInterpolator(IEnumerable<double> xValues, IEnumerable<double> yValues)
        {
            // Both sequences are turned into read-only lists before the null checks, so each is
            // enumerated once and the checks apply to the converted lists.
            var xValuesFixed = xValues.AsReadOnlyList();
            var yValuesFixed = yValues.AsReadOnlyList();

            xValuesFixed.ThrowIfNull(nameof(xValues));
            yValuesFixed.ThrowIfNull(nameof(yValues));

            // x and y values pair up by index, so both lists are expected to have the same length.
            return new LinearInterpolator(xValuesFixed, yValuesFixed);
        }
    }
}
