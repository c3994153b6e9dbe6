/*
 * Builds the print dialog's language option from the user's target-audience and locale
 * preferences. It walks every target audience and each of its locales, and keeps only locales that
 * are in a fixed supported set and not already added under an earlier audience. Each kept locale
 * is labelled with a translated language name. The entry whose locale equals the general-tab
 * locale becomes the initial selection. LanguageListItem carries the chosen audience and locale
 * pair and reports it for data tracking as "audience,locale".
 */
using ProFit.Framework.Preferences.UserPreferences;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.CustomPrintDialog
{
	internal static class DeviceGuideLanguageOptionFactory
	{
		internal static ListReportOption<LanguageListItem> BuildPrintLanguageReportOption()
		{
			ObservableCollection<KeyValuePair<LanguageListItem, string>> languages =
				new ObservableCollection<KeyValuePair<LanguageListItem, string>>();

			TargetAudienceLocalePreferences targetAudienceLocalePreferences = UserPreferencesManagerProxy.TargetAudienceLocalePrefs;
			foreach (TargetAudienceOrLocale targetAudience in targetAudienceLocalePreferences.GetTargetAudienceList())
			{
				foreach (TargetAudienceOrLocale locale in targetAudienceLocalePreferences.GetLocaleList(targetAudience.Name))
				{
					// Duplicates are decided by locale alone, so the first audience wins. If "en"
					// is listed under two audiences, only the pair from the audience enumerated
					// first is offered.
					if (!_availableLocales.Contains(locale.Name) ||
						languages.Any(x => x.Key.Locale == locale.Name)) continue;

					// The display text and the list value are the same translated string, so the
					// combobox shows that text while the key keeps the audience and locale.
					LanguageListItem item = new LanguageListItem
					{
						TargetAudience = targetAudience.Name,
						Locale = locale.Name,
						Text = GetWrittenLaguageText(locale.Name)
					};

					languages.Add(new KeyValuePair<LanguageListItem, string>(item, item.Text));
				}
			}

			GeneralTabUserPreferencesFacade generalTabFacade = new GeneralTabUserPreferencesFacade();
			// When no entry matches the general-tab locale, FirstOrDefault returns a default
			// KeyValuePair. Its Key is then a LanguageListItem whose fields are all null, and that
			// becomes the initial selection.
			KeyValuePair<LanguageListItem, string> matchingString = languages
				.FirstOrDefault(x => x.Key.Locale == generalTabFacade.Locale);

			// With exactly one language there is nothing to choose, so no option is returned. An
			// empty list does not return here and still yields an option.
			if (languages.Count == 1) return null;

			return new ListReportOption<LanguageListItem>(
                UITranslator.GetString(ProFitStringKeys.MBSetting_ReportLanguage), true, true, languages, matchingString.Key, "Print Language");
		}

		/// <summary>
		/// The comparison is case-sensitive. Each of the 24 codes in _availableLocales has a case
		/// here, so the empty-string default is reached only for codes outside that set.
		/// </summary>
		private static string GetWrittenLaguageText(string localeCode)
		{
			switch (localeCode)
			{
				case "en": return UITranslator.GetString(ProFitStringKeys.Language_Selection_en);
				case "es": return UITranslator.GetString(ProFitStringKeys.Language_Selection_es);
				case "bg": return UITranslator.GetString(ProFitStringKeys.Language_Selection_bg);
				case "zh-cn": return UITranslator.GetString(ProFitStringKeys.Language_Selection_zh_cn);
				case "zh-tw": return UITranslator.GetString(ProFitStringKeys.Language_Selection_zh_tw);
				case "cs": return UITranslator.GetString(ProFitStringKeys.Language_Selection_cs);
				case "nl": return UITranslator.GetString(ProFitStringKeys.Language_Selection_nl);
				case "da": return UITranslator.GetString(ProFitStringKeys.Language_Selection_da);
				case "fr": return UITranslator.GetString(ProFitStringKeys.Language_Selection_fr);
				case "de": return UITranslator.GetString(ProFitStringKeys.Language_Selection_de);
				case "el": return UITranslator.GetString(ProFitStringKeys.Language_Selection_el);
				case "hu": return UITranslator.GetString(ProFitStringKeys.Language_Selection_hu);
				case "it": return UITranslator.GetString(ProFitStringKeys.Language_Selection_it);
				case "ja": return UITranslator.GetString(ProFitStringKeys.Language_Selection_ja);
				case "ko": return UITranslator.GetString(ProFitStringKeys.Language_Selection_ko);
				case "pl": return UITranslator.GetString(ProFitStringKeys.Language_Selection_pl);
				case "pt": return UITranslator.GetString(ProFitStringKeys.Language_Selection_pt);
				case "ru": return UITranslator.GetString(ProFitStringKeys.Language_Selection_ru);
				case "tr": return UITranslator.GetString(ProFitStringKeys.Language_Selection_tr);
				case "fi": return UITranslator.GetString(ProFitStringKeys.Language_Selection_fi);
				case "id": return UITranslator.GetString(ProFitStringKeys.Language_Selection_id);
				case "no": return UITranslator.GetString(ProFitStringKeys.Language_Selection_no);
				case "sv": return UITranslator.GetString(ProFitStringKeys.Language_Selection_sv);
				case "th": return UITranslator.GetString(ProFitStringKeys.Language_Selection_th);
				default: return string.Empty;
			}
		}

		/// <summary>
		/// The default comparer is case-sensitive, so "EN" or "zh-CN" from preferences is filtered
		/// out. Keep this set in step with the cases in GetWrittenLaguageText.
		/// </summary>
		private static HashSet<string> _availableLocales = new HashSet<string>
		{
			"en","es","bg","zh-cn","zh-tw","da","cs","nl","fi","fr","de","el","hu","id","it","ja",
			"ko","no","pl","pt","ru","sv","th","tr"
		};
	}

	/// <summary>
	/// Because this is a struct, a default instance has null TargetAudience, Locale and Text. That
	/// is what an unmatched selection yields.
	/// </summary>
	public struct LanguageListItem : IDataTrackingStringReporter
	{
		public string TargetAudience;
		public string Locale;
		public string Text;
		public string DataTrackingString
		{
			// Invariant formatting keeps the output stable across UI cultures. For example,
			// audience "Adult" with locale "de" gives "Adult,de", and a null field formats as
			// empty.
			get { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}",TargetAudience, Locale); }
		}
	}
}
