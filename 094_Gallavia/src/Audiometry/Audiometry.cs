/*
 * Audiometry types pair hearing levels with a fixed, ordered set of test frequencies and convert
 * them to and from space-separated text. Point.toPoints turns level strings into points by
 * position and skips "_" placeholders. Audiogram.fromLevelStrings then picks the ten- or
 * twelve-frequency curve from the string count. The Curve constructor keeps only the points whose
 * frequency is in its list, in that list's order. Adapter.generate writes a curve back out with
 * "_" for each frequency that has no point, so its output has the same layout that
 * fromLevelStrings reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace Gallavia.Audiometry {
    ////////////////////////////////////////////////////////////////////////////////
    // Class <UTIL>
    public sealed class Format {
        /// <summary>
        /// Builds a format item for the given argument index with one decimal place; for example
        /// single(1) yields "{1:0.0}", which prints 25f as "25.0".
        /// </summary>
        public static string single(int position) {
            return "{" + position + ":0.0}";
        }
    }
    public sealed class Point : IPoint {
        /// <summary>
        /// Marks a frequency with no measured level; toPoints skips it on input and
        /// Adapter.generate writes it on output.
        /// </summary>
        public static readonly string UNDERSCORE = "_";

        private IFrequency _frequency;
        private float _db;

        ////////////////////////////////////////////////////////////////////////////////
        // HELPER METHODS
        public static List<IPoint> toPoints(List<IFrequency> frequencies, List<string> strings) {
            return toPoints(frequencies, strings, false);
        }
        /// <summary>
        /// Pairs the i-th string with the i-th frequency and parses it with the invariant culture,
        /// so "35.5" reads the same in every locale. j advances even when an item is skipped, so a
        /// "_" keeps later values aligned: ["20", "_", "30"] with the standard list gives points at
        /// 250 Hz and 750 Hz. Strings beyond the frequency count are ignored. With isDense every
        /// unparsable item, "_" included, is rethrown; otherwise only failures on items other than
        /// "_" are.
        /// </summary>
        public static List<IPoint> toPoints(List<IFrequency> frequencies, List<string> strings, bool isDense) {
            List<IPoint> points = new List<IPoint>();
            int j = 0;
            foreach (var item in strings) {
                try {
                    if (j >= frequencies.Count) break;
                    points.Add(
                        new Point(
                            frequencies[j],
                            System.Convert.ToSingle(item, CultureInfo.InvariantCulture)
                        )
                    );
                } catch (System.Exception ex) {
                    if (isDense) throw ex;
                    if (!item.Equals(UNDERSCORE)) throw ex;
                }
                j++;
            }

            return points;
        }

        public IFrequency frequency {
            get { return _frequency; }
        }

        public float dB {
            get { return _db; }
        }

        public override string ToString() {
            // A point at 25f prints as "( <frequency>, 25.0dB )"; no culture is passed here, so
            // the decimal separator follows the current culture, unlike in Adapter.generate.
            return string.Format("( {0}, " + Format.single(1) + "dB )", frequency.ToString(), _db);
        }

        public Point(IFrequency frequency, float db) {
            _frequency = frequency;
            _db = db;
        }
    }
    public abstract class Curve : ICurve {

        protected List<IFrequency> _frequencies;
        protected List<IPoint> _points;
        protected bool _useSession;

        public List<IPoint> points {
            get { return _points; }
        }

        /// <summary>
        /// Joins each point's text with single spaces, with no leading or trailing space; the
        /// foreach casts each entry to Point.
        /// </summary>
        public override string ToString() {
            string toString = "";
            foreach (Point point in _points) {
                toString += (toString.Equals("") ? "" : " ") + point.ToString();
            }
            return toString;
        }

        ////////////////////////////////////////////////////////////////////////////////
        // Constructors

        protected Curve(List<IPoint> points, List<IFrequency> frequencies)
            : this(points, frequencies, false) {
        }

        /// <summary>
        /// Walks the frequency list in order and scans all given points for each entry. The result
        /// therefore follows the frequency order whatever the input order, and points at
        /// frequencies outside the list are dropped. A second point at the same frequency throws
        /// ArgumentException naming "points". _frequencies holds the list object that was passed
        /// in.
        /// </summary>
        protected Curve(List<IPoint> points, List<IFrequency> frequencies, bool isDense) {
            _frequencies = frequencies;
            _points = new List<IPoint>();

            foreach (Frequency frequency in frequencies) {
                bool wasAdded = false;
                foreach (Point point in points) {
                    if (point.frequency == frequency) {
                        if (wasAdded) {
                            throw new System.ArgumentException(
                                    string.Format("Duplicate frequency ({0}) in Curve constructor", point.frequency.ToString()),
                                    "points");
                        }
                        _points.Add(point);
                        wasAdded = true;
                    }
                }
            }
        }
    }
    public class Audiogram : Curve {
        public static List<IFrequency> FREQUENCIES = new List<IFrequency>();

        /// <summary>
        /// Fills the ten standard frequencies from 250 Hz to 8000 Hz in ascending order; curves and
        /// the narrow adapter follow this order.
        /// </summary>
        static Audiogram() {
            FREQUENCIES.Add(Frequency.Hz250);
            FREQUENCIES.Add(Frequency.Hz500);
            FREQUENCIES.Add(Frequency.Hz750);
            FREQUENCIES.Add(Frequency.Hz1000);
            FREQUENCIES.Add(Frequency.Hz1500);
            FREQUENCIES.Add(Frequency.Hz2000);
            FREQUENCIES.Add(Frequency.Hz3000);
            FREQUENCIES.Add(Frequency.Hz4000);
            FREQUENCIES.Add(Frequency.Hz6000);
            FREQUENCIES.Add(Frequency.Hz8000);
        }

        /// <summary>
        /// The strings are always parsed against the twelve wide frequencies first, and only a
        /// count of exactly twelve yields AudiogramWide. Any other count gives an Audiogram, whose
        /// constructor drops points above 8000 Hz. For example, thirteen strings parse the first
        /// twelve and then keep ten.
        /// </summary>
        public static ICurve fromLevelStrings(List<string> levelStrings) {
            List<IPoint> points = Point.toPoints(AudiogramWide.FREQUENCIES_WIDE, levelStrings);
            if (levelStrings.Count != AudiogramWide.FREQUENCIES_WIDE.Count) {
                return new Audiogram(points);
            }
            return new AudiogramWide(points);
        }

        protected Audiogram(List<IPoint> points, List<IFrequency> frequencies)
            : base(points, frequencies) {
        }
        protected Audiogram(List<IPoint> points, List<IFrequency> frequencies, bool isDense)
            : base(points, frequencies, isDense) {
        }

        /// <summary>
        /// Keeps only points at the ten standard frequencies; any 10000 Hz or 12500 Hz point is
        /// discarded.
        /// </summary>
        public Audiogram(List<IPoint> points)
            : base(points, FREQUENCIES) {
        }

        public class Adapter : IAudiogramAdapter {
            private List<IFrequency> _frequencies;

            public Adapter()
                : this(FREQUENCIES) {
            }

            /// <summary>
            /// Each slot starts as "_" and is replaced by the level of a matching point, formatted
            /// invariantly with one decimal; if several points matched, the last one wins. With the
            /// narrow adapter and points 250 Hz → 20 and 1000 Hz → 35.5, the result is "20.0 _ _
            /// 35.5 _ _ _ _ _ _".
            /// </summary>
            public string generate(ICurve audiogram) {
                string[] levelStrings = new string[_frequencies.Count];
                int i = 0;

                foreach (Frequency frequency in _frequencies) {
                    levelStrings[i] = Point.UNDERSCORE;
                    foreach (Point point in audiogram.points) {
                        if (point.frequency == frequency) {
                            levelStrings[i] = string.Format(CultureInfo.InvariantCulture, Format.single(0), point.dB);
                        }
                    }
                    i++;
                }

                return string.Join(" ", levelStrings);
            }

            /// <summary>
            /// Lets a subclass supply its own frequency list, which fixes the number and order of
            /// slots that generate writes.
            /// </summary>
            protected Adapter(List<IFrequency> frequencies) {
                _frequencies = frequencies;
            }
        }
    }
    public class AudiogramWide : Audiogram {
        public static List<IFrequency> FREQUENCIES_WIDE = new List<IFrequency>();

        /// <summary>
        /// Reading FREQUENCIES runs the Audiogram static constructor first, so the wide list is the
        /// ten standard frequencies followed by 10000 Hz and 12500 Hz, twelve in all.
        /// </summary>
        static AudiogramWide() {
            foreach (Frequency frequency in FREQUENCIES) {
                FREQUENCIES_WIDE.Add(frequency);
            }

            FREQUENCIES_WIDE.Add(Frequency.Hz10000);
            FREQUENCIES_WIDE.Add(Frequency.Hz12500);
        }

        protected AudiogramWide(List<IPoint> points, bool isDense)
            : base(points, FREQUENCIES_WIDE, isDense) {
        }

        public AudiogramWide(List<IPoint> points)
            : base(points, FREQUENCIES_WIDE) {
        }

        /// <summary>
        /// Runs the same generate logic over the twelve wide frequencies, so its output has twelve
        /// space-separated fields.
        /// </summary>
        public class Adapter : Audiogram.Adapter {
            public Adapter()
                : base(FREQUENCIES_WIDE) {
            }
        }
    }
}
