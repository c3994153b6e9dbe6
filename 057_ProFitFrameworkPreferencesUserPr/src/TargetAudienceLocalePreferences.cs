using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ProFit.Framework.Components;

namespace ProFit.Framework.Preferences.UserPreferences
{
    /// <summary>
    /// The regions, countries, target audiences and locales a manufacturer offers, read from
    /// "TargetAudienceLocale.xml" beside its preference defaults:
    /// <code>
    /// &lt;TargetAudienceLocale default="Default"&gt;
    ///   &lt;Region name="..."&gt;&lt;Country name="..."&gt;&lt;TargetAudience name="..." /&gt;&lt;/Country&gt;&lt;/Region&gt;
    ///   &lt;TargetAudience name="Default" description="..." catalogId="1" defaultLocale="en"&gt;
    ///     &lt;Locale name="en" description="English" /&gt;
    ///   &lt;/TargetAudience&gt;
    /// &lt;/TargetAudienceLocale&gt;
    /// </code>
    /// The selected target audience and locale are those of the translation context while they are
    /// offered, else the defaults.
    /// </summary>
    public class TargetAudienceLocalePreferences
    {
        public const string FileName = "TargetAudienceLocale.xml";

        private readonly XElement _root;

        /// <summary>
        /// Throws FileNotFoundException when the manufacturer has no such file.
        /// </summary>
        public TargetAudienceLocalePreferences(IUserPreferenceServices userPreferenceServices)
        {
            var fileName = Path.Combine(userPreferenceServices.DefaultPreferencesFilesRootDirectory, userPreferenceServices.Manufacturer, FileName);
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName);
            }

            _root = XDocument.Load(fileName).Root;
        }

        private IEnumerable<XElement> TargetAudienceElements => _root.Elements("TargetAudience");

        /// <summary>
        /// The file's default target audience, else the first it lists.
        /// </summary>
        public string DefaultTargetAudience =>
            (string)_root.Attribute("default") ?? (string)TargetAudienceElements.FirstOrDefault()?.Attribute("name");

        public string SelectedTargetAudience =>
            IsTargetAudienceValid(TranslationContext.CurrentTargetAudience) ? TranslationContext.CurrentTargetAudience : DefaultTargetAudience;

        public bool IsTargetAudienceValid(string targetAudience)
        {
            return FindTargetAudience(targetAudience) != null;
        }

        public bool IsLocaleValid(string locale, string targetAudience)
        {
            return GetLocaleList(targetAudience).Any(l => string.Equals(l.Name, locale, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The target audience's default locale, else its first; null for an unknown audience.
        /// </summary>
        public string GetDefaultLocale(string targetAudience)
        {
            var element = FindTargetAudience(targetAudience);
            return (string)element?.Attribute("defaultLocale") ?? (string)element?.Element("Locale")?.Attribute("name");
        }

        /// <summary>
        /// The locale of the translation context when the target audience offers it, else its
        /// default locale.
        /// </summary>
        public string GetSelectedLocale(string targetAudience)
        {
            return IsLocaleValid(TranslationContext.CurrentLocale, targetAudience) ? TranslationContext.CurrentLocale : GetDefaultLocale(targetAudience);
        }

        /// <summary>
        /// The product catalog of the target audience; 0 when it names none.
        /// </summary>
        public int GetCatalogID(string targetAudience)
        {
            var value = (string)FindTargetAudience(targetAudience)?.Attribute("catalogId");
            return value == null ? 0 : int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public List<string> GetRegionList()
        {
            return _root.Elements("Region").Select(r => (string)r.Attribute("name")).ToList();
        }

        public List<string> GetCountryList(string region)
        {
            return CountriesOf(region).Select(c => (string)c.Attribute("name")).ToList();
        }

        public List<TargetAudienceOrLocale> GetTargetAudienceList()
        {
            return TargetAudienceElements.Select(ToItem).ToList();
        }

        /// <summary>
        /// The target audiences the country offers, in the order the country lists them.
        /// </summary>
        public List<TargetAudienceOrLocale> GetTargetAudienceList(string country)
        {
            return _root.Elements("Region").SelectMany(r => r.Elements("Country"))
                .Where(c => (string)c.Attribute("name") == country)
                .SelectMany(c => c.Elements("TargetAudience"))
                .Select(t => FindTargetAudience((string)t.Attribute("name")))
                .Where(t => t != null)
                .Select(ToItem)
                .ToList();
        }

        public List<TargetAudienceOrLocale> GetLocaleList(string targetAudience)
        {
            return FindTargetAudience(targetAudience)?.Elements("Locale").Select(ToItem).ToList() ?? new List<TargetAudienceOrLocale>();
        }

        public DataTable RegionOptions => ToTable(GetRegionList().Select(r => new TargetAudienceOrLocale(r, r)));

        public DataTable GetCountryOptions(string region)
        {
            return ToTable(GetCountryList(region).Select(c => new TargetAudienceOrLocale(c, c)));
        }

        public DataTable GetLocaleOptions(string targetAudience)
        {
            return ToTable(GetLocaleList(targetAudience));
        }

        private IEnumerable<XElement> CountriesOf(string region)
        {
            return _root.Elements("Region").Where(r => (string)r.Attribute("name") == region).SelectMany(r => r.Elements("Country"));
        }

        private XElement FindTargetAudience(string targetAudience)
        {
            return TargetAudienceElements.FirstOrDefault(t => (string)t.Attribute("name") == targetAudience);
        }

        private static TargetAudienceOrLocale ToItem(XElement element)
        {
            return new TargetAudienceOrLocale((string)element.Attribute("name"), (string)element.Attribute("description"));
        }

        /// <summary>
        /// A table with the columns "Name" (the value stored) and "Description" (the text shown).
        /// </summary>
        private static DataTable ToTable(IEnumerable<TargetAudienceOrLocale> items)
        {
            var table = new DataTable { Locale = CultureInfo.InvariantCulture };
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Description", typeof(string));
            foreach (var item in items)
            {
                table.Rows.Add(item.Name, item.Description);
            }

            return table;
        }
    }
}
