/*
 * Sets up the product-simulation screen. It creates a ProductInitialSelectionManager for the
 * catalog of the current target audience, then a ProductGridControlViewModel that receives that
 * manager, the shared ProductSelectionManager and this parent. Dispose releases the grid view
 * model before the manager it was built on. SupportsProductFiltering reads a UI configuration
 * feature flag.
 */
using System;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.ProductSelection;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Application.GlobalViews.SimulateProducts
{
    public class MasterViewModel : IDisposable
    {
        public MasterViewModel(ProductSelectionManager productSelectionManager)
        {
             // The catalog ID comes from the locale preferences for the current target audience.
             // This manager must exist before the next line, because the grid view model is given
             // it.
             ProductInitialSelectionManager = new ProductInitialSelectionManager(UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetCatalogID(Framework.Components.TranslationContext.CurrentTargetAudience));
            ProductGridControlViewModel = new ProductGridControlViewModel(ProductInitialSelectionManager, productSelectionManager, this);
        }

        public ProductGridControlViewModel ProductGridControlViewModel { get; }

        public ProductInitialSelectionManager ProductInitialSelectionManager { get; }

        public void Dispose()
        {
            // The grid view model is disposed first, then the initial selection manager it was
            // constructed with.
            ProductGridControlViewModel?.Dispose();
            ProductInitialSelectionManager?.Dispose();
        }

        public bool SupportsProductFiltering => UIConfigurationManager
            .SupportsUIConfigurationFeature(UIConfigurationFeature.ProductFiltering);
    }
}
