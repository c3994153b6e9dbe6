/*
 * Reports which localized audio languages are present by looking for STRestaurant.<locale>.fsb
 * files in the configured path and comparing them with a fixed list of eight locale keys. The
 * installed, not-installed and translated lists are rebuilt on each read, so each read scans the
 * directory again. English is always counted as installed. The current key starts as the
 * constructor's locale and can afterwards be set only to an installed key.
 */
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ProFit.Helpers.SoundEnvironments
{
    public class InternationalAudioFileProvider
    {
        string _locale;

        /// <summary>
        /// Static, filled when the type loads and refilled by every constructor call, so all
        /// instances share whatever the latest instance built.
        /// </summary>
        static List<string> _masterAudioFileLocaleKeys = new List<string> { "de", "en", "es", "fr", "it", "ja", "ko", "pt" };
        string _currentAudioFileLocaleKey;
        public InternationalAudioFileProvider(string locale)
        {
            _masterAudioFileLocaleKeys = new List<string>();
            _masterAudioFileLocaleKeys.Add("de");
            _masterAudioFileLocaleKeys.Add("en");
            _masterAudioFileLocaleKeys.Add("es");
            _masterAudioFileLocaleKeys.Add("fr");
            _masterAudioFileLocaleKeys.Add("it");
            _masterAudioFileLocaleKeys.Add("ja");
            _masterAudioFileLocaleKeys.Add("ko");
            _masterAudioFileLocaleKeys.Add("pt");
            // The locale given here is stored without the installed check that the setter of
            // CurrentAudioFileLocaleKey applies.
            _locale = locale;
            _currentAudioFileLocaleKey = locale;
        }

        /// <summary>
        /// Returns a new array on each read, so callers changing it leave the shared list
        /// untouched.
        /// </summary>
        public static string[] SupportedAudioFileLocaleKeys
        {
            get
            {
                return _masterAudioFileLocaleKeys.ToArray();
            }
        }

        public List<string> InstalledAudioFileLocaleKeys
        {
            get
            {
                var installedAudioFileLocaleKeys = new List<string>();
                var executingPath = PathHelpers.GetExecutingPath();
                
                // English is added without looking for a file, so it is always reported as
                // installed; if an STRestaurant.en.fsb file also exists, en appears twice.
                installedAudioFileLocaleKeys.Add("en");

                foreach (var filename in Directory.GetFiles(executingPath, "STRestaurant.*.fsb", System.IO.SearchOption.TopDirectoryOnly))
                {
                    // The locale is what remains after removing the path prefix and .fsb, so
                    // <path>\STRestaurant.fr.fsb gives fr; this depends on the returned names
                    // starting with the executing path plus a backslash.
                    var locale = filename.Replace(executingPath + "\\STRestaurant.", string.Empty)
                        .Replace(".fsb", string.Empty);
                    installedAudioFileLocaleKeys.Add(locale);
                }

                return installedAudioFileLocaleKeys;
            }
        }

        /// <summary>
        /// Returns the shared static list itself rather than a copy, unlike
        /// SupportedAudioFileLocaleKeys.
        /// </summary>
        public List<string> AllAudioFileLocaleKeys
        {
            get
            {
                return _masterAudioFileLocaleKeys;
            }
        }

        public List<string> TranslatedAudioFileLocales
        {
            get
            {
                var translatedAudioFileLocales = new List<string>();

                // Translations follow the installed order, so the first entry is always the one
                // for en.
                foreach (var key in this.InstalledAudioFileLocaleKeys)
                {
                    translatedAudioFileLocales.Add(GetTranslatedAudioFileLocale(key));
                }

                return translatedAudioFileLocales;
            }
        }

        public string GetTranslatedAudioFileLocale(string localeKey)
        {
            // The lookup key is the prefix plus the locale key, so fr looks up
            // TranslatedAudioFileLocale_fr.
            return UITranslator.GetString("TranslatedAudioFileLocale_" + localeKey);
        }

        public List<string> NotInstalledAudioFileLocaleKeys
        {
            get
            {
                // Installed keys are read once before the loop, so the directory is scanned a
                // single time per call; the result keeps the master list order.
                var installedAudioFileLocaleKeys = this.InstalledAudioFileLocaleKeys;
                var notInstalledAudioFileLocaleKeys = new List<string>();

                foreach (var key in _masterAudioFileLocaleKeys)
                {
                    if (!installedAudioFileLocaleKeys.Contains(key))
                    {
                        notInstalledAudioFileLocaleKeys.Add(key);
                    }
                }

                return notInstalledAudioFileLocaleKeys;
            }
        }

        public bool AreAllAudioFileLocalesInstalled
        {
            get
            {
                // True only when every master key has a file; installed keys outside the master
                // list do not affect the result.
                return this.NotInstalledAudioFileLocaleKeys.Count == 0;
            }
        }

        public bool IsAudioFileLocaleInstalled(string localeKey)
        {
            return this.InstalledAudioFileLocaleKeys.Contains(localeKey);
        }

        public string CurrentAudioFileLocaleKey
        {
            get
            {
                return _currentAudioFileLocaleKey;
            }
            set
            {
                // Each set scans the directory again; a key that is not installed throws a plain
                // Exception and leaves the current key unchanged.
                if (IsAudioFileLocaleInstalled(value))
                {
                    _currentAudioFileLocaleKey = value;
                }
                else
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "Audio File Locale {0} is not installed", value));
                }
            }
        }
    }
}
