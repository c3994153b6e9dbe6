/*
 * Computes root-mean-square differences between two sets of levels: plain value lists, or lists of
 * spectra compared at shared frequencies. Each overload returns 0 when either input is null or
 * when no pair of values was compared. The spectrum overloads pool all compared pairs from all
 * spectra into a single result instead of averaging per spectrum.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Utils
{
	/// <summary>
	/// Root mean square calculator
	/// </summary>
	public class RootMeanSquareCalculator
    {
		/// <summary>
		/// Calculate
		/// </summary>
		/// <param name="input1">input spectrum</param>
		/// <param name="input2">output spectrum</param>
		/// <param name="valueCountLimit">count limit</param>
		/// <returns>double</returns>
        public static double Calculate(IReadOnlyList<double> input1, IReadOnlyList<double> input2, int valueCountLimit = 0)
        {
            if (input1 == null || input2 == null)
            {
                return 0;
            }

            // A limit of 0 or less means both lists are compared in full.
            if (valueCountLimit > 0)
            {
                // Truncation happens before the size check, so lists of different lengths still
                // pass when both hold at least valueCountLimit values.
                input1 = input1.Take(valueCountLimit).AsReadOnlyList();
                input2 = input2.Take(valueCountLimit).AsReadOnlyList();
            }

            if (input1.Count != input2.Count)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The input data sizes do not match {input1.Count} {input2.Count}"));
            }
            double total = 0;
            int count = 0;

            for (var i = 0; i < input1.Count; i++)
            {
                // Adds the squared difference, so the sign does not matter. For [1, 2] against [3,
                // 2], the total is 4, the count is 2 and the result is √2 ≈ 1.414.
                total += Math.Pow(input1[i] - input2[i], 2);
                count++;
            }

            // Guards the division when both lists are empty.
            if (count != 0)
            {
                return Math.Sqrt(total / count);
            }
            return 0;
        }

		/// <summary>
		/// Calculate
		/// </summary>
		/// <param name="inputSpectrums1">trial 1</param>
		/// <param name="inputSpectrums2">trial 2</param>
		/// <returns>double</returns>
        public static double Calculate(IReadOnlyList<Spectrum> inputSpectrums1, IReadOnlyList<Spectrum> inputSpectrums2)
        {
            if (inputSpectrums1 == null || inputSpectrums2 == null)
            {
                return 0;
            }
            double total = 0;
            int count = 0;

            // Walks the first list's count and indexes the second list by the same position, so
            // the second list must have at least as many spectra; extra spectra in it are ignored.
            for (var i = 0; i < inputSpectrums1.Count; i++)
            {
                // Only frequencies of the second spectrum that also exist in the first are
                // compared; frequencies found only in the first spectrum are ignored.
                foreach (var f in inputSpectrums2[i].Frequencies)
                {
                    double v2 = 0;

                    if (inputSpectrums1[i].TryGetValue(f, out v2))
                    {
                        total += Math.Pow(v2 - inputSpectrums2[i][f], 2);
                        count++;
                    }
                }
            }

            if (count != 0)
            {
                return Math.Sqrt(total / count);
            }
            return 0;
        }

		/// <summary>
		/// Calculate using frequency list
		/// </summary>
		/// <param name="inputSpectrums1">trial 1</param>
		/// <param name="inputSpectrums2">trial 2</param>
		/// <param name="frequencies">the frequencies</param>
		/// <returns>double</returns>
        public static double CalculateUsingFrequencyList(IReadOnlyList<Spectrum> inputSpectrums1, IReadOnlyList<Spectrum> inputSpectrums2, IEnumerable<int> frequencies)
        {
            if (inputSpectrums1 == null || inputSpectrums2 == null)
            {
                return 0;
            }
            double total = 0;
            int count = 0;

            // Only the listed frequencies are compared, and only where both spectra of a pair have
            // a value there. Duplicate frequencies in the list are counted once per occurrence.
            foreach (var f in frequencies)
            {
                // As in the other spectrum overload, the second list is indexed by the first
                // list's count, so it must be at least as long.
                for (var i = 0; i < inputSpectrums1.Count; i++)
                {
                    double v1 = 0;
                    double v2 = 0;

                    // Short-circuit evaluation means v2 is read only when the first spectrum has
                    // the frequency.
                    if (inputSpectrums1[i].TryGetValue(f, out v1) && inputSpectrums2[i].TryGetValue(f, out v2))
                    {
                        total += Math.Pow(v1 - v2, 2);
                        count++;
                    }
                }
            }

            // Returns 0 when no pair shared any listed frequency, including when the frequency
            // list is empty.
            if (count != 0)
            {
                return Math.Sqrt(total / count);
            }
            return 0;
        }
    }
}
