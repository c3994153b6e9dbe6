/*
 * Blends the instrument values of several response points into one set using inverse-distance
 * weights with exponent 3. Interpolate collects each point's distance, turns the distances into
 * weights with ConvertDistancesToNormalizedWeights, and then sums weight times value per parameter
 * key across all points. Lists of doubles or ints are combined element by element and come out as
 * doubles. Double scalars are summed directly, and values of any other type are skipped. An empty
 * input returns an empty set.
 */
namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;

    public class InverseDistanceWeightingInterpolationStrategy : IInterpolationStrategy
    {
        /// <summary>
        /// A larger exponent lets nearer points dominate more; at 3, a point at distance 1
        /// outweighs one at distance 2 by 8 to 1.
        /// </summary>
        private const double _alpha = 3.0;

        public DigitalInstrumentValues Interpolate(IEnumerable<ResponsePointDistance> responsePointDistances)
        {
            var responsePointDistancesArray = responsePointDistances.ToArray();
            if (!responsePointDistancesArray.Any())
            {
                return new DigitalInstrumentValues();
            }

            var distances = new double[responsePointDistancesArray.Length];
            for (var i = 0; i < responsePointDistancesArray.Length; i++)
            {
                distances[i] = responsePointDistancesArray[i].DistanceToReponsePoint;
            }

            var weights = ConvertDistancesToNormalizedWeights(distances);
            var result = new DigitalInstrumentValues();

            // now apply the weighting to the points
            for (var i = 0; i < responsePointDistancesArray.Length; i++)
            {
                foreach (var value in responsePointDistancesArray[i].ResponsePoint.InstrumentValues)
                {
                    // Int lists are converted to doubles so that weighted sums can hold fractions.
                    var paramValues = value.Value as IList<double> ??
                                          (value.Value as IList<int>)?.AsReadOnlyList()
                                                                    .SelectToList(data => Convert.ToDouble(data, CultureInfo.InvariantCulture));
                    if (paramValues != null)
                    {
                        // Must be a multi-element value
                        var paramValue = new List<double>(paramValues.Count);
                        for (var p = 0; p < paramValues.Count; p++)
                        {
                            paramValue.Add(paramValues[p] * weights[i]);
                        }

                        // Check to see if there is an existing value to add to
                        if (result.ContainsKey(value.Key))
                        {
                            // Later points add onto the running total. The length comes from the
                            // first stored list, so extra elements in a later list are dropped and
                            // a shorter list throws.
                            var existingValue = (IList<double>)result[value.Key];
                            var finalValue = new double[existingValue.Count];

                            for (var df = 0; df < existingValue.Count; df++)
                            {
                                finalValue[df] = existingValue[df] + paramValue[df];
                            }

                            // The replacement is an array, which still satisfies the IList<double>
                            // cast when a further point adds to it.
                            result[value.Key] = finalValue;
                        }
                        else
                        {
                            result.Add(value.Key, paramValue);
                        }
                    }
                    else if (value.Value is double)
                    {
                        // Must be a single-element value
                        var paramValue = (double)value.Value * weights[i];
                        if (result.ContainsKey(value.Key))
                        {
                            // The key's first stored value must also have been a double for this
                            // cast to succeed.
                            result[value.Key] = (double)result[value.Key] + paramValue;
                        }
                        else
                        {
                            result.Add(value.Key, paramValue);
                        }
                    }
                }
            }

            return result;
        }

        private static IReadOnlyList<double> ConvertDistancesToNormalizedWeights(IEnumerable<double> distancesToPoints)
        {
            var distanceArray = distancesToPoints.ToArray();
            var result = new double[distanceArray.Length];

            // zero is a special case that means the point was on top of the original point. We apply 100% of the
            // point's values and zero for all others.
            if (distanceArray.Any(x => x.ApproximatelyEquals(0)))
            {
                for (var i = 0; i < distanceArray.Length; i++)
                {
                    // Each point within tolerance of zero gets weight 1 and every other point gets
                    // 0, so a single coincident point's values pass through unchanged.
                    result[i] = distanceArray[i].ApproximatelyEquals(0) ? 1 : 0;
                }

                return result;
            }

            // Use formula Wi = (1 / distance from response point).^alpha
            double denominator = 0.0;

            var numerators = new double[distanceArray.Length];
            for (int i = 0; i < distanceArray.Length; i++)
            {
                // For distances 1 and 2, the raw weights are 1 and 0.125, summing to 1.125.
                numerators[i] = 1.0 / Math.Pow(distanceArray[i], _alpha);
                denominator += numerators[i];
            }

            // Normalize the weights by dividing each one by the sum of all weights
            var weightsDen = 1.0 / denominator;
            // Continuing the example, the weights become about 0.889 and 0.111, so values 10 and
            // 20 blend to about 11.11.
            for (var i = 0; i < distanceArray.Length; ++i)
            {
                result[i] = numerators[i] * weightsDen;
            }

            return result;
        }
    }
}
