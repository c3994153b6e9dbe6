using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Application.GlobalViews.SimulateProducts.DetailView;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.ProductSelection;
using Xunit;

namespace ProFit.Tests.ProductSelection
{
    /// <summary>
    /// The product selection screen's picker (097 ProductInitialSelectionManager) over the catalog
    /// that product selection's data provider (062) reads from the master export of the program's
    /// common data folder: the fitter's filters narrow the products offered down to the one chosen.
    /// Choosing it on its tile (105 ProductControlViewModel.SetSelectedProduct) goes on into
    /// ProductSelectionManager, whose sides set a WPF ImageSource as they are made: not run here.
    /// </summary>
    public sealed class ProductSelectionTests : IDisposable
    {
        private const int Catalog = 7;
        /// <summary>The master export in the folder that TeldeLiaDataPath (112) gives NGDataUtils: Assets beside the program, which also holds the shipped voice data.</summary>
        private readonly string _masterExport = Path.Combine(AppContext.BaseDirectory, "Assets", "ZenrovioProductData", "MasterMelverexExport.db");

        public ProductSelectionTests()
        {
            File.Delete(_masterExport);
            Directory.CreateDirectory(Path.GetDirectoryName(_masterExport));
            using var connection = new SQLite.SQLiteConnection(_masterExport);
            foreach (var statement in new[]
            {
                "CREATE TABLE PROGRAM (ID INTEGER, NAME TEXT, RELEASE_ORDER INTEGER)",
                "CREATE TABLE PRODUCT_PROFILE (ID INTEGER, NAME TEXT)",
                "CREATE TABLE TIER (ID INTEGER, NAME TEXT, SORT_ORDER INTEGER)",
                "CREATE TABLE CIRCUIT_CONFIGURATION (ID INTEGER, PERMANENT_ID INTEGER, CIRCUIT_CONFIGURATION_PHYSICAL_VOLUME_CONTROL_ID INTEGER, CIRCUIT_CONFIGURATION_SWITCH_ID INTEGER, IS_DIRECTIONAL INTEGER, HAS_TELECOIL INTEGER, HAS_GMR INTEGER, EXTENDED_ATTRIBUTES_ENUM_VALUE INTEGER)",
                "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER, PRODUCT_PROFILE_ID INTEGER, TIER_ID INTEGER, STYLE_ID INTEGER, MATRIX_PEAK_OUTPUT INTEGER, MATRIX_MAX_GAIN INTEGER, POWER_LEVEL TEXT, LEGACY_AID_STORAGE_CIRCUIT_FEATURE_PACKAGE_ID INTEGER, CONNECTION_CAPABILITY_FLAGS INTEGER, IS_RECHARGEABLE INTEGER, LEGACY_AID_STORAGE_PRODUCT_FAMILY_ID INTEGER, LEGACY_AID_STORAGE_DESIGN_GROUP_ID INTEGER, FIRMWARE_CONFIGURATION_FIRST_DIGIT INTEGER, CIRCUIT_CONFIGURATION_ID INTEGER, RELEASE_PROGRAM_ID INTEGER, RIC_RECEIVER_TYPES INTEGER, IS_HEARING_PROTECTION INTEGER, IS_PICCOLO INTEGER)",
                "CREATE TABLE BRAND (ID INTEGER, NAME TEXT)",
                "CREATE TABLE CATALOG (ID INTEGER, AID_STORAGE_CATALOG_ID INTEGER, NAME TEXT, BRAND_ID INTEGER, IS_RETIRED INTEGER)",
                "CREATE TABLE MASTER_MARKETING_SERIES (ID INTEGER, CAT_RESOURCE_KEY TEXT, NAME TEXT, SORT_ORDER INTEGER)",
                "CREATE TABLE MASTER_MARKETING_LINE (ID INTEGER, AID_STORAGE_MASTER_MARKETING_LINE_ID INTEGER, CAT_RESOURCE_KEY TEXT, NAME TEXT, MASTER_MARKETING_SERIES_ID INTEGER, SORT_ORDER INTEGER)",
                "CREATE TABLE MASTER_MARKETING_STYLE (ID INTEGER, CAT_RESOURCE_KEY TEXT)",
                "CREATE TABLE MARKETED_HEARING_AID_CONFIGURATION (HEARING_AID_CONFIGURATION_ID INTEGER, CATALOG_ID INTEGER, MASTER_MARKETING_LINE_ID INTEGER, MASTER_MARKETING_STYLE_ID INTEGER, OVERRIDE_ALLOWED_RIC_RECEIVER_TYPE_ID INTEGER, AVAILABLE_FOR_FITTING_PRODUCT_SELECTION INTEGER, AVAILABLE_FOR_MANUFACTURING_NEW_ORDERS INTEGER, AVAILABLE_FOR_MANUFACTURING_REMAKE_OR_REPAIR INTEGER, INCLUDE_IN_AUTO_MATRIX_SELECTION INTEGER, MARKETED_HEARINGAID_CONFIGURATION_FIRST_READ_GROUP_ID INTEGER, AID_STORAGE_LEGACY_PRODUCT_LINE_INCLUDE_ID INTEGER)",
                "INSERT INTO PROGRAM VALUES (1, 'Orion', 10)",
                "INSERT INTO PRODUCT_PROFILE VALUES (1, 'Lyra')",
                "INSERT INTO TIER VALUES (1, 'Flagship', 1), (2, 'MidLevel', 3)",
                "INSERT INTO CIRCUIT_CONFIGURATION VALUES (1, 2, 2, 4, 0, 0, 1, 0)",
                "INSERT INTO BRAND VALUES (1, 'Zenrovio')",
                FormattableString.Invariant($"INSERT INTO CATALOG VALUES (1, {Catalog}, 'Main catalog', 1, 0)"),
                "INSERT INTO MASTER_MARKETING_SERIES VALUES (1, 'Series_Lyra', 'Lyra', 1), (2, 'Series_Vega', 'Vega', 2)",
                "INSERT INTO MASTER_MARKETING_LINE VALUES (1, 55, 'Line_Lyra', 'Lyra', 1, 1), (2, 56, 'Line_Vega', 'Vega', 2, 1)",
                "INSERT INTO MASTER_MARKETING_STYLE VALUES (1, 'Style_RIC'), (2, 'Style_CIC')",
                // A flagship RIC and CIC in the Lyra series, a mid-level RIC in the Vega series.
                FormattableString.Invariant($"INSERT INTO HEARING_AID_CONFIGURATION VALUES (1, 21001, 1, 1, {(int)Style.RIC312}, 118, 50, 'M', 9, 0, 0, 630, 3, 20, 1, 1, 1, 0, 1)"),
                FormattableString.Invariant($"INSERT INTO HEARING_AID_CONFIGURATION VALUES (2, 21002, 1, 2, {(int)Style.RIC312}, 112, 45, 'M', 9, 0, 0, 630, 3, 20, 1, 1, 1, 0, 1)"),
                FormattableString.Invariant($"INSERT INTO HEARING_AID_CONFIGURATION VALUES (3, 21003, 1, 1, {(int)Style.CIC}, 110, 45, 'M', 9, 0, 0, 630, 3, 20, 1, 1, 0, 0, 1)"),
                "INSERT INTO MARKETED_HEARING_AID_CONFIGURATION VALUES (1, 1, 1, 1, NULL, 1, 1, 1, 1, NULL, 0), (2, 1, 2, 1, NULL, 1, 1, 1, 1, NULL, 0), (3, 1, 1, 2, NULL, 1, 1, 1, 1, NULL, 0)",
            })
            {
                connection.Execute(statement);
            }
        }

