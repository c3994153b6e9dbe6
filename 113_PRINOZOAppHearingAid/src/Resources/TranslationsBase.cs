using System;
using System.Collections.Generic;
using System.IO;

namespace PRINOZO.App.Resources.Main
{
    /// <summary>
    /// Translations read from the file "&lt;software&gt;.&lt;targetAudience&gt;.&lt;locale&gt;.txt" in the
    /// translation folder, one "Key=Text" a line (the form of the installer's strings). When that file
    /// is missing, the fallback target audience and locale name the file to read instead. With no
    /// translation data a key is returned as it is.
    /// </summary>
    public class TranslationsBase : ITranslations
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public TranslationsBase(string software, string targetAudience, string locale, string translationFileFolder,
            string fallbackTargetAudience, string fallbackLocale)
        {
            Software = software;
            TargetAudience = targetAudience;
            Locale = locale;
            var file = Path.Combine(translationFileFolder ?? ".", $"{software}.{targetAudience}.{locale}.txt");
            if (!File.Exists(file) && fallbackTargetAudience != null)
            {
                file = Path.Combine(translationFileFolder ?? ".", $"{software}.{fallbackTargetAudience}.{fallbackLocale ?? locale}.txt");
            }

            if (!File.Exists(file))
            {
                return;
            }

            foreach (var line in File.ReadAllLines(file))
            {
                var split = line.IndexOf('=');
                if (split > 0)
                {
                    _strings[line.Substring(0, split)] = line.Substring(split + 1);
                }
            }
        }

        public string Software { get; }

        public string TargetAudience { get; }

        public string Locale { get; }

        public string GetString(string stringKey)
        {
            return stringKey != null && _strings.TryGetValue(stringKey, out var text) ? text : stringKey;
        }

        public void Dispose()
        {
            _strings.Clear();
        }
    }
}
