using PRINOZO.App.Resources.Main;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;

/// <summary>
/// Local translator instance that stores the translation information for <see cref="DeviceGuideTranslationExtension"/>.
/// </summary>
public class DeviceGuideTranslatorInstance : IDisposable
{
    /// <summary>
    /// One translation source per namespace; the ProFit, Melverex and PRINOZO lookups never fall back to
    /// one another.
    /// </summary>
    private readonly UITranslatorInstance _proFitTranslations;
    private readonly ITranslations _melverexTranslations;
    private readonly ITranslations _dormerex2Translations;

    /// <summary>
    /// Constructor used by <see cref="DeviceGuideTranslator"/> to create a new <see cref="DeviceGuideTranslatorInstance"/>
    /// when <see cref="DeviceGuideTranslator.SetTranslatorContext(string, string)"/> is called.
    /// </summary>
    public DeviceGuideTranslatorInstance(string targetAudience, string locale)
    {
        // All three sources are built from the same audience and locale, so every string in one
        // guide comes out in a single language.
        _proFitTranslations = new UITranslatorInstance(targetAudience, locale);
        _melverexTranslations = NGTranslationUtils.GetMelverexTranslationsForAudience(targetAudience, locale);
        _dormerex2Translations = NGTranslationUtils.GetDormerex2TranslationsForAudience(targetAudience, locale);
    }

    /// <summary>
    /// Get translated string for a <see cref="ProFitStringEnums.ProFitStringKeys"/> enumeration.
    /// </summary>
    /// <param name="enumKey">enumeration to get the translated string for</param>
    public string GetString(ProFitStringEnums.ProFitStringKeys enumKey)
    {
        return _proFitTranslations.GetString(enumKey);
    }

    /// <summary>
    /// Get translated string from ProFit translation namespace for a ProFit string, using a provided string key.
    /// </summary>
    /// <param name="stringKey">string key to look up ProFit translation for</param>
    internal string GetProFitString(string stringKey)
    {
        return _proFitTranslations.GetString(stringKey);
    }

    /// <summary>
    /// Get translated string from Melverex translations namespace for a Melverex string, using a provided string key.
    /// </summary>
    /// <param name="stringKey">Melverex string key to look up Melverex translation for</param>
    internal string GetMelverexString(string stringKey)
    {
        return _melverexTranslations.GetString(stringKey);
    }

    /// <summary>
    /// Get translated string from PRINOZO translations namespace for a PRINOZO string, using a provided string key.
    /// </summary>
    /// <param name="stringKey">PRINOZO string key to look up PRINOZO translation for</param>
    internal string GetDormerex2String(string stringKey)
    {
        return _dormerex2Translations.GetString(stringKey);
    }

    /// <summary>
    /// Clean up the translation instance.
    /// </summary>
    public void Dispose()
    {
        // Each source is disposed in turn; if one throws, the ones after it are not disposed.
        _proFitTranslations.Dispose();
        _melverexTranslations.Dispose();
        _dormerex2Translations.Dispose();
    }
}
