/*
 * String-keyed enumeration of target audience names built in the same way as Locale: static
 * properties, a private set that mirrors them for Parse, and conversions to and from string. Parse
 * accepts only names in the set and matches the whole string case-insensitively. The public
 * constructor and the explicit cast build an instance from any text without that check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Resources.GlobalResources;

/// <summary>
/// Targeted audience configuration source.
/// </summary>
public class TargetAudience : StringEnumerationBase<TargetAudience>
{
    #region Enumerated Values
    /// <summary>
    /// Its name is "Default", so Parse("default") returns this instance.
    /// </summary>
    public static TargetAudience Default { get; } = new TargetAudience("Default");
    /// <summary>
    /// Regional names use the form "brand region" with single spaces. Parse compares whole strings,
    /// so "ZenrovioUSA" or "Zenrovio  USA" with two spaces throws, and only "Zenrovio USA" matches.
    /// </summary>
    public static TargetAudience ZenrovioUSA { get; } = new TargetAudience("Zenrovio USA");
    public static TargetAudience ZenrovioAfrica { get; } = new TargetAudience("Zenrovio Africa");
    public static TargetAudience ZenrovioAustralia { get; } = new TargetAudience("Zenrovio Australia");
    public static TargetAudience ZenrovioBenelux { get; } = new TargetAudience("Zenrovio Benelux");
    public static TargetAudience ZenrovioBrazil { get; } = new TargetAudience("Zenrovio Brazil");
    public static TargetAudience ZenrovioCanada { get; } = new TargetAudience("Zenrovio Canada");
    public static TargetAudience ZenrovioChina { get; } = new TargetAudience("Zenrovio China");
    public static TargetAudience ZenrovioColombia { get; } = new TargetAudience("Zenrovio Colombia");
    public static TargetAudience ZenrovioFrance { get; } = new TargetAudience("Zenrovio France");
    public static TargetAudience ZenrovioGermany { get; } = new TargetAudience("Zenrovio Germany");
    public static TargetAudience ZenrovioIndia { get; } = new TargetAudience("Zenrovio India");
    public static TargetAudience ZenrovioItaly { get; } = new TargetAudience("Zenrovio Italy");
    public static TargetAudience ZenrovioJapan { get; } = new TargetAudience("Zenrovio Japan");
    public static TargetAudience ZenrovioKorea { get; } = new TargetAudience("Zenrovio Korea");
    public static TargetAudience ZenrovioMexico { get; } = new TargetAudience("Zenrovio Mexico");
    public static TargetAudience ZenrovioMiddleEast { get; } = new TargetAudience("Zenrovio Middle East");
    public static TargetAudience ZenrovioNewZealand { get; } = new TargetAudience("Zenrovio New Zealand");
    public static TargetAudience ZenrovioNorway { get; } = new TargetAudience("Zenrovio Norway");
    public static TargetAudience ZenrovioPartnerAfrica { get; } = new TargetAudience("Zenrovio Partner Africa");
    public static TargetAudience ZenrovioPartnerAsia { get; } = new TargetAudience("Zenrovio Partner Asia");
    public static TargetAudience ZenrovioPartnerEurope { get; } = new TargetAudience("Zenrovio Partner Europe");
    public static TargetAudience ZenrovioPartnerLATAM { get; } = new TargetAudience("Zenrovio Partner LATAM");
    public static TargetAudience ZenrovioPoland { get; } = new TargetAudience("Zenrovio Poland");
    public static TargetAudience ZenrovioSingapore { get; } = new TargetAudience("Zenrovio Singapore");
    public static TargetAudience ZenrovioSouthAfrica { get; } = new TargetAudience("Zenrovio South Africa");
    public static TargetAudience ZenrovioSpain { get; } = new TargetAudience("Zenrovio Spain");
    public static TargetAudience ZenrovioUK { get; } = new TargetAudience("Zenrovio UK");
    /// <summary>
    /// The plain brand name is a separate value from its regional variants; Parse("brarilio")
    /// returns this instance, not any regional one.
    /// </summary>
    public static TargetAudience Brarilio { get; } = new TargetAudience("Brarilio");
    public static TargetAudience BrarilioCanada { get; } = new TargetAudience("Brarilio Canada");
    public static TargetAudience BrarilioChina { get; } = new TargetAudience("Brarilio China");
    public static TargetAudience BrarilioFrance { get; } = new TargetAudience("Brarilio France");
    public static TargetAudience BrarilioGermany { get; } = new TargetAudience("Brarilio Germany");
    public static TargetAudience BrarilioIndia { get; } = new TargetAudience("Brarilio India");
    public static TargetAudience BrarilioKorea { get; } = new TargetAudience("Brarilio Korea");
    public static TargetAudience BrarilioPartnerAsia { get; } = new TargetAudience("Brarilio Partner Asia");
    public static TargetAudience BrarilioPartnerEMEA { get; } = new TargetAudience("Brarilio Partner EMEA");
    public static TargetAudience BrarilioPartnerLATAM { get; } = new TargetAudience("Brarilio Partner LATAM");
    public static TargetAudience BrarilioPoland { get; } = new TargetAudience("Brarilio Poland");
    public static TargetAudience BrarilioUK { get; } = new TargetAudience("Brarilio UK");
    /// <summary>
    /// Every TaldaVan entry carries a region and no plain "TaldaVan" name exists, so
    /// Parse("TaldaVan") throws.
    /// </summary>
    public static TargetAudience TaldaVanBrazil { get; } = new TargetAudience("TaldaVan Brazil");
    public static TargetAudience TaldaVanChina { get; } = new TargetAudience("TaldaVan China");
    public static TargetAudience TaldaVanFrance { get; } = new TargetAudience("TaldaVan France");
    public static TargetAudience TaldaVanGermany { get; } = new TargetAudience("TaldaVan Germany");
    public static TargetAudience TaldaVanIndia { get; } = new TargetAudience("TaldaVan India");
    public static TargetAudience TaldaVanItaly { get; } = new TargetAudience("TaldaVan Italy");
    public static TargetAudience TaldaVanKorea { get; } = new TargetAudience("TaldaVan Korea");
    /// <summary>
    /// Partner region codes are stored in capitals, as in "TaldaVan Partner APAC"; Parse ignores
    /// case, but the string conversion returns the stored spelling.
    /// </summary>
    public static TargetAudience TaldaVanPartnerAPAC { get; } = new TargetAudience("TaldaVan Partner APAC");
    public static TargetAudience TaldaVanPartnerEMEA { get; } = new TargetAudience("TaldaVan Partner EMEA");
    public static TargetAudience TaldaVanPartnerLATAM { get; } = new TargetAudience("TaldaVan Partner LATAM");
    public static TargetAudience TaldaVanPartnerUSA { get; } = new TargetAudience("TaldaVan Partner USA");
    public static TargetAudience TaldaVanPoland { get; } = new TargetAudience("TaldaVan Poland");
    public static TargetAudience TaldaVanRussia { get; } = new TargetAudience("TaldaVan Russia");
    public static TargetAudience TaldaVanTaiwan { get; } = new TargetAudience("TaldaVan Taiwan");
    public static TargetAudience TaldaVanTurkey { get; } = new TargetAudience("TaldaVan Turkey");
    public static TargetAudience TaldaVanUK { get; } = new TargetAudience("TaldaVan UK");
    /// <summary>
    /// The stored name is "VA", not "Zenrovio VA". Parse("Zenrovio VA") therefore throws, and
    /// converting this value to string yields "VA".
    /// </summary>
    public static TargetAudience ZenrovioVA { get; } = new TargetAudience("VA");
    public static TargetAudience PrinovanGroup { get; } = new TargetAudience("Prinovan Group");
    /// <summary>
    /// The stored name is the upper-case "KIND". Parse("kind") still returns this instance, but
    /// converting it to string gives "KIND".
    /// </summary>
    public static TargetAudience Kind { get; } = new TargetAudience("KIND");
    public static TargetAudience NorsatoBrazil { get; } = new TargetAudience("Norsato Brazil");
    public static TargetAudience Mivenix { get; } = new TargetAudience("Mivenix");
    /// <summary>
    /// Shares its name with a MobileApplication value, but the two are distinct types with no
    /// conversion between them.
    /// </summary>
    public static TargetAudience Telriria { get; } = new TargetAudience("Telriria");
    public static TargetAudience SyleVo { get; } = new TargetAudience("SyleVo");
    public static TargetAudience GallaVik { get; } = new TargetAudience("GallaVik");
    /// <summary>
    /// A separate value from GallaVik; Parse needs the full "GallaVik Commercial" and does not
    /// match on prefixes.
    /// </summary>
    public static TargetAudience GallaVikCommercial { get; } = new TargetAudience("GallaVik Commercial");
    public static TargetAudience Torrefen { get; } = new TargetAudience("Torrefen");
    public static TargetAudience Dravenia { get; } = new TargetAudience("Dravenia");
    #endregion

    /// <summary>
    /// Lists every property above in the same order. Static initializers run in text order, so none
    /// of the entries is null. A new audience property must also be added here, or Parse throws for
    /// its name.
    /// </summary>
    private static readonly HashSet<TargetAudience> _allTargetAudiences = new HashSet<TargetAudience>
    {
        Default,
        ZenrovioUSA,
        ZenrovioAfrica,
        ZenrovioAustralia,
        ZenrovioBenelux,
        ZenrovioBrazil,
        ZenrovioCanada,
        ZenrovioChina,
        ZenrovioColombia,
        ZenrovioFrance,
        ZenrovioGermany,
        ZenrovioIndia,
        ZenrovioItaly,
        ZenrovioJapan,
        ZenrovioKorea,
        ZenrovioMexico,
        ZenrovioMiddleEast,
        ZenrovioNewZealand,
        ZenrovioNorway,
        ZenrovioPartnerAfrica,
        ZenrovioPartnerAsia,
        ZenrovioPartnerEurope,
        ZenrovioPartnerLATAM,
        ZenrovioPoland,
        ZenrovioSingapore,
        ZenrovioSouthAfrica,
        ZenrovioSpain,
        ZenrovioUK,
        Brarilio,
        BrarilioCanada,
        BrarilioChina,
        BrarilioFrance,
        BrarilioGermany,
        BrarilioIndia,
        BrarilioKorea,
        BrarilioPartnerAsia,
        BrarilioPartnerEMEA,
        BrarilioPartnerLATAM,
        BrarilioPoland,
        BrarilioUK,
        TaldaVanBrazil,
        TaldaVanChina,
        TaldaVanFrance,
        TaldaVanGermany,
        TaldaVanIndia,
        TaldaVanItaly,
        TaldaVanKorea,
        TaldaVanPartnerAPAC,
        TaldaVanPartnerEMEA,
        TaldaVanPartnerLATAM,
        TaldaVanPartnerUSA,
        TaldaVanPoland,
        TaldaVanRussia,
        TaldaVanTaiwan,
        TaldaVanTurkey,
        TaldaVanUK,
        ZenrovioVA,
        PrinovanGroup,
        Kind,
        NorsatoBrazil,
        Mivenix,
        Telriria,
        SyleVo,
        GallaVik,
        GallaVikCommercial,
        Torrefen,
        Dravenia
    };

    /// <summary>
    /// Public, so code can create audiences that are absent from the set; Parse will still reject
    /// those names.
    /// </summary>
    public TargetAudience(string targetAudience) : base(targetAudience)
    {
    }

    /// <summary>
    /// A null TargetAudience throws NullReferenceException here, because Name is read without a
    /// check.
    /// </summary>
    public static implicit operator string(TargetAudience targetAudience)
    {
        return targetAudience.Name;
    }

    /// <summary>
    /// No validation happens here: (TargetAudience)"Zenrovio US" gives an instance with that name,
    /// while Parse("Zenrovio US") throws.
    /// </summary>
    public static explicit operator TargetAudience(string targetAudience)
    {
        return new TargetAudience(targetAudience);
    }

    public static TargetAudience Parse(string targetAudience)
    {
        // Case-insensitive with the invariant culture, so "zenrovio uk" matches ZenrovioUK.
        var foundAudience = _allTargetAudiences.FirstOrDefault(x => string.Equals(x.Name, targetAudience, StringComparison.InvariantCultureIgnoreCase));

        // An unknown or null name ends here; for example, "Zenrovio US" produces the message
        // "Invalid target audience: Zenrovio US".
        return foundAudience ?? throw new ArgumentException("Invalid target audience: " + targetAudience);
    }
}
