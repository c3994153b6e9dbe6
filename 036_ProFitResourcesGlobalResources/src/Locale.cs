/*
 * String-keyed enumeration of culture codes, each static property wrapping a lowercase culture
 * tag. The private set repeats those properties so that Parse can look names up, matching
 * case-insensitively and throwing for unknown names. The explicit conversion from string skips
 * that check and builds a new Locale from any text, while the implicit conversion back to string
 * yields Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Resources.GlobalResources;

public class Locale : StringEnumerationBase<Locale>
{
    #region Enumerated Values
    public static Locale Bulgarian { get; } = new Locale("bg");
    public static Locale ChineseSimplified { get; } = new Locale("zh-cn");
    public static Locale ChineseTraditional { get; } = new Locale("zh-tw");
    public static Locale Czech { get; } = new Locale("cs");
    public static Locale Danish { get; } = new Locale("da");
    public static Locale DutchBelgian { get; } = new Locale("nl-be");
    public static Locale DutchNeutral { get; } = new Locale("nl");
    public static Locale EnglishCanadian { get; } = new Locale("en-ca");
    public static Locale EnglishNeutral { get; } = new Locale("en");
    public static Locale EnglishUK { get; } = new Locale("en-gb");
    public static Locale Finnish { get; } = new Locale("fi");
    public static Locale FrenchBelgian { get; } = new Locale("fr-be");
    public static Locale FrenchCanadian { get; } = new Locale("fr-ca");
    public static Locale FrenchNeutral { get; } = new Locale("fr");
    public static Locale GermanNeutral { get; } = new Locale("de");
    public static Locale Greek { get; } = new Locale("el");
    public static Locale Hungarian { get; } = new Locale("hu");
    public static Locale Indonesian { get; } = new Locale("id");
    public static Locale ItalianNeutral { get; } = new Locale("it");
    public static Locale Japanese { get; } = new Locale("ja");
    public static Locale Korean { get; } = new Locale("ko");
    public static Locale NorwegianNeutral { get; } = new Locale("no");
    public static Locale Polish { get; } = new Locale("pl");
    public static Locale PortugueseNeutral { get; } = new Locale("pt");
    public static Locale Russian { get; } = new Locale("ru");
    public static Locale SpanishNeutral { get; } = new Locale("es");
    public static Locale SwedishNeutral { get; } = new Locale("sv");
    public static Locale Thai { get; } = new Locale("th");
    public static Locale Turkish { get; } = new Locale("tr");
    #endregion

    /// <summary>
    /// Static initializers run in text order, so every property above already holds its instance
    /// when this set is built. A new property must also be added here for Parse to find it.
    /// </summary>
    private static readonly HashSet<Locale> _allLocales = new HashSet<Locale>
    {
        Bulgarian,
        ChineseSimplified,
        ChineseTraditional,
        Czech,
        Danish,
        DutchBelgian,
        DutchNeutral,
        EnglishCanadian,
        EnglishNeutral,
        EnglishUK,
        Finnish,
        FrenchBelgian,
        FrenchCanadian,
        FrenchNeutral,
        GermanNeutral,
        Greek,
        Hungarian,
        Indonesian,
        ItalianNeutral,
        Japanese,
        Korean,
        NorwegianNeutral,
        Polish,
        PortugueseNeutral,
        Russian,
        SpanishNeutral,
        SwedishNeutral,
        Thai,
        Turkish,
    };

    public Locale(string locale) : base(locale)
    {
    }

    /// <summary>
    /// A null Locale throws NullReferenceException here, because Name is read without a check.
    /// </summary>
    public static implicit operator string(Locale locale)
    {
        return locale.Name;
    }

    public static explicit operator Locale(string locale)
    {
        // For example, (Locale)"xx" gives a Locale named "xx", even though Parse("xx") throws.
        return new Locale(locale);
    }

    public static Locale Parse(string locale)
    {
        // A linear scan of the set by name rather than a hash lookup. For example, Parse("EN-GB")
        // returns EnglishUK, while "en_gb" or a null argument finds no match and throws
        // ArgumentException.
        var foundLocale = _allLocales.FirstOrDefault(x => string.Equals(x.Name, locale, StringComparison.InvariantCultureIgnoreCase));

        return foundLocale ?? throw new ArgumentException("Invalid locale: " + locale);
    }
}
