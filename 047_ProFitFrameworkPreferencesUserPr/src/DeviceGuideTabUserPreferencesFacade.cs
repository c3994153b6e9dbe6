/*
 * Holds the device guide tab's eight tips for success, each bound to its own text and include
 * preferences in UserPrefManager. The list is built in the constructor and can be rebuilt on
 * demand.
 */
using System.Collections.Generic;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFitStringEnums;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class DeviceGuideTabUserPreferencesFacade : CommonDelegateUserPreferencesFacade
    {
        /// <summary>
        /// Builds the list during construction, so TipsForSuccess is set before the constructor
        /// returns.
        /// </summary>
        public DeviceGuideTabUserPreferencesFacade()
        {
            RebuildTipsForSuccess();
        }

        /// <summary>
        /// Replaces the whole list with new tip objects that reread both preferences and fetch the
        /// default texts from UITranslator again. Tip instances a caller obtained earlier are not
        /// updated and keep their own state.
        /// </summary>
        public void RebuildTipsForSuccess()
        {
            // Tips 1 to 7 get default texts from UITranslator, while tip 8 gets an empty default.
            // Clearing tip 8's text therefore leaves it blank and unchecks Include, instead of
            // restoring a stock tip.
            TipsForSuccess = new List<DeviceGuideTabTipForSuccess>
                             {
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.DeviceGuideTipsForSuccessText1, UserPreference.DeviceGuideTipsForSuccessInclude1, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault1)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.DeviceGuideTipsForSuccessText2, UserPreference.DeviceGuideTipsForSuccessInclude2, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault2)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.DeviceGuideTipsForSuccessText3, UserPreference.DeviceGuideTipsForSuccessInclude3, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault3)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.DeviceGuideTipsForSuccessText4, UserPreference.DeviceGuideTipsForSuccessInclude4, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault4)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.DeviceGuideTipsForSuccessText5, UserPreference.DeviceGuideTipsForSuccessInclude5, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault5)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.DeviceGuideTipsForSuccessText6, UserPreference.DeviceGuideTipsForSuccessInclude6, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault6)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.DeviceGuideTipsForSuccessText7, UserPreference.DeviceGuideTipsForSuccessInclude7, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault7)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.DeviceGuideTipsForSuccessText8, UserPreference.DeviceGuideTipsForSuccessInclude8, string.Empty)
                             };
        }

        /// <summary>
        /// Exposed as IEnumerable with a private setter, so callers can read tips and change their
        /// Text and Include, but only RebuildTipsForSuccess swaps in a new list.
        /// </summary>
        public IEnumerable<DeviceGuideTabTipForSuccess> TipsForSuccess { get; private set; }
    }
}
