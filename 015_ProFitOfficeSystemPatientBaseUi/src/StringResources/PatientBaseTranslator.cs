/*
 * Serves translated strings through one shared translator instance. It is built on the first
 * lookup and discarded on every translation context change, so the next lookup rebuilds it for the
 * new target audience and locale.
 */
using System.Globalization;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// The PatientBase strings in the current target audience and locale, in the form of
    /// UITranslator: the instance is rebuilt after the translation context changes.
    /// </summary>
    public static class PatientBaseTranslator
    {
        private static PatientBaseTranslatorInstance _translatorInstance;

        static PatientBaseTranslator()
        {
            // The static constructor subscribes once; the old instance is disposed before the
            // field is cleared.
            TranslationContext.ContextChanged += (sender, args) =>
            {
                _translatorInstance?.Dispose();
                _translatorInstance = null;
            };
        }

        /// <summary>
        /// ??= builds an instance only when the field is null, that is on first use or after a
        /// context change.
        /// </summary>
        private static PatientBaseTranslatorInstance TranslatorInstance =>
            _translatorInstance ??= TranslationContext.OverrideWithEnglishStrings()
                ? new PatientBaseTranslatorInstance("Default", "en")
                : new PatientBaseTranslatorInstance(TranslationContext.CurrentTargetAudience, TranslationContext.CurrentLocale);

        public static string GetString(ProFitPatientBaseStringKeys enumKey)
        {
            return TranslatorInstance.GetString(enumKey);
        }

        public static string GetString(string stringKey)
        {
            return TranslatorInstance.GetString(stringKey);
        }

        public static string GetFormattedString(string stringKey, params string[] formatArgs)
        {
            // Uses the invariant culture: "{0} of {1}" with "2" and "5" gives "2 of 5". A template
            // with more placeholders than arguments makes string.Format throw.
            return string.Format(CultureInfo.InvariantCulture, GetString(stringKey), formatArgs);
        }
    }

    public class PatientBaseTranslatorInstance : TranslatorInstanceBase<ProFitPatientBaseStringKeys>
    {
        private const string Software = "ProFit";
        private const string TranslationFileSubFolder = "StringsForPatientBase";

        public PatientBaseTranslatorInstance(string targetAudience, string locale)
            : base(Software, targetAudience, locale, GetTranslationFileFolder(TranslationFileSubFolder))
        {
        }
    }
}
