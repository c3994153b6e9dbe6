/*
 * Defines a closed set of frequency values as shared Frequency instances, each holding one float
 * in hertz. The static constructor builds each instance once, and the private constructor keeps
 * other code from making more, so callers pick a value by its field and can compare instances by
 * reference. The hz property exposes the stored number, generate formats it with a pattern from
 * Format.single(0), and ToString appends the unit to that text. The Octave12th classes build their
 * ordered frequency lists from these fields.
 */
namespace Gallavia.Audiometry
{
    public sealed class Frequency : IFrequency
    {
        /// <summary>
        /// Set once by the constructor and never changed, so a shared instance reads the same value
        /// from every thread and every list that holds it.
        /// </summary>
        private readonly float _hz;
        /// <summary>
        /// Each field name is a rounded label, and the number passed in the static constructor is
        /// what hz returns and generate prints: Hz1400 holds 1414.0625 and Hz5600 holds 5656.25.
        /// Code that looks up a frequency by value must match the stored number, not the name.
        /// </summary>
        public static readonly Frequency Hz250;
        public static readonly Frequency Hz500;
        public static readonly Frequency Hz750;
        public static readonly Frequency Hz1000;
        public static readonly Frequency Hz1500;
        public static readonly Frequency Hz2000;
        public static readonly Frequency Hz3000;
        public static readonly Frequency Hz4000;
        public static readonly Frequency Hz6000;
        public static readonly Frequency Hz8000;
        public static readonly Frequency Hz10000;
        public static readonly Frequency Hz12500;
        public static readonly Frequency Hz200;
        public static readonly Frequency Hz210;
        public static readonly Frequency Hz225;
        public static readonly Frequency Hz235;
        public static readonly Frequency Hz265;
        public static readonly Frequency Hz280;
        public static readonly Frequency Hz300;
        public static readonly Frequency Hz315;
        public static readonly Frequency Hz335;
        public static readonly Frequency Hz355;
        public static readonly Frequency Hz375;
        public static readonly Frequency Hz400;
        public static readonly Frequency Hz420;
        public static readonly Frequency Hz450;
        public static readonly Frequency Hz470;
        public static readonly Frequency Hz530;
        public static readonly Frequency Hz560;
        public static readonly Frequency Hz595;
        public static readonly Frequency Hz630;
        public static readonly Frequency Hz670;
        public static readonly Frequency Hz710;
        public static readonly Frequency Hz800;
        public static readonly Frequency Hz840;
        public static readonly Frequency Hz900;
        public static readonly Frequency Hz945;
        public static readonly Frequency Hz1060;
        public static readonly Frequency Hz1120;
        public static readonly Frequency Hz1190;
        public static readonly Frequency Hz1250;
        public static readonly Frequency Hz1335;
        public static readonly Frequency Hz1400;
        public static readonly Frequency Hz1600;
        public static readonly Frequency Hz1680;
        public static readonly Frequency Hz1800;
        public static readonly Frequency Hz1890;
        public static readonly Frequency Hz2120;
        public static readonly Frequency Hz2240;
        public static readonly Frequency Hz2380;
        public static readonly Frequency Hz2500;
        public static readonly Frequency Hz2670;
        public static readonly Frequency Hz2800;
        public static readonly Frequency Hz3150;
        public static readonly Frequency Hz3365;
        public static readonly Frequency Hz3550;
        public static readonly Frequency Hz3775;
        public static readonly Frequency Hz4240;
        public static readonly Frequency Hz4500;
        public static readonly Frequency Hz4760;
        public static readonly Frequency Hz5000;
        public static readonly Frequency Hz5340;
        public static readonly Frequency Hz5600;
        public static readonly Frequency Hz6300;
        public static readonly Frequency Hz6725;
        public static readonly Frequency Hz7100;
        public static readonly Frequency Hz7550;
        public static readonly Frequency Hz8500;
        public static readonly Frequency Hz9000;
        public static readonly Frequency Hz9500;
        public static readonly Frequency Hz10600;
        public static readonly Frequency Hz11200;
        public static readonly Frequency Hz11800;

