/*
 * Defines a string-backed enumeration of target audiences on top of StringEnumerationBase, with
 * one static read-only instance per known audience and conversions to and from plain strings. Each
 * instance wraps the string passed to its constructor, and that is the value that converts back to
 * a string. The wrapped string often differs from the property name by spaces or letter case, and
 * in a few cases by wording. Code that matches values from a service must therefore compare
 * against the wrapped string, not the property name.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Resources.GlobalResources
{
	/// <summary>
	/// Strongly typed TargetAudiences enumeration class derived from StringEnumerationBase.  This returns strongly typed fields
	/// from SOAP service enumerators, using lowercase to match the capitalized WCF Serialization names (such as Default, ZenrovioUSA, etc).
	/// </summary>
	public class TargetAudiences : StringEnumerationBase<TargetAudiences>
    {
        /// <summary>
        /// Initializes a new instance of the TargetAudiences class.
        /// </summary>
        /// <param name="TargetAudiences">The TargetAudiences name (for example, 'Default' or 'Zenrovio USA')</param>
        public TargetAudiences(string TargetAudiences) : base(TargetAudiences) {}

        /// <summary>
        /// Implicit cast from TargetAudiences -> string
        /// </summary>
        /// <param name="targetAudiences">Target Audiences enumeration object to cast</param>
        public static implicit operator string(TargetAudiences targetAudiences) { return targetAudiences.Name; }

        /// <summary>
        /// Explicit cast from string -> TargetAudiences
        /// </summary>
        /// <param name="targetAudience">Target Audiences Name</param>
        public static explicit operator TargetAudiences(string targetAudience) 
        {
            // Every cast builds a fresh instance, even for a string that matches a static
            // property, so ReferenceEquals with that property is false; any value equality comes
            // from StringEnumerationBase. Any string is accepted, including one that no property
            // uses.
            return new TargetAudiences(targetAudience);
        }

		#region Static Readonly TargetAudiences instances to reduce enumeration instantiation boilerplate and bugs.

		/// <summary>
		///     Returns the static instance of TargetAudiences named "Default".
		/// </summary>
		public static TargetAudiences Default { get; } = new TargetAudiences("Default");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioUSA".
		/// </summary>
		public static TargetAudiences ZenrovioUSA { get; } = new TargetAudiences("Zenrovio USA");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioAustralia".
		/// </summary>
		public static TargetAudiences ZenrovioAustralia { get; } = new TargetAudiences("Zenrovio Australia");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioBenelux".
		/// </summary>
		public static TargetAudiences ZenrovioBenelux { get; } = new TargetAudiences("Zenrovio Benelux");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioBrazil".
		/// </summary>
		public static TargetAudiences ZenrovioBrazil { get; } = new TargetAudiences("Zenrovio Brazil");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioBulgaria".
		/// </summary>
		public static TargetAudiences ZenrovioBulgaria { get; } = new TargetAudiences("Zenrovio Bulgaria");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioCanadaGeneral".
		/// </summary>
		public static TargetAudiences ZenrovioCanadaGeneral { get; } = new TargetAudiences("Zenrovio Canada General");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioCanadaFrench".
		/// </summary>
		public static TargetAudiences ZenrovioCanadaFrench { get; } = new TargetAudiences("Zenrovio Canada French");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioChina".
		/// </summary>
		public static TargetAudiences ZenrovioChina { get; } = new TargetAudiences("Zenrovio China");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioColombia".
		/// </summary>
		public static TargetAudiences ZenrovioColombia { get; } = new TargetAudiences("Zenrovio Colombia");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioDenmark".
		/// </summary>
		public static TargetAudiences ZenrovioDenmark { get; } = new TargetAudiences("Zenrovio Denmark");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioEasternEurope".
		/// </summary>
		public static TargetAudiences ZenrovioEasternEurope { get; } = new TargetAudiences("Zenrovio Eastern Europe");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioFinland".
		/// </summary>
		public static TargetAudiences ZenrovioFinland { get; } = new TargetAudiences("Zenrovio Finland");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioFrance".
		/// </summary>
		public static TargetAudiences ZenrovioFrance { get; } = new TargetAudiences("Zenrovio France");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioGermany".
		/// </summary>
		public static TargetAudiences ZenrovioGermany { get; } = new TargetAudiences("Zenrovio Germany");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioGreece".
		/// </summary>
		public static TargetAudiences ZenrovioGreece { get; } = new TargetAudiences("Zenrovio Greece");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioHungary".
		/// </summary>
		public static TargetAudiences ZenrovioHungary { get; } = new TargetAudiences("Zenrovio Hungary");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioIndia".
		/// </summary>
		public static TargetAudiences ZenrovioIndia { get; } = new TargetAudiences("Zenrovio India");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioIndonesia".
		/// </summary>
		public static TargetAudiences ZenrovioIndonesia { get; } = new TargetAudiences("Zenrovio Indonesia");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioInternationalEnglish".
		/// </summary>
		public static TargetAudiences ZenrovioInternationalEnglish { get; } = new TargetAudiences("Zenrovio International English");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioInternationalSpanish".
		/// </summary>
		public static TargetAudiences ZenrovioInternationalSpanish { get; } = new TargetAudiences("Zenrovio International Spanish");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioInternationalPortuguese".
		/// </summary>
		public static TargetAudiences ZenrovioInternationalPortuguese { get; } = new TargetAudiences("Zenrovio International Portuguese");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioItaly".
		/// </summary>
		public static TargetAudiences ZenrovioItaly { get; } = new TargetAudiences("Zenrovio Italy");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioJapan".
		/// </summary>
		public static TargetAudiences ZenrovioJapan { get; } = new TargetAudiences("Zenrovio Japan");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioKorea".
		/// </summary>
		public static TargetAudiences ZenrovioKorea { get; } = new TargetAudiences("Zenrovio Korea");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioMexico".
		/// </summary>
		public static TargetAudiences ZenrovioMexico { get; } = new TargetAudiences("Zenrovio Mexico");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioNewZealand".
		/// </summary>
		public static TargetAudiences ZenrovioNewZealand { get; } = new TargetAudiences("Zenrovio New Zealand");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioNorway".
		/// </summary>
		public static TargetAudiences ZenrovioNorway { get; } = new TargetAudiences("Zenrovio Norway");

		/// <summary>
		/// Returns the static instance of TargetAudiences named "ZenrovioPoland".
		/// </summary>
		public static TargetAudiences ZenrovioPoland { get; } = new TargetAudiences("Zenrovio Poland");

		/// <summary>
		/// Returns the static instance of TargetAudiences named "ZenrovioSweden".
		/// </summary>
		public static TargetAudiences ZenrovioSweden { get; } = new TargetAudiences("Zenrovio Sweden");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioSwitzerland".
		/// </summary>
		public static TargetAudiences ZenrovioSwitzerland { get; } = new TargetAudiences("Zenrovio Switzerland");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioThailand".
		/// </summary>
		public static TargetAudiences ZenrovioThailand { get; } = new TargetAudiences("Zenrovio Thailand");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioTurkey".
		/// </summary>
		public static TargetAudiences ZenrovioTurkey { get; } = new TargetAudiences("Zenrovio Turkey");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "ZenrovioUK".
		/// </summary>
		public static TargetAudiences ZenrovioUK { get; } = new TargetAudiences("Zenrovio UK");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "Brarilio".
        /// </summary>
        public static TargetAudiences Brarilio { get; } = new TargetAudiences("Brarilio");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "BrarilioCanada".
        /// </summary>
        public static TargetAudiences BrarilioCanada { get; } = new TargetAudiences("Brarilio Canada");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "BrarilioFrance".
        /// </summary>
        public static TargetAudiences BrarilioFrance { get; } = new TargetAudiences("Brarilio France");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "BrarilioGermany".
        /// </summary>
        public static TargetAudiences BrarilioGermany { get; } = new TargetAudiences("Brarilio Germany");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "BrarilioIndia".
        /// </summary>
        public static TargetAudiences BrarilioIndia { get; } = new TargetAudiences("Brarilio India");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "BrarilioInternationalEnglish".
        /// </summary>
        public static TargetAudiences BrarilioInternationalEnglish { get; } = new TargetAudiences("Brarilio International English");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "BrarilioInternationalSpanish".
        /// </summary>
        public static TargetAudiences BrarilioInternationalSpanish { get; } = new TargetAudiences("Brarilio International Spanish");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "BrarilioInternationalPortuguese".
        /// </summary>
        public static TargetAudiences BrarilioInternationalPortuguese { get; } = new TargetAudiences("Brarilio International Portuguese");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "BrarilioItaly".
        /// </summary>
        public static TargetAudiences BrarilioItaly { get; } = new TargetAudiences("Brarilio Italy");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "BrarilioPoland".
        /// </summary>
        public static TargetAudiences BrarilioPoland { get; } = new TargetAudiences("Brarilio Poland");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "BrarilioUK".
        /// </summary>
        public static TargetAudiences BrarilioUK { get; } = new TargetAudiences("Brarilio UK");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVan".
        /// </summary>
        public static TargetAudiences TaldaVan { get; } = new TargetAudiences("TaldaVan");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanChina".
        /// </summary>
        public static TargetAudiences TaldaVanChina { get; } = new TargetAudiences("TaldaVan China");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanFrance".
        /// </summary>
        public static TargetAudiences TaldaVanFrance { get; } = new TargetAudiences("TaldaVan France");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanGermany".
        /// </summary>
        public static TargetAudiences TaldaVanGermany { get; } = new TargetAudiences("TaldaVan Germany");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanIndia".
        /// </summary>
        public static TargetAudiences TaldaVanIndia { get; } = new TargetAudiences("TaldaVan India");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanIndonesia".
        /// </summary>
        public static TargetAudiences TaldaVanIndonesia { get; } = new TargetAudiences("TaldaVan Indonesia");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanInternationalEnglish".
        /// </summary>
        public static TargetAudiences TaldaVanInternationalEnglish { get; } = new TargetAudiences("TaldaVan International English");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanInternationalSpanish".
        /// </summary>
        public static TargetAudiences TaldaVanInternationalSpanish { get; } = new TargetAudiences("TaldaVan International Spanish");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanInternationalPortuguese".
        /// </summary>
        public static TargetAudiences TaldaVanInternationalPortuguese { get; } = new TargetAudiences("TaldaVan International Portuguese");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanItaly".
        /// </summary>
        public static TargetAudiences TaldaVanItaly { get; } = new TargetAudiences("TaldaVan Italy");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanPoland".
        /// </summary>
        public static TargetAudiences TaldaVanPoland { get; } = new TargetAudiences("TaldaVan Poland");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanRussia".
        /// </summary>
        public static TargetAudiences TaldaVanRussia { get; } = new TargetAudiences("TaldaVan Russia");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanTaiwan".
        /// </summary>
        public static TargetAudiences TaldaVanTaiwan { get; } = new TargetAudiences("TaldaVan Taiwan");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanTurkey".
        /// </summary>
        public static TargetAudiences TaldaVanTurkey { get; } = new TargetAudiences("TaldaVan Turkey");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "TaldaVanUK".
        /// </summary>
        public static TargetAudiences TaldaVanUK { get; } = new TargetAudiences("TaldaVan UK");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "VA".
		/// </summary>
		public static TargetAudiences ZenrovioVA { get; } = new TargetAudiences("VA");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "Prinovan".
        /// </summary>
        public static TargetAudiences Prinovan { get; } = new TargetAudiences("Prinovan Group");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "PrinovanCanada".
        /// </summary>
        public static TargetAudiences PrinovanCanada { get; } = new TargetAudiences("Prinovan Canada");

        /// <summary>
        /// Returns the static instance of TargetAudiences named "Kind".
        /// </summary>
        public static TargetAudiences Kind { get; } = new TargetAudiences("KIND");
        
        /// <summary>
        /// Returns the static instance of TargetAudiences named "NorsatoBrazil".
        /// </summary>
        public static TargetAudiences NorsatoBrazil { get; } = new TargetAudiences("Norsato Brazil");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "Mivenix".
		/// </summary>
		public static TargetAudiences Mivenix { get; } = new TargetAudiences("Mivenix");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "Telriria".
		/// </summary>
		public static TargetAudiences Telriria { get; } = new TargetAudiences("Telriria");

		/// <summary>
		///     Returns the static instance of TargetAudiences named "SyleVo".
		/// </summary>
		public static TargetAudiences SyleVo { get; } = new TargetAudiences("SyleVo");

		#endregion
	}
}
