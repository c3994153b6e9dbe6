using PRINOZO.App.Resources.Main;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;

/// <summary>
/// Static wrapper around <see cref="DeviceGuideTranslatorInstance"/> to be used by <see cref="DeviceGuideTranslationExtension"/>
/// and <see cref="DeviceGuideReportViewModel"/>.
/// </summary>
public static class DeviceGuideTranslator
{
    /// <summary>
    /// Audience and locale are captured once, when the type is first used; a later change to
    /// TranslationContext is not seen until SetTranslatorContext is called.
    /// </summary>
    private static string _currentTargetAudience = TranslationContext.CurrentTargetAudience;
    private static string _currentLocale = TranslationContext.CurrentLocale;

    /// <summary>
    /// Created from the captured values, so lookups work even if SetTranslatorContext is never
    /// called.
    /// </summary>
    private static DeviceGuideTranslatorInstance _translatorInstance = new(_currentTargetAudience, _currentLocale);

    /// <summary>
    /// Get translated string for a <see cref="ProFitStringEnums.ProFitStringKeys"/> enumeration.
    /// </summary>
    /// <param name="enumKey">enumeration to get the translated string for</param>
    public static string GetString(ProFitStringEnums.ProFitStringKeys enumKey)
    {
        return _translatorInstance.GetString(enumKey);
    }

    /// <summary>
    /// Get translated string from ProFit translation namespace for a ProFit string, using a provided string key.
    /// </summary>
    /// <param name="stringKey">string key to look up ProFit translation for</param>
    internal static string GetProFitString(string stringKey)
    {
        return _translatorInstance.GetProFitString(stringKey);
    }

    /// <summary>
    /// Get translated string from Melverex translations namespace for a Melverex string, using a provided string key.
    /// </summary>
    /// <param name="stringKey">Melverex string key to look up Melverex translation for</param>
    internal static string GetMelverexString(string stringKey)
    {
        return _translatorInstance.GetMelverexString(stringKey);
    }

    /// <summary>
    /// Get translated string from PRINOZO translations namespace for a PRINOZO string, using a provided string key.
    /// </summary>
    /// <param name="stringKey">PRINOZO string key to look up PRINOZO translation for</param>
    internal static string GetDormerex2String(string stringKey)
    {
        return _translatorInstance.GetDormerex2String(stringKey);
    }

    /// <summary>
    /// If the new target audience or locale is different from the current one, update
    /// to use the new <see cref="DeviceGuideTranslatorInstance"/> with the provided target audience and locale.
    /// </summary>
    /// <remarks>
    /// This function can be called right before loading UI to update the language and target audience
    /// based on the currently selected client state. Eg. when re-opening device guide translations and
    /// layouts will be correctly adjusted.
    /// </remarks>
    /// <param name="targetAudience">new target audience to update the information with</param>
    /// <param name="locale">new in-use locale to update the information with</param>
    public static void SetTranslatorContext(string targetAudience, string locale)
    {
        // Same audience and locale keeps the existing instance, which avoids disposing and
        // reloading all three translation sets each time the guide is reopened.
        if (_currentTargetAudience == targetAudience && _currentLocale == locale)
        {
            return;
        }

        // The old instance is disposed before the new one is built; nothing here locks, so a
        // lookup on another thread during the swap could reach the disposed instance.
        _translatorInstance?.Dispose();
        _translatorInstance = new DeviceGuideTranslatorInstance(targetAudience, locale);

        // The current values are updated only after the new instance is built, so if construction
        // throws, the next call with the same values tries again.
        _currentTargetAudience = targetAudience;
        _currentLocale = locale;
    }
}
