/*
 * Wraps exactly five kneepoints of gain against input level as a read-only list. It derives an
 * expansion ratio and three compression ratios, one from each of the four segments between
 * consecutive points. Gains and InputLevels are arrays built on first access, cached, and kept in
 * kneepoint order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class InputGainKneepoints : IReadOnlyList<Kneepoint>
    {
        private readonly IReadOnlyList<Kneepoint> _kneepoints;

        private IReadOnlyList<double> _gains;
        private IReadOnlyList<double> _inputLevels;

        public InputGainKneepoints(IEnumerable<Kneepoint> kneepoints)
        {
            _kneepoints = kneepoints.AsReadOnlyList();
            _kneepoints.ThrowIfNull(nameof(kneepoints));

            // Exactly five points are required, because the ratio properties index positions 0 to
            // 4.
            if (_kneepoints.Count != 5)
            {
                throw new System.ArgumentException($"5 points required for input gain kneepoints", nameof(kneepoints));
            }
        }

        public int Count => _kneepoints.Count;

        public IEnumerator<Kneepoint> GetEnumerator()
        {
            return _kneepoints.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public Kneepoint this[int index] => _kneepoints[index];

        public IReadOnlyList<double> Gains => ThreadSafe.LazyInit(ref _gains, () => _kneepoints.Select(kneepoint => kneepoint.Gain).ToArray());

        public IReadOnlyList<double> InputLevels => ThreadSafe.LazyInit(ref _inputLevels, () => _kneepoints.Select(kneepoint => kneepoint.InputLevel).ToArray());

        /// <summary>
        /// Each ratio uses one segment: ExpansionRatio uses points 0–1, and the compression ratios
        /// use points 1–2, 2–3 and 3–4.
        /// </summary>
        public double ExpansionRatio
        {
            get { return CalculateRatio(_kneepoints[1], _kneepoints[0]); }
        }

        public double CompressionRatio1
        {
            get { return CalculateRatio(_kneepoints[2], _kneepoints[1]); }
        }

        public double CompressionRatio2
        {
            get { return CalculateRatio(_kneepoints[3], _kneepoints[2]); }
        }

        public double CompressionRatio3
        {
            get { return CalculateRatio(_kneepoints[4], _kneepoints[3]); }
        }

        private static double CalculateRatio(Kneepoint kneepoint1, Kneepoint kneepoint2)
        {
            // Output level is input plus gain, so 1 / (slope + 1) is the change in input per unit
            // change in output. Example: (50 dB input, 30 dB gain) and (70 dB input, 20 dB gain)
            // give a slope of -0.5 and a ratio of 2. Swapping the arguments leaves the result
            // unchanged.
            double slope = (kneepoint1.Gain - kneepoint2.Gain) / (kneepoint1.InputLevel - kneepoint2.InputLevel);
            return 1.0 / (slope + 1.0);
        }
    }
}
