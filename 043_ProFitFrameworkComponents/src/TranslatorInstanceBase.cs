/*
 * Typed translator that looks strings up by the name of an enum value, reading translation files
 * from a folder next to the running assembly.
 */
using System;
using System.IO;
using System.Reflection;
using PRINOZO.App.Resources;
using PRINOZO.App.Resources.Main;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace ProFit.Framework.Components
{
    public class TranslatorInstanceBase<TStringEnum>
        : TranslationsBase
    {
        /// <summary>
        /// Takes the directory of the executing assembly's file path, or "." if there is none, and
        /// joins the subfolder to it.
        /// </summary>
        protected static string GetTranslationFileFolder(string subfolder)
        {
            return Path.Combine(
                Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath) ?? ".", subfolder);
        }

        public TranslatorInstanceBase(string software, string targetAudience, string locale,
            string translationFileFolder) : base(software, targetAudience, locale, translationFileFolder, null, null)
        {
        }

        /// <summary>
        /// The lookup key is the enum member's name from ToString.
        /// </summary>
        public string GetString(TStringEnum enumKey)
        {
            return base.GetString(enumKey.ToString());
        }
    }
}
