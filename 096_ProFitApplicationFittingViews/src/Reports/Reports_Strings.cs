/*
 * Each constant is defined as nameof itself, so its value is always exactly its own identifier,
 * and the translator looks up a key spelled the same way. Renaming a member therefore changes the
 * key it sends, and the translation data must carry the new name for the lookup to match. Because
 * the values are const, they are compiled into callers, which must be rebuilt after any change.
 */
namespace ProFit.Application.FittingViews.Reports
{
    /// <summary>
    /// Keys of the report dialog's strings in the translation data (no file holds this class: written from its one caller,
    /// the print view model); a member's value is its own name, the key that <c>UITranslator.GetString(string)</c> looks up.
    /// </summary>
    public static class Reports_Strings
    {
        /// <summary>
        /// The doubled DC_DC_ prefix is part of the key as well, since nameof copies the whole
        /// identifier. Declaration order of the constants has no effect.
        /// </summary>
        public const string DC_DC_REPORT_OPTION_GRAPHS = nameof(DC_DC_REPORT_OPTION_GRAPHS);
        public const string DC_DC_REPORT_OPTION_INCLUDE_STREAMING = nameof(DC_DC_REPORT_OPTION_INCLUDE_STREAMING);
        public const string DC_DC_REPORT_OPTION_LEMINIREMOTE = nameof(DC_DC_REPORT_OPTION_LEMINIREMOTE);
        public const string DC_DC_REPORT_OPTION_LEREMOTE = nameof(DC_DC_REPORT_OPTION_LEREMOTE);
        public const string DC_DC_REPORT_OPTION_LEREMOTECONTROL = nameof(DC_DC_REPORT_OPTION_LEREMOTECONTROL);
        public const string DC_DC_REPORT_OPTION_LETABLEMIC = nameof(DC_DC_REPORT_OPTION_LETABLEMIC);
        public const string DC_DC_REPORT_OPTION_LETVSTREAMER = nameof(DC_DC_REPORT_OPTION_LETVSTREAMER);
        public const string DC_DC_REPORT_OPTION_MFA = nameof(DC_DC_REPORT_OPTION_MFA);
        public const string DC_DC_REPORT_OPTION_MINIREMOTE = nameof(DC_DC_REPORT_OPTION_MINIREMOTE);
        public const string DC_DC_REPORT_OPTION_NUMERICINFORMATION = nameof(DC_DC_REPORT_OPTION_NUMERICINFORMATION);
        public const string DC_DC_REPORT_OPTION_REMOTE = nameof(DC_DC_REPORT_OPTION_REMOTE);
        public const string DC_DC_REPORT_OPTION_REMOTECONTROL2 = nameof(DC_DC_REPORT_OPTION_REMOTECONTROL2);
        public const string DC_DC_REPORT_OPTION_SMARTPHONECOMPATIBILITY = nameof(DC_DC_REPORT_OPTION_SMARTPHONECOMPATIBILITY);
        public const string DC_DC_REPORT_OPTION_TABLEMIC = nameof(DC_DC_REPORT_OPTION_TABLEMIC);
        public const string DC_DC_REPORT_OPTION_TIPS_FOR_SUCCESS = nameof(DC_DC_REPORT_OPTION_TIPS_FOR_SUCCESS);
        public const string DC_DC_REPORT_OPTION_TVSTREAMER = nameof(DC_DC_REPORT_OPTION_TVSTREAMER);
        /// <summary>
        /// No prefix is added or removed: the key is this full identifier, exactly as written.
        /// </summary>
        public const string DC_DC_REPORT_TEMPLATE_VERIFICATION = nameof(DC_DC_REPORT_TEMPLATE_VERIFICATION);
        /// <summary>
        /// From here on the prefix is a single DC_, and the keys differ from the ones above in the
        /// same way.
        /// </summary>
        public const string DC_REPORT_OPTION_DATA_LOG_GAIN_ADAPTATION = nameof(DC_REPORT_OPTION_DATA_LOG_GAIN_ADAPTATION);
        public const string DC_REPORT_OPTION_INCLUDE_AUTOFITGRAPHS = nameof(DC_REPORT_OPTION_INCLUDE_AUTOFITGRAPHS);
        public const string DC_REPORT_OPTION_INCLUDE_AUTOREMGRAPHS = nameof(DC_REPORT_OPTION_INCLUDE_AUTOREMGRAPHS);
        public const string DC_REPORT_OPTION_INCLUDE_SESSION_NOTES = nameof(DC_REPORT_OPTION_INCLUDE_SESSION_NOTES);
        public const string DC_REPORT_TEMLATE_NAME_AUDIOGRAM = nameof(DC_REPORT_TEMLATE_NAME_AUDIOGRAM);
        public const string DC_REPORT_TEMPLATE_DATALOG = nameof(DC_REPORT_TEMPLATE_DATALOG);
        public const string DC_REPORT_TEMPLATE_DEVICEGUIDE = nameof(DC_REPORT_TEMPLATE_DEVICEGUIDE);
        public const string DC_REPORT_TEMPLATE_FITTINGOFFICE = nameof(DC_REPORT_TEMPLATE_FITTINGOFFICE);
        /// <summary>
        /// This member has no DC prefix at all, so its key starts with REPORT_.
        /// </summary>
        public const string REPORT_HEARINGLOSSSIMULATION = nameof(REPORT_HEARINGLOSSSIMULATION);
    }
}
