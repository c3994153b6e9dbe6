/*
 * Static access point to ProFit UI strings backed by two cached UITranslatorInstance objects. The
 * main one is built lazily from the current TranslationContext, or from "Default" and "en" when
 * the English override marker is present, and is disposed and dropped on each context change so
 * the next lookup rebuilds it. The normalized one is always "Default" and "en". Formatted variants
 * fill in arguments with the invariant culture.
 */
using System.Globalization;
using PRINOZO.App.Resources;
using PRINOZO.App.Resources.Main;

namespace ProFit.Framework.Components
{
    public static class UITranslator
    {
        private static UITranslatorInstance _translatorInstance;
        private static UITranslatorInstance _normalizedTranslatorInstance;
        
        static UITranslator()
        {
            // Clearing the cache here is what lets a later SetContext take effect; otherwise
            // strings for the old audience and locale would keep being served.
            TranslationContext.ContextChanged += (sender, args) =>
            {
                // ReSharper disable once PossibleNullReferenceException
                _translatorInstance?.Dispose();
                _translatorInstance = null;
            };
        }

        private static UITranslatorInstance TranslatorInstance
        {
            get
            {
                if (null == _translatorInstance)
                {
                    // The override marker is checked only when the instance is built, so creating
                    // or deleting the file matters from the next rebuild on.
                    if (TranslationContext.OverrideWithEnglishStrings())
                    {
                        _translatorInstance = new UITranslatorInstance("Default", "en");
                    }
                    else
                    {
                        _translatorInstance = new UITranslatorInstance(TranslationContext.CurrentTargetAudience,
                            TranslationContext.CurrentLocale);
                    }
                }

                return _translatorInstance;
            }
        }

        /// <summary>
        /// Created on first use and kept from then on; context changes do not reset it.
        /// </summary>
        private static UITranslatorInstance NormalizedTranslatorInstance =>
            _normalizedTranslatorInstance ??= new UITranslatorInstance("Default", "en");

        public static string GetString(ProFitStringEnums.ProFitStringKeys enumKey)
        {
            return TranslatorInstance.GetString(enumKey);
        }

        public static string GetNormalizedString(ProFitStringEnums.ProFitStringKeys enumKey)
        {
            return NormalizedTranslatorInstance.GetString(enumKey);
        }

        public static string GetString(string stringKey)
        {
            return TranslatorInstance.GetString(stringKey);
        }

        /// <summary>
        /// An internal message string, looked up by its key's name.
        /// </summary>
        public static string GetString(ProFitStringEnums.ProFitStringInt enumKey)
        {
            return TranslatorInstance.GetString(enumKey.ToString());
        }

        public static string GetNormalizedString(string stringKey)
        {
            return NormalizedTranslatorInstance.GetString(stringKey);
        }

        /// <summary>
        /// Placeholders in the translated text are filled with invariant-culture rules regardless
        /// of CurrentLocale.
        /// </summary>
        public static string GetFormattedString(ProFitStringEnums.ProFitStringKeys enumKey, params string[] formatArgs)
        {
            return string.Format(CultureInfo.InvariantCulture, GetString(enumKey), formatArgs);
        }

        public static string GetFormattedString(string stringKey, params string[] formatArgs)
        {
            return string.Format(CultureInfo.InvariantCulture, GetString(stringKey), formatArgs);
        }

        public static string GetNormalizedFormattedString(ProFitStringEnums.ProFitStringKeys enumKey,
            params string[] formatArgs)
        {
            return string.Format(CultureInfo.InvariantCulture, GetNormalizedString(enumKey), formatArgs);
        }
    }

    /// <summary>
    /// Fixes the software name and translation subfolder, so only audience and locale differ
    /// between instances.
    /// </summary>
    public class UITranslatorInstance : TranslatorInstanceBase<ProFitStringEnums.ProFitStringKeys>
    {
        private const string Software = "ProFit";
        private const string TranslationFileSubFolder = "StringsForProFit";
        
        public UITranslatorInstance(string targetAudience, string locale)
            : base(Software,
                targetAudience, locale, GetTranslationFileFolder(TranslationFileSubFolder))
        {
        }
    }
}