        public void Dispose()
        {
            FirstReadTracker.FirstReadGroupsOverrideForIntegrationTests = null;
            File.Delete(_masterExport);
        }

        [Fact]
        public void TheFittersFiltersNarrowTheOfferedProductsToTheOneChosen()
        {
            NGDataUtils.SetCatalogId(Catalog);
            FirstReadTracker.FirstReadGroupsOverrideForIntegrationTests = new List<int>();
            using var picker = new ProductInitialSelectionManager(Catalog);

            // The major-style segment starts on the RIC, which leaves the CIC out.
            var offered = picker.VisibleProducts.Select(c => c.MarketedHearingAidConfiguration.HearingAidConfigurationId).ToList();
            // The tier section (4): mid level (34).
            picker.FilterSections.Single(s => s.ID == 4).FilterItems.Single(i => i.ID == 34).FilterActive = true;
            var chosen = picker.VisibleProducts.Single();

            Assert.Equal(new[] { 21001, 21002 }, offered.OrderBy(id => id));
            Assert.Equal(21002, chosen.MarketedHearingAidConfiguration.HearingAidConfigurationId);
            Assert.Equal(("Series_Vega", Tier.MidLevel), (chosen.MarketedHearingAidConfiguration.MarketedProductSeriesStringKey, chosen.MarketedHearingAidConfiguration.Tier));
        }

        /// <summary>
        /// An in-ear custom device (ITE, matrix 110/47) gets the Custom fitting range (step 45), as the other in-ear
        /// shell styles do, not the BTE one (whose lowest step, 49, it does not reach).
        /// </summary>
        [Fact]
        public void AnInEarCustomDeviceGetsTheCustomFittingRange()
        {
            var range = FittingRangeData.GetFittingRange(Style.ITE, default(RICReceiverType), new Matrix("110/47"));

            Assert.Equal(new double[] { 75, 75, 75, 85, 85, 85 }, range.UpperCurve.Levels);
        }

        /// <summary>
        /// The simulated product's detail view (105): with the left ear alone being fitted, a circuit option the left
        /// side offers enabled can be chosen on the left.
        /// </summary>
        [Fact]
        public void ACircuitOptionIsEnabledOnTheLeftWhileTheLeftEarAloneIsFitted()
        {
            var side = (ProductSelectionSideViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ProductSelectionSideViewModel));
            var left = new ProductSelectionOption(side, new SelectionInput(null, "Coil", "Coil", false, true, null));
            var model = (SelectionModel)RuntimeHelpers.GetUninitializedObject(typeof(SelectionModel));
            var option = new CircuitOption(left, null, model, () => false);

            model.CurrentSide = FittingSide.Left;

            Assert.True(option.IsEnabledLeft);
        }

        /// <summary>
        /// A product's feature lines (105 FeatureText): of two bulleted lines under one heading, the first holds
        /// nothing under it; the heading holds both.
        /// </summary>
        [Fact]
        public void OfTwoBulletedLinesTheFirstHoldsNoSubItems()
        {
            var heading = new FeatureText("Features");
            var first = new FeatureText("{0}Speech", heading);
            var second = new FeatureText("{0}Music", first);

            Assert.Equal((true, false, heading), (heading.ContainsSubItems, first.ContainsSubItems, second.Parent));
        }
    }
}
