/*
 * Builds ProductSelectionManager instances from the shared repository container, the catalog ID
 * for the current target audience, and the audiogram provider the caller passes in. The static
 * constructor creates a general-tab preferences facade once, on first use of the class.
 */
using ProFit.Framework.Utils;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.ProductSelection;

using ProFit.Framework.Components;

using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.MVC
{
    internal static class ProductSelectionManagerFactory
    {
        private static readonly GeneralTabUserPreferencesFacade _GeneralUserPreferences;

        static ProductSelectionManagerFactory()
        {
            _GeneralUserPreferences = new GeneralTabUserPreferencesFacade();
        }

        public static ProductSelectionManager CreateProductSelectionManager(SelectionAudiogramProvider selectionTargetProvider)
        {
            // The catalog ID is looked up on every call, so managers created after a
            // target-audience change use the new catalog.
            return new ProductSelectionManager(NGDataUtils.RepositoryContainer,
                                               UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetCatalogID(TranslationContext.CurrentTargetAudience),
                                               selectionTargetProvider,
                                               false,
                                               true);
        }
    }
}
