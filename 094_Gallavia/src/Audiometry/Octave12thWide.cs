/*
 * Extends the Octave12th frequency list with eight higher entries, Hz8500 through Hz12500, giving
 * the 73-entry list that the wide curve binds to its points.
 */
using System.Collections.Generic;

namespace Gallavia.Audiometry
{
    public class Octave12thWide : Octave12th
    {
        public static List<IFrequency> FREQUENCIES_WIDE;

        static Octave12thWide()
        {
            FREQUENCIES_WIDE = new List<IFrequency>();
            // Each element is cast to Frequency, so the base list must hold only Frequency
            // instances or this type's initialization fails with a cast error.
            foreach (Frequency frequency in Octave12th.FREQUENCIES)
            {
                FREQUENCIES_WIDE.Add(frequency);
            }
            FREQUENCIES_WIDE.Add(Frequency.Hz8500);
            FREQUENCIES_WIDE.Add(Frequency.Hz9000);
            FREQUENCIES_WIDE.Add(Frequency.Hz9500);
            FREQUENCIES_WIDE.Add(Frequency.Hz10000);
            FREQUENCIES_WIDE.Add(Frequency.Hz10600);
            FREQUENCIES_WIDE.Add(Frequency.Hz11200);
            FREQUENCIES_WIDE.Add(Frequency.Hz11800);
            FREQUENCIES_WIDE.Add(Frequency.Hz12500);
        }

        protected Octave12thWide(List<IPoint> points, List<IFrequency> frequencies) : base(points, frequencies)
        {
        }

        public Octave12thWide(List<IPoint> points) : base(points, FREQUENCIES_WIDE)
        {
        }
    }
}