        /// <summary>
        /// Runs once, before the first use of any member, and is the only place instances are
        /// created. Octave12th and Octave12thWide read these fields in their own static
        /// constructors, so each entry they add is one of the objects made here.
        /// </summary>
        static Frequency()
        {
            Hz250 = new Frequency(250f);
            Hz500 = new Frequency(500f);
            Hz750 = new Frequency(750f);
            Hz1000 = new Frequency(1000f);
            Hz1500 = new Frequency(1500f);
            Hz2000 = new Frequency(2000f);
            Hz3000 = new Frequency(3000f);
            Hz4000 = new Frequency(4000f);
            Hz6000 = new Frequency(6000f);
            Hz8000 = new Frequency(8000f);
            Hz10000 = new Frequency(10000f);
            Hz12500 = new Frequency(12750f);
            Hz200 = new Frequency(203.125f);
            Hz210 = new Frequency(210.9375f);
            Hz225 = new Frequency(226.5625f);
            Hz235 = new Frequency(234.375f);
            Hz265 = new Frequency(265.625f);
            Hz280 = new Frequency(281.25f);
            Hz300 = new Frequency(296.875f);
            Hz315 = new Frequency(312.5f);
            Hz335 = new Frequency(335.9375f);
            Hz355 = new Frequency(351.5625f);
            Hz375 = new Frequency(375f);
            Hz400 = new Frequency(398.4375f);
            Hz420 = new Frequency(421.875f);
            Hz450 = new Frequency(445.3125f);
            Hz470 = new Frequency(468.75f);
            Hz530 = new Frequency(531.25f);
            Hz560 = new Frequency(562.5f);
            Hz595 = new Frequency(593.75f);
            Hz630 = new Frequency(632.8125f);
            Hz670 = new Frequency(664.0625f);
            Hz710 = new Frequency(710.9375f);
            Hz800 = new Frequency(796.875f);
            Hz840 = new Frequency(843.75f);
            Hz900 = new Frequency(890.625f);
            Hz945 = new Frequency(945.3125f);
            Hz1060 = new Frequency(1062.5f);
            Hz1120 = new Frequency(1125f);
            Hz1190 = new Frequency(1187.5f);
            Hz1250 = new Frequency(1250f);
            Hz1335 = new Frequency(1335.9375f);
            Hz1400 = new Frequency(1414.0625f);
            Hz1600 = new Frequency(1601.5625f);
            Hz1680 = new Frequency(1679.6875f);
            Hz1800 = new Frequency(1781.25f);
            Hz1890 = new Frequency(1890.625f);
            Hz2120 = new Frequency(2117.1875f);
            Hz2240 = new Frequency(2242.1875f);
            Hz2380 = new Frequency(2375f);
            Hz2500 = new Frequency(2500f);
            Hz2670 = new Frequency(2671.875f);
            Hz2800 = new Frequency(2828.125f);
            Hz3150 = new Frequency(3148.4375f);
            Hz3365 = new Frequency(3367.1875f);
            Hz3550 = new Frequency(3562.5f);
            Hz3775 = new Frequency(3773.4375f);
            Hz4240 = new Frequency(4234.375f);
            Hz4500 = new Frequency(4492.1875f);
            Hz4760 = new Frequency(4757.8125f);
            Hz5000 = new Frequency(5000f);
            Hz5340 = new Frequency(5335.9375f);
            Hz5600 = new Frequency(5656.25f);
            Hz6300 = new Frequency(6296.875f);
            Hz6725 = new Frequency(6726.5625f);
            Hz7100 = new Frequency(7125f);
            Hz7550 = new Frequency(7554.6875f);
            Hz8500 = new Frequency(8476.5625f);
            Hz9000 = new Frequency(8984.375f);
            Hz9500 = new Frequency(9515.625f);
            Hz10600 = new Frequency(10679.6875f);
            Hz11200 = new Frequency(11312.5f);
            Hz11800 = new Frequency(11984.375f);
        }

        /// <summary>
        /// Appends the unit directly to the text generate returns, with no space between them, so a
        /// change to generate's pattern changes this text too.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}Hz", this.generate());
        }

        /// <summary>
        /// The pattern from Format.single(0) receives the stored hertz as its only argument, so it
        /// may refer to {0} and nothing higher. The digits and decimals shown come from that
        /// pattern, not from this class.
        /// </summary>
        public string generate()
        {
            return string.Format(Format.single(0), this._hz);
        }

        /// <summary>
        /// Returns the exact float given at construction, for example 296.875 for Hz300.
        /// </summary>
        public float hz
        {
            get
            {
                return this._hz;
            }
        }

        /// <summary>
        /// Private, so the fields above are the only instances that exist. Adding a frequency means
        /// adding a field and assigning it in the static constructor.
        /// </summary>
        private Frequency(float hz)
        {
            this._hz = hz;
        }
    }
}
