/*
 * Lists the report header choices; the first three are tagged with the name they are saved under
 * as user preferences, and the later members are aliases that reuse those values.
 */
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public enum ReportHeaderOptions
    {
        [SavableUserPreference("UseManufLogo")]
        UseManufacturerLogo = 0,
        [SavableUserPreference("UsePersonalLogo")]
        UsePersonalLogo,
        [SavableUserPreference("UseText")]
        UseText,

        // 096 Reports: the report header's spellings of the options above
        ManufacturerLogo = UseManufacturerLogo,
        PersonalLogo = UsePersonalLogo,
        /// <summary>
        /// Personal and PersonalLogo both equal UsePersonalLogo (1), so they compare equal and
        /// cannot appear as separate case labels in one switch.
        /// </summary>
        Personal = UsePersonalLogo,
        PersonalText = UseText,
    }
}
