/*
 * Collects the print options for the Device Guide report: six accessory or tips toggles, a
 * smartphone compatibility toggle and a language choice list, each stored through SetProperty.
 * GetReportOptions hands them to the base class in a fixed order, with the language list last. A
 * static check on the current target audience tells callers whether the smartphone compatibility
 * option applies.
 */
using System.Collections.Generic;
using ProFit.Application.FittingViews.CustomPrintDialog;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;

namespace ProFit.Application.FittingViews.Reports
{
    /// <summary>
    /// Report options for the Device Guide report.
    /// </summary>
    public class DeviceGuideReportOptions : ReportOptionsBase
    {
        #region Public Properties

        public ReportOption IncludeStarLink2Remote
        {
            get => _includeStarLink2Remote;
            set => SetProperty(ref _includeStarLink2Remote, value);
        }

        public ReportOption IncludeTVStreamer
        {
            get => _includeTvStreamer;
            set => SetProperty(ref _includeTvStreamer, value);
        }

        public ReportOption IncludeMFA
        {
            get => _includeMFA;
            set => SetProperty(ref _includeMFA, value);
        }
        public ReportOption IncludeMiniRemote
        {
            get => _includeMiniRemote;
            set => SetProperty(ref _includeMiniRemote, value);
        }

        public ReportOption IncludeTableMic
        {
            get => _includeTableMic;
            set => SetProperty(ref _includeTableMic, value);
        }

        public ReportOption IncludeTips
        {
            get => _includeTips;
            set => SetProperty(ref _includeTips, value);
        }

        /// <summary>
        /// Unlike the other options, this one carries a list of LanguageListItem entries; because
        /// it sits in the same array as the plain options, ListReportOption has to convert to
        /// ReportOption.
        /// </summary>
        public ListReportOption<LanguageListItem> LanguageOption
        {
            get => _languageOption;
            set => SetProperty(ref _languageOption, value);
        }

        public ReportOption IncludeSmartphoneCompatibility
        {
            get => _includeSmartphoneCompatibility;
            set => SetProperty(ref _includeSmartphoneCompatibility, value);
        }

        #endregion Public Properties

        #region Private Variables

        private ReportOption _includeStarLink2Remote;
        private ReportOption _includeTvStreamer;
        private ReportOption _includeMFA;
        private ReportOption _includeMiniRemote;
        private ReportOption _includeTableMic;
        private ReportOption _includeTips;
        private ReportOption _includeSmartphoneCompatibility;
        private ListReportOption<LanguageListItem> _languageOption;

        #endregion Private Variables

        #region Public Functions (static)

        /// <summary>
        /// Return true if the current target audience supports smartphone compatibility, false otherwise
        /// </summary>
        public static bool ManufacturerSupportsSmartphoneCompatibility()
        {
            string targetAudience = TranslationContext.CurrentTargetAudience;
            if ((targetAudience == (string)TargetAudience.Telriria) || (targetAudience == (string)TargetAudience.SyleVo))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Protected Override Functions

        /// <summary>
        /// Array order is the order the base class receives; new[] infers ReportOption as the
        /// element type, so the language list is passed as a ReportOption, and any option never
        /// assigned is passed as a null element.
        /// </summary>
        protected override IReadOnlyList<ReportOption> GetReportOptions()
        {
            return new[]
                {
                    IncludeStarLink2Remote,
                    IncludeTVStreamer,
                    IncludeMFA,
                    IncludeMiniRemote,
                    IncludeTableMic,
                    IncludeTips,
                    IncludeSmartphoneCompatibility,
                    LanguageOption,
                };                
        }
        #endregion Protected Override Functions
    }
}
