/*
 * Stages fast-view report data on a session that has fittings and is not legacy, but only when
 * fast data is supported and enabled in the user preferences, or when some item already holds fast
 * view data.
 */
using System.Linq;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.OfficeSystem;

namespace ProFit.Application.MVC
{
    public static class OfficeSystemUtil
    {
        public static void GenerateFastData(IOfficeSystemFittingSession session)
        {
            if(session.Fittings.Any())
            {
                bool juneau = ProFit.OfficeSystem.OfficeSystemRoot.Instance.SupportsFastData && new ProFit.Framework.Preferences.UserPreferencesLogicCore.GeneralTabUserPreferencesFacade().SaveFastData;
                bool original = session.Items.Any(f => f.FastViewData != null);
                if((juneau|| original) && !session.IsLegacy)
                {
                    // The report is serialized in backup-only form only when the journal subtype
                    // is BackupOnly; a null journal counts as not backup-only.
                    session.StageFastViewData(OfficeSystemRoot.Instance.SerializeFittingReport(session.Journal?.SubType == OfficeSystemJournalSubType.BackupOnly));
                }
            }
        }
    }
}
