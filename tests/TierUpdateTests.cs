/*
 * Tests the tier update's configuration change on a fitting that has been saved and loaded back.
 * AddCatalog extends the product's two SQLite exports with extra configurations, marketing lines,
 * styles and a catalog. LoadSavedFitting round-trips a faked session through the XML session
 * serializer, so the result is a controller of its own with only the hearing aid state service
 * attached. The state service is then asked to locate a target configuration by its marketed key,
 * judge its compatibility and carry out the change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;
using ProFit.Tests.EAModel;
using ProFit.Tests.SessionSerialization;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.TierUpdate
{
    /// <summary>
    /// The tier update's configuration change: the fitting is loaded back from its saved session as a controller of
    /// its own, and the hearing aid state service moves it to another marketed configuration of its catalog.
    /// </summary>
    public class TierUpdateTests
    {
        /// <summary>
        /// Discovery that offers only the state service factory, so the loaded fitting gets that
        /// one service and no others.
        /// </summary>
        private sealed class StateServiceOnly : FittingServiceDiscoveryMechanism
        {
            public override IEnumerable<FittingServiceFactory> AvailableComponents(Action<Type, Exception> onLoadError = null) =>
                new FittingServiceFactory[] { new HearingAidStateServiceFactory() };

            /// <summary>
            /// The state service needs no extra types for serialization.
            /// </summary>
            public override IEnumerable<Type> SerializationKnownTypes() => new Type[0];
        }

        /// <summary>
        /// The product's catalog 1: its configuration 4711 (Flagship, marketing line 1) and, of the same hardware,
        /// 4712 (HighEnd, line 2) and 4713 (another style, line 3).
        /// </summary>
        private static void AddCatalog(PiccoloAidProduct product)
        {
            // Both databases live under the product's common data path, so the rows must be
            // written there before the fitting is loaded.
            var productData = Path.Combine(product.CommonDataPath.GetCommonDataPath(), "ZenrovioProductData");
            // Adds configurations 4712 and 4713 to the first export, along with the tier, brand,
            // catalog and marketing tables the catalog lookup reads. All three marketed rows
            // belong to catalog 1.
            FourSegmentModelTests.Execute(Path.Combine(productData, "MasterMelverexExport.db"),
                $"INSERT INTO HEARING_AID_CONFIGURATION VALUES (2, 4712, 3, 1, 2, {(int)Style.CIC}, 118, 50, 'M', 0, 0, 0, 0, 0, 20, 1, 1, 0, 1)",
                $"INSERT INTO HEARING_AID_CONFIGURATION VALUES (3, 4713, 3, 1, 2, {(int)Style.ITC}, 118, 50, 'M', 0, 0, 0, 0, 0, 20, 1, 1, 0, 1)",
                "INSERT INTO TIER VALUES (2, 'HighEnd', 2)",
                "CREATE TABLE BRAND (ID INTEGER, NAME TEXT)",
                "CREATE TABLE CATALOG (ID INTEGER, AID_STORAGE_CATALOG_ID INTEGER, NAME TEXT, BRAND_ID INTEGER, IS_RETIRED INTEGER)",
                "CREATE TABLE MASTER_MARKETING_SERIES (ID INTEGER, CAT_RESOURCE_KEY TEXT, NAME TEXT, SORT_ORDER INTEGER)",
                "CREATE TABLE MASTER_MARKETING_LINE (ID INTEGER, AID_STORAGE_MASTER_MARKETING_LINE_ID INTEGER, CAT_RESOURCE_KEY TEXT, NAME TEXT, MASTER_MARKETING_SERIES_ID INTEGER, SORT_ORDER INTEGER)",
                "CREATE TABLE MASTER_MARKETING_STYLE (ID INTEGER, CAT_RESOURCE_KEY TEXT)",
                "CREATE TABLE MARKETED_HEARING_AID_CONFIGURATION (HEARING_AID_CONFIGURATION_ID INTEGER, CATALOG_ID INTEGER, MASTER_MARKETING_LINE_ID INTEGER, MASTER_MARKETING_STYLE_ID INTEGER, OVERRIDE_ALLOWED_RIC_RECEIVER_TYPE_ID INTEGER, AVAILABLE_FOR_FITTING_PRODUCT_SELECTION INTEGER, AVAILABLE_FOR_MANUFACTURING_NEW_ORDERS INTEGER, AVAILABLE_FOR_MANUFACTURING_REMAKE_OR_REPAIR INTEGER, INCLUDE_IN_AUTO_MATRIX_SELECTION INTEGER, MARKETED_HEARINGAID_CONFIGURATION_FIRST_READ_GROUP_ID INTEGER, AID_STORAGE_LEGACY_PRODUCT_LINE_INCLUDE_ID INTEGER)",
                "INSERT INTO BRAND VALUES (1, 'Zenrovio')",
                "INSERT INTO CATALOG VALUES (1, 1, 'Main catalog', 1, 0)",
                "INSERT INTO MASTER_MARKETING_SERIES VALUES (1, 'Series_Lyra', 'Lyra', 100)",
                "INSERT INTO MASTER_MARKETING_LINE VALUES (1, 1, 'Line_Lyra', 'Lyra', 1, 1), (2, 2, 'Line_Lyra_HighEnd', 'Lyra', 1, 2), (3, 3, 'Line_Lyra_Itc', 'Lyra', 1, 3)",
                "INSERT INTO MASTER_MARKETING_STYLE VALUES (1, 'Style_CIC'), (2, 'Style_ITC')",
                "INSERT INTO MARKETED_HEARING_AID_CONFIGURATION VALUES (1, 1, 1, 1, NULL, 1, 1, 1, 1, NULL, 0), (2, 1, 2, 1, NULL, 1, 1, 1, 1, NULL, 0), (3, 1, 3, 2, NULL, 1, 1, 1, 1, NULL, 0)");
            // Gives 4712 and 4713 rows in the second export, both with the same design
            // configuration value and the same left-side dynamic entries.
            FourSegmentModelTests.Execute(Path.Combine(productData, "OrionMelverexExport.db"),
                "INSERT INTO HEARING_AID_CONFIGURATION (ID, AID_STORAGE_HEARING_AID_CONFIGURATION_ID, HEARING_AID_DESIGN_CONFIGURATION_ID) VALUES (8, 4712, 70), (9, 4713, 70)",
                $"INSERT INTO DYNAMIC_HEARING_AID_CONFIGURATION VALUES (8, 6, 8, {(int)Side.Left}, 1, 0), (9, 6, 8, {(int)Side.Left}, 1, 0)");
        }

        private static IMarketedHearingAidController LoadSavedFitting(PiccoloAidProduct product)
        {
            // The factory comes from the PC discovery mechanism, and the same factory is used to
            // deserialize, so the loaded aid is built the same way.
            var factory = product.CreateFactory(new PRINOZO.App.HearingAid.PC.PCVirtualFittingServiceDiscoveryMechanism());
            var aid = product.CreateAid(factory);
            // Fake session controller that answers only the configuration key and a controller
            // holding the new aid. These are the members the serializer reads here.
            var session = Answers.Create<IMarketedHearingAidController>(("get_MarketedHearingAidConfigurationKey", _ => PiccoloAidProduct.Key),
                ("get_HearingAidController", _ => Answers.Create<IHearingAidController>(("get_VirtualHearingAid", _ => aid))));
            var serializer = new FittingSessionSerializer(new XmlSerializationStrategy());
            using var stream = new MemoryStream();
            serializer.Serialize(session, stream);
            // Rewinds the stream after writing, otherwise deserialization would start at the end
            // and read nothing.
            stream.Position = 0;
            // Passes StateServiceOnly as the discovery mechanism, so the loaded controller
            // attaches just the state service.
            return serializer.Deserialize(stream, factory, PatientData.DefaultPatientData, new TargetPreferences(0, 0), product.CommonDataPath,
                serializerOverride: VirtualHearingAidSerializer.CreateSerializer(new XmlSerializationStrategy(), factory, PiccoloAidProduct.Limits,
                    PatientData.DefaultPatientData, new TargetPreferences(0, 0)), fittingServiceDiscoveryMechanism: new StateServiceOnly());
        }

        [Fact]
        public void TheLoadedFittingChangesToTheChosenTierAndTakesItsKey()
        {
            using var product = new PiccoloAidProduct();
            AddCatalog(product);
            var fitting = LoadSavedFitting(product);
            var stateService = fitting.HearingAidController.GetComponent<IHearingAidStateService>();

            var index = stateService.IndexOfConfiguration(new MarketedHearingAidConfigurationKey(1, 2, 4712, CrosDeviceType.None, Side.Left, "Standard"));
            Assert.Equal(CompatibilityResult.Compatible, stateService.ProcessConfigurationChange(index));
            // The change is a separate step from the compatibility check. It is run synchronously
            // here.
            stateService.ContinueConfigurationChangeAsync().GetAwaiter().GetResult();

            Assert.Equal(Tier.HighEnd, fitting.HearingAidController.VirtualHearingAid.HearingAidConfiguration.Tier);
            Assert.Equal((1, 2, 4712, Side.Left, "Standard"), (fitting.MarketedHearingAidConfigurationKey.CatalogId, fitting.MarketedHearingAidConfigurationKey.MasterMarketingLineId,
                fitting.MarketedHearingAidConfigurationKey.HearingAidConfigurationId, fitting.MarketedHearingAidConfigurationKey.Side, fitting.MarketedHearingAidConfigurationKey.HardwareParameterSetStyle));
        }

        [Fact]
        public void AConfigurationOfOtherHardwareIsNotCompatibleAndNothingChanges()
        {
            using var product = new PiccoloAidProduct();
            AddCatalog(product);
            var fitting = LoadSavedFitting(product);
            var stateService = fitting.HearingAidController.GetComponent<IHearingAidStateService>();

            var index = stateService.IndexOfConfiguration(new MarketedHearingAidConfigurationKey(1, 3, 4713, CrosDeviceType.None, Side.Left, "Standard"));

            Assert.Equal(CompatibilityResult.NotCompatible, stateService.ProcessConfigurationChange(index));
            // With an incompatible target, continuing is refused with an exception rather than
            // being applied.
            Assert.Throws<InvalidOperationException>(() => stateService.ContinueConfigurationChangeAsync().GetAwaiter().GetResult());
            // The key still names the saved configuration 4711.
            Assert.Equal(4711, fitting.MarketedHearingAidConfigurationKey.HearingAidConfigurationId);
        }
    }
}
