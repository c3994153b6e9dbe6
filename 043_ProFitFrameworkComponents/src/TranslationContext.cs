/*
 * Holds the process-wide target audience and locale for translation, starting as "Default" and
 * "en", and raises ContextChanged each time SetContext runs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace ProFit.Framework.Components
{
    public static class TranslationContext
    {
        public static string CurrentTargetAudience { get; private set; } = "Default";
        public static string CurrentLocale { get; private set; } = "en";
        
        public static event EventHandler ContextChanged;

        private static void OnContextChanged()
        {
            // ReSharper disable once PossibleNullReferenceException
            ContextChanged?.Invoke(null, EventArgs.Empty);
        }

        public static CultureInfo CultureInfo => CultureInfo.GetCultureInfo(CurrentLocale);
        /// <summary>
        /// A null argument keeps the current value, so one part can be changed alone; the event
        /// fires on every call, even when nothing changed.
        /// </summary>
        public static void SetContext(string targetAudience, string locale)
        {
            if (null != targetAudience)
                CurrentTargetAudience = targetAudience;

            if (null != locale)
                CurrentLocale = locale;

            OnContextChanged();
        }

        /// <summary>
        /// True only if the marker file exists in the user's Documents folder; any error while
        /// checking counts as false.
        /// </summary>
        public static bool OverrideWithEnglishStrings()
        {
            try
            {
                const string englishStringsMarkerFileName = "ForceEnglishStrings.txt";
                return File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), englishStringsMarkerFileName));
            }
            catch
            {
                return false;
            }
        }
    }
}
