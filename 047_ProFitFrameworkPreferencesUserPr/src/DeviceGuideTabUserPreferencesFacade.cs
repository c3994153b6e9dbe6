using System.Collections.Generic;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFitStringEnums;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class DeviceGuideTabUserPreferencesFacade : CommonDelegateUserPreferencesFacade
    {
        public DeviceGuideTabUserPreferencesFacade()
        {
            RebuildTipsForSuccess();
        }

        /// <summary>
        /// Replaces all tip objects, re-reading preferences and translated defaults; items from the
        /// earlier list are no longer tracked.
        /// </summary>
        public void RebuildTipsForSuccess()
        {
            // Each tip pairs matching numbered Text and Include preferences; swapping them would
            // cross-wire tips.
            TipsForSuccess = new List<DeviceGuideTabTipForSuccess>
                             {
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess1Text, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess1Include, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault1)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess2Text, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess2Include, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault2)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess3Text, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess3Include, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault3)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess4Text, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess4Include, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault4)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess5Text, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess5Include, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault5)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess6Text, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess6Include, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault6)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess7Text, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess7Include, UITranslator.GetString(ProFitStringKeys.UserPreferenceDeviceGuideTipForSuccessDefault7)),
                                 new DeviceGuideTabTipForSuccess(UserPrefManager, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess8Text, UserPreference.UserPreferenceDeviceGuideTabTipForSuccess8Include, string.Empty)
                             };
        }

        public IEnumerable<DeviceGuideTabTipForSuccess> TipsForSuccess { get; private set; }
    }
}
