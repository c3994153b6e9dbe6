/*
 * Serves installer string lookups through a lazily built translator instance. Under one lock,
 * every call creates that instance, queries it and disposes it, so each lookup reads the current
 * translation context afresh.
 */
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Setup.Translation;
public static class InstallerTranslator
{
    static readonly object _translatorInstanceLock = new object();
    private static InstallerTranslatorInstance _translatorInstance;
    public static string GetString(ProFitInstallerStringKeys enumKey)
    {
        // The enum member name is used as the lookup key.
        return GetString(enumKey.ToString());
    }

    public static string GetString(string stringKey)
    {
        string returnValue;
        lock (_translatorInstanceLock)
        {
            returnValue = TranslatorInstance.GetString(stringKey);
            // Clearing the field makes the next call build a new instance, so audience or locale
            // changes take effect on the next lookup.
            _translatorInstance?.Dispose();
            _translatorInstance = null;
        }

        return returnValue;
    }

    private static InstallerTranslatorInstance TranslatorInstance
    {
        get
        {
            if (_translatorInstance == null)
            {
                // The English override takes precedence over the current audience and locale,
                // using the "Default" audience with "en".
                if (TranslationContext.OverrideWithEnglishStrings())
                {
                    _translatorInstance = new InstallerTranslatorInstance("Default", "en");
                }
                else
                {
                    _translatorInstance = new InstallerTranslatorInstance(TranslationContext.CurrentTargetAudience,
                        TranslationContext.CurrentLocale);
                }
            }

            return _translatorInstance;
        }
    }
}
