namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// Groups TargetAudience values into brand families. Each check is an explicit list of values,
    /// so a value added to TargetAudience belongs to no family until it is listed in one of these
    /// methods.
    /// </summary>
    public static class TargetAudienceExtensions
    {
        /// <summary>
        /// Matches Default plus every regional and partner Zenrovio value. No value appears in more
        /// than one of these lists, so at most one family check returns true for a given audience.
        /// </summary>
        public static bool IsZenrovio(this TargetAudience targetAudience)
        {
            // Default counts as Zenrovio, so an unset or default audience gets Zenrovio behaviour.
            // It is the only value here that carries no brand name.
            return targetAudience == TargetAudience.Default
            || targetAudience == TargetAudience.ZenrovioUSA
            || targetAudience == TargetAudience.ZenrovioAfrica
            || targetAudience == TargetAudience.ZenrovioAustralia
            || targetAudience == TargetAudience.ZenrovioBenelux
            || targetAudience == TargetAudience.ZenrovioBrazil
            || targetAudience == TargetAudience.ZenrovioCanada
            || targetAudience == TargetAudience.ZenrovioChina
            || targetAudience == TargetAudience.ZenrovioColombia
            || targetAudience == TargetAudience.ZenrovioFrance
            || targetAudience == TargetAudience.ZenrovioGermany
            || targetAudience == TargetAudience.ZenrovioIndia
            || targetAudience == TargetAudience.ZenrovioItaly
            || targetAudience == TargetAudience.ZenrovioJapan
            || targetAudience == TargetAudience.ZenrovioKorea
            || targetAudience == TargetAudience.ZenrovioMexico
            || targetAudience == TargetAudience.ZenrovioMiddleEast
            || targetAudience == TargetAudience.ZenrovioNewZealand
            || targetAudience == TargetAudience.ZenrovioNorway
            || targetAudience == TargetAudience.ZenrovioPartnerAfrica
            || targetAudience == TargetAudience.ZenrovioPartnerAsia
            || targetAudience == TargetAudience.ZenrovioPartnerEurope
            || targetAudience == TargetAudience.ZenrovioPartnerLATAM
            || targetAudience == TargetAudience.ZenrovioPoland
            || targetAudience == TargetAudience.ZenrovioSingapore
            || targetAudience == TargetAudience.ZenrovioSouthAfrica
            || targetAudience == TargetAudience.ZenrovioSpain
            || targetAudience == TargetAudience.ZenrovioUK;
        }

        /// <summary>
        /// Unlike Zenrovio, the plain Brarilio value is its own member rather than Default, so
        /// Default returns false here.
        /// </summary>
        public static bool IsBrarilio(this TargetAudience targetAudience)
        {
            return targetAudience == TargetAudience.Brarilio
            || targetAudience == TargetAudience.BrarilioCanada
            || targetAudience == TargetAudience.BrarilioChina
            || targetAudience == TargetAudience.BrarilioFrance
            || targetAudience == TargetAudience.BrarilioGermany
            || targetAudience == TargetAudience.BrarilioIndia
            || targetAudience == TargetAudience.BrarilioKorea
            || targetAudience == TargetAudience.BrarilioPartnerAsia
            || targetAudience == TargetAudience.BrarilioPartnerEMEA
            || targetAudience == TargetAudience.BrarilioPartnerLATAM
            || targetAudience == TargetAudience.BrarilioPoland
            || targetAudience == TargetAudience.BrarilioUK;
        }

        /// <summary>
        /// There is no unprefixed TaldaVan value in the list; only regional and partner variants
        /// match.
        /// </summary>
        public static bool IsTaldaVan(this TargetAudience targetAudience)
        {
            return targetAudience == TargetAudience.TaldaVanBrazil
            || targetAudience == TargetAudience.TaldaVanChina
            || targetAudience == TargetAudience.TaldaVanFrance
            || targetAudience == TargetAudience.TaldaVanGermany
            || targetAudience == TargetAudience.TaldaVanIndia
            || targetAudience == TargetAudience.TaldaVanItaly
            || targetAudience == TargetAudience.TaldaVanKorea
            || targetAudience == TargetAudience.TaldaVanPartnerAPAC
            || targetAudience == TargetAudience.TaldaVanPartnerEMEA
            || targetAudience == TargetAudience.TaldaVanPartnerLATAM
            || targetAudience == TargetAudience.TaldaVanPartnerUSA
            || targetAudience == TargetAudience.TaldaVanPoland
            || targetAudience == TargetAudience.TaldaVanRussia
            || targetAudience == TargetAudience.TaldaVanTaiwan
            || targetAudience == TargetAudience.TaldaVanTurkey
            || targetAudience == TargetAudience.TaldaVanUK;
        }

        /// <summary>
        /// Only two values match: the brand itself and its Commercial variant. There are no
        /// regional or partner entries.
        /// </summary>
        public static bool IsGallaVik(this TargetAudience targetAudience)
        {
            return targetAudience == TargetAudience.GallaVik
            || targetAudience == TargetAudience.GallaVikCommercial;
        }
    }
}
