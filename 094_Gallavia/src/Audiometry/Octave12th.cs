/*
 * Builds Curve objects whose points sit on a fixed, ascending frequency list running from Hz200 to
 * Hz8000, which Octave12thWide extends upward. fromLevelStrings turns level strings into points
 * against the wide list, then picks the class by how many strings arrived. Each public constructor
 * binds its own frequency list to the points before handing both to Curve.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace Gallavia.Audiometry
{
    public class Octave12th : Curve
    {
        /// <summary>
        /// Holds 65 entries in ascending order, filled by the static constructor. Octave12thWide
        /// copies it once, as the start of its own list, so an entry added or removed here shifts
        /// every later index there.
        /// </summary>
        public static List<IFrequency> FREQUENCIES;

        /// <summary>
        /// Points are always built against the 73-entry wide list, whatever the input length.
        /// Exactly 73 strings yield an Octave12thWide; any other count, such as 65, yields a plain
        /// Octave12th holding the same points.
        /// </summary>
        public static ICurve fromLevelStrings(List<string> levelStrings)
        {
            List<IPoint> points = Point.toPoints(Octave12thWide.FREQUENCIES_WIDE, levelStrings);
            if (levelStrings.Count != Octave12thWide.FREQUENCIES_WIDE.Count)
            {
                return new Octave12th(points);
            }
            return new Octave12thWide(points);
        }

        static Octave12th()
        {
            FREQUENCIES = new List<IFrequency>();
            FREQUENCIES.Add(Frequency.Hz200);
            FREQUENCIES.Add(Frequency.Hz210);
            FREQUENCIES.Add(Frequency.Hz225);
            FREQUENCIES.Add(Frequency.Hz235);
            FREQUENCIES.Add(Frequency.Hz250);
            FREQUENCIES.Add(Frequency.Hz265);
            FREQUENCIES.Add(Frequency.Hz280);
            FREQUENCIES.Add(Frequency.Hz300);
            FREQUENCIES.Add(Frequency.Hz315);
            FREQUENCIES.Add(Frequency.Hz335);
            FREQUENCIES.Add(Frequency.Hz355);
            FREQUENCIES.Add(Frequency.Hz375);
            FREQUENCIES.Add(Frequency.Hz400);
            FREQUENCIES.Add(Frequency.Hz420);
            FREQUENCIES.Add(Frequency.Hz450);
            FREQUENCIES.Add(Frequency.Hz470);
            FREQUENCIES.Add(Frequency.Hz500);
            FREQUENCIES.Add(Frequency.Hz530);
            FREQUENCIES.Add(Frequency.Hz560);
            FREQUENCIES.Add(Frequency.Hz595);
            FREQUENCIES.Add(Frequency.Hz630);
            FREQUENCIES.Add(Frequency.Hz670);
            FREQUENCIES.Add(Frequency.Hz710);
            FREQUENCIES.Add(Frequency.Hz750);
            FREQUENCIES.Add(Frequency.Hz800);
            FREQUENCIES.Add(Frequency.Hz840);
            FREQUENCIES.Add(Frequency.Hz900);
            FREQUENCIES.Add(Frequency.Hz945);
            FREQUENCIES.Add(Frequency.Hz1000);
            FREQUENCIES.Add(Frequency.Hz1060);
            FREQUENCIES.Add(Frequency.Hz1120);
            FREQUENCIES.Add(Frequency.Hz1190);
            FREQUENCIES.Add(Frequency.Hz1250);
            FREQUENCIES.Add(Frequency.Hz1335);
            FREQUENCIES.Add(Frequency.Hz1400);
            FREQUENCIES.Add(Frequency.Hz1500);
            FREQUENCIES.Add(Frequency.Hz1600);
            FREQUENCIES.Add(Frequency.Hz1680);
            FREQUENCIES.Add(Frequency.Hz1800);
            FREQUENCIES.Add(Frequency.Hz1890);
            FREQUENCIES.Add(Frequency.Hz2000);
            FREQUENCIES.Add(Frequency.Hz2120);
            FREQUENCIES.Add(Frequency.Hz2240);
            FREQUENCIES.Add(Frequency.Hz2380);
            FREQUENCIES.Add(Frequency.Hz2500);
            FREQUENCIES.Add(Frequency.Hz2670);
            FREQUENCIES.Add(Frequency.Hz2800);
            FREQUENCIES.Add(Frequency.Hz3000);
            FREQUENCIES.Add(Frequency.Hz3150);
            FREQUENCIES.Add(Frequency.Hz3365);
            FREQUENCIES.Add(Frequency.Hz3550);
            FREQUENCIES.Add(Frequency.Hz3775);
            FREQUENCIES.Add(Frequency.Hz4000);
            FREQUENCIES.Add(Frequency.Hz4240);
            FREQUENCIES.Add(Frequency.Hz4500);
            FREQUENCIES.Add(Frequency.Hz4760);
            FREQUENCIES.Add(Frequency.Hz5000);
            FREQUENCIES.Add(Frequency.Hz5340);
            FREQUENCIES.Add(Frequency.Hz5600);
            FREQUENCIES.Add(Frequency.Hz6000);
            FREQUENCIES.Add(Frequency.Hz6300);
            FREQUENCIES.Add(Frequency.Hz6725);
            FREQUENCIES.Add(Frequency.Hz7100);
            FREQUENCIES.Add(Frequency.Hz7550);
            FREQUENCIES.Add(Frequency.Hz8000);
        }

        /// <summary>
        /// Passes true as Curve's third argument. Octave12thWide reaches Curve only through this
        /// constructor, so the wide curve gets this flag, while the public constructor below uses
        /// Curve's two-argument form.
        /// </summary>
        protected Octave12th(List<IPoint> points, List<IFrequency> frequencies) : base(points, frequencies, true)
        {
        }

        public Octave12th(List<IPoint> points) : base(points, FREQUENCIES)
        {
        }
    }
}
