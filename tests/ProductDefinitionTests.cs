/*
 * Builds throwaway SQLite exports and checks what the product definition layer reads back from
 * them through a repository bundle. xUnit makes a new instance for each test, so the constructor
 * writes a fresh folder under the temp path holding the master export and two configurations, and
 * Dispose deletes it afterward. Tests that need more rows or extra export files write them with
 * Execute or AddConfiguration before calling CreateBundle, then ask a factory or a bundle
 * repository for results. Each factory call gets a FreshCache, and AssertRejectedByTheFactory
 * unwraps the failures those factories report. A few tests need no files and check enum mappings
 * or the display sorter on proxy-built configurations.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using Xunit;

namespace ProFit.Tests.ProductDefinition
{
    /// <summary>
    /// Product definitions read from the Melverex SQLite exports through the data access bundle
    /// that DefaultSQLiteReflectionDiscovery builds and the configuration factories of the
    /// program. The tests write the exports under a temporary common data path.
    /// </summary>
    public sealed class ProductDefinitionTests : IDisposable
    {
        /// <summary>
        /// The aid-storage id of the first configuration row. AddConfiguration gives the CIC
        /// ConfigurationId + 1 (21002), and the receiver test adds ConfigurationId + 2 (21003). The
        /// keys and segment rows here name configurations by this id, not by the row ID.
        /// </summary>
        private const int ConfigurationId = 21001;
        /// <summary>
        /// The "N" format writes the GUID as 32 hex digits without hyphens, so every test instance
        /// gets its own folder and no test sees rows another test wrote.
        /// </summary>
        private readonly string _commonDataPath = Path.Combine(Path.GetTempPath(), "product-data-" + Guid.NewGuid().ToString("N"));

        public ProductDefinitionTests()
        {
            // CreateDirectory makes missing parents too, so this one call creates both the product
            // data folder and its VoiceData subfolder. The SQLite files opened later can only be
            // created inside folders that exist.
            Directory.CreateDirectory(Path.Combine(_commonDataPath, "ZenrovioProductData", "VoiceData"));
            // Keys use the AID_STORAGE columns, not the row IDs: the catalog row is ID 1 but
            // aid-storage 7, and the marketing line is ID 1 but aid-storage 55. Circuit row 1
            // (PERMANENT_ID 3, directional, EXTENDED_ATTRIBUTES_ENUM_VALUE 1) goes with the RIC.
            // Circuit row 2 (PERMANENT_ID 2, not directional, 0) goes with the CIC.
            Execute("MasterMelverexExport.db",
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
                "INSERT INTO TIER VALUES (1, 'Flagship', 1)",
                "INSERT INTO CIRCUIT_CONFIGURATION VALUES (1, 3, 2, 4, 1, 0, 1, 1), (2, 2, 2, 4, 0, 0, 1, 0)",
                "INSERT INTO BRAND VALUES (1, 'Zenrovio')",
                "INSERT INTO CATALOG VALUES (1, 7, 'Main catalog', 1, 0)",
                "INSERT INTO MASTER_MARKETING_SERIES VALUES (1, 'Series_Lyra', 'Lyra', 100)",
                "INSERT INTO MASTER_MARKETING_LINE VALUES (1, 55, 'Line_Lyra', 'Lyra', 1, 1)",
                "INSERT INTO MASTER_MARKETING_STYLE VALUES (1, 'Style_RIC'), (2, 'Style_CIC')");
            // A Piccolo RIC (first firmware digit 20) and a CIC of the same tier, both in catalog 7.
            AddConfiguration(1, ConfigurationId, Style.RIC312, 118, 50, circuitId: 1, marketingStyleId: 1);
            // The CIC (matrix 110/45) uses circuit row 2 and marketing style 2. It shares profile,
            // tier, catalog and line with the RIC, so it lands in catalog 7 but differs from the
            // RIC in style and circuit.
            AddConfiguration(2, ConfigurationId + 1, Style.CIC, 110, 45, circuitId: 2, marketingStyleId: 2);
        }

        public void Dispose()
        {
            // The recursive delete removes the whole temp folder, exports and subfolder included,
            // after each test.
            Directory.Delete(_commonDataPath, true);
        }

        /// <summary>
        /// Writes one configuration as a pair of rows that share rowId: the
        /// HEARING_AID_CONFIGURATION row and its MARKETED_HEARING_AID_CONFIGURATION row, whose
        /// first column points back at that rowId. Every row added here uses profile 1, tier 1,
        /// release program 1, catalog row 1 and line row 1, with IS_PICCOLO 1 and first firmware
        /// digit 20. Configurations therefore differ only in the arguments passed.
        /// </summary>
        private void AddConfiguration(int rowId, int configurationId, Style style, int output, int gain, int circuitId, int marketingStyleId, int ricReceiverTypes = 1)
        {
            // FormattableString.Invariant formats the numbers with the invariant culture, so the
            // SQL text is the same under any current culture. The style and the connectivity flag
            // go in as their enums' integer values.
            Execute("MasterMelverexExport.db",
                FormattableString.Invariant($"INSERT INTO HEARING_AID_CONFIGURATION VALUES ({rowId}, {configurationId}, 1, 1, {(int)style}, {output}, {gain}, 'M', 9, {(int)ConnectivityCapabilities.BluetoothProgrammingFromMobile}, 1, 630, 3, 20, {circuitId}, 1, {ricReceiverTypes}, 0, 1)"),
                FormattableString.Invariant($"INSERT INTO MARKETED_HEARING_AID_CONFIGURATION VALUES ({rowId}, 1, 1, {marketingStyleId}, NULL, 1, 1, 1, 1, NULL, 0)"));
        }

        /// <summary>
        /// Opens the named export file, creating it if it is not there yet, runs the statements in
        /// order and closes it, so each call's rows are on disk once the connection is disposed.
        /// Names starting with "VoiceData_" go into the VoiceData subfolder.
        /// VoiceDataMasterMelverexExport.db has no underscore after VoiceData, so it goes into the
        /// product data folder itself.
        /// </summary>
        private void Execute(string fileName, params string[] statements)
        {
            var directory = fileName.StartsWith("VoiceData_", StringComparison.Ordinal) ? "ZenrovioProductData/VoiceData" : "ZenrovioProductData";
            // Statements run one by one with no explicit transaction, so if a statement fails, the
            // earlier ones of the same call stay applied.
            using (var connection = new SQLite.SQLiteConnection(Path.Combine(_commonDataPath, directory, fileName)))
            {
                foreach (var statement in statements)
                {
                    connection.Execute(statement);
                }
            }
        }

        /// <summary>
        /// Each call builds a new bundle over the same folder, handing the same CommonDataPath to
        /// discovery and to the binding context. The tests write every extra table before calling
        /// it.
        /// </summary>
        private RepositoryContainer CreateBundle()
        {
            var commonDataPath = new CommonDataPath(_commonDataPath);
            return new DefaultSQLiteReflectionDiscovery(commonDataPath).CreateDataAccessBundle(new RepositoryBindingContext(commonDataPath));
        }

        /// <summary>
        /// An application cache of the test's own, so no configuration cached by another test is
        /// handed out.
        /// </summary>
        private sealed class FreshCache : ApplicationCache
        {
        }

        /// <summary>
        /// The factories build through the application cache, which hands on a failure of the
        /// build as the inner exception of its own.
        /// </summary>
        private static void AssertRejectedByTheFactory<T>(Action create) where T : Exception
        {
            // Assert.Throws and Assert.IsType both match the exact type, not a subclass. The outer
            // exception must therefore be an InvalidOperationException, and T must be the inner
            // exception's exact type.
            Assert.IsType<T>(Assert.Throws<InvalidOperationException>(create).InnerException);
        }

        [Fact]
        public void AMarketedConfigurationIsBuiltFromItsRowsInTheMasterExport()
        {
            // 7 and 55 are the catalog's and line's aid-storage ids from the constructor. The side
            // and "Standard" have no column in the master export and come back from the key
            // unchanged, as the Side and HardwareParameterSetStyle asserts expect.
            var key = new MarketedHearingAidConfigurationKey(7, 55, ConfigurationId, CrosDeviceType.None, Side.Left, "Standard");

            var configuration = MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(key, CreateBundle(), new FreshCache());

            // The expected values trace to the rows: STYLE_ID gives RIC312, MATRIX_PEAK_OUTPUT 118
            // and MATRIX_MAX_GAIN 50 give Matrix(118, 50), and TIER_ID 1 names Flagship. Catalog
            // row 1 supplies the catalog name and, through its BRAND_ID 1, the brand.
            Assert.Equal(Style.RIC312, configuration.Style);
            Assert.Equal(ShellCode.RIC, configuration.ShellCode);
            Assert.Equal(new Matrix(118, 50), configuration.Matrix);
            Assert.Equal(Tier.Flagship, configuration.Tier);
            Assert.Equal("Main catalog", configuration.CatalogName);
            Assert.Equal(Brand.Zenrovio, configuration.Brand);
            Assert.Equal(Side.Left, configuration.Side);
            Assert.Equal("Standard", configuration.HardwareParameterSetStyle);
            // These four come from circuit row 1, the row that this configuration's
            // CIRCUIT_CONFIGURATION_ID 1 names; its IS_DIRECTIONAL 1 gives IsDirectional.
            Assert.Equal(CircuitConfigurationName.PB_DigVC_GMR_Dir, configuration.CircuitConfiguration.Name);
            Assert.Equal(SwitchType.ThreeStep, configuration.CircuitConfiguration.SwitchType);
            Assert.True(configuration.CircuitConfiguration.HasInwardFacingMic);
            Assert.True(configuration.CircuitConfiguration.IsDirectional);
        }

        [Fact]
        public void ACatalogListsItsConfigurationsInDisplayOrder()
        {
            // The export query lists the higher style id (the RIC) first; the display order puts a
            // CIC before styles outside its list.
            var configurations = MarketedHearingAidConfigurationFactory.Common.GetAllMarketingConfigurationsForCatalog(7, CreateBundle());

            Assert.Equal(new[] { Style.CIC, Style.RIC312 }, configurations.Select(c => c.Style));
            // Listing a catalog involves no key, so neither configuration has a side and both
            // report Side.Unknown.
            Assert.Equal(new[] { Side.Unknown, Side.Unknown }, configurations.Select(c => c.Side));
        }

        /// <summary>
        /// The segment rows chain from the aid-storage id to the dynamic row. Segment configuration
        /// row 4 has aid-storage 21001 and design configuration 8, which belongs to design 9.
        /// Design 9 has two hardware parameter set style rows, 1 ("Standard", DEFAULT_VALUE 1) and
        /// 2 ("Programmable", 0), but only row 1 has a DYNAMIC_HEARING_AID_CONFIGURATION row for
        /// configuration 4.
        /// </summary>
        [Fact]
        public void APiccoloKeyWithAHardwareParameterSetStyleMustNameAConfigurationOfItsSegment()
        {
            // The segment export of the configuration's release program holds the one dynamic
            // configuration: left side, no CROS (stored one higher), style "Standard".
            Execute("OrionMelverexExport.db",
                "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER, HEARING_AID_DESIGN_CONFIGURATION_ID INTEGER)",
                "CREATE TABLE HEARING_AID_DESIGN_CONFIGURATION (ID INTEGER, HEARING_AID_DESIGN_ID INTEGER)",
                "CREATE TABLE HARDWARE_PARAMETER_SET_STYLE (ID INTEGER, NAME TEXT)",
                "CREATE TABLE HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE (ID INTEGER, HEARING_AID_DESIGN_ID INTEGER, HARDWARE_PARAMETER_SET_STYLE_ID INTEGER, DEFAULT_VALUE INTEGER)",
                "CREATE TABLE DYNAMIC_HEARING_AID_CONFIGURATION (HEARING_AID_CONFIGURATION_ID INTEGER, HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE_ID INTEGER, EAR_SIDE_ID INTEGER, CROS_DEVICE_TYPE_ID INTEGER)",
                FormattableString.Invariant($"INSERT INTO HEARING_AID_CONFIGURATION VALUES (4, {ConfigurationId}, 8)"),
                "INSERT INTO HEARING_AID_DESIGN_CONFIGURATION VALUES (8, 9)",
                "INSERT INTO HARDWARE_PARAMETER_SET_STYLE VALUES (1, 'Standard'), (2, 'Programmable')",
                "INSERT INTO HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE VALUES (1, 9, 1, 1), (2, 9, 2, 0)",
                "INSERT INTO DYNAMIC_HEARING_AID_CONFIGURATION VALUES (4, 1, 1, 1)");
            // The bundle is built only after the segment export exists. Both factory calls then
            // share it, each with its own FreshCache, so the second result can't be the cached
            // first one.
            var bundle = CreateBundle();

            var supported = HearingAidConfigurationFactory.Common.CreateHearingAidConfiguration(
                new HearingAidConfigurationKey(ConfigurationId, CrosDeviceType.None, Side.Left, "Standard"), bundle, new FreshCache());

            Assert.Equal("Standard", supported.HardwareParameterSetStyle);
            // "Programmable" names a style that design 9 has but that no dynamic row uses. The
            // factory is expected to fail with an InvalidDataException inside its
            // InvalidOperationException.
            AssertRejectedByTheFactory<InvalidDataException>(() => HearingAidConfigurationFactory.Common.CreateHearingAidConfiguration(
                new HearingAidConfigurationKey(ConfigurationId, CrosDeviceType.None, Side.Left, "Programmable"), bundle, new FreshCache()));
        }

        /// <summary>
        /// The third configuration matches the first in profile, tier and style (RIC312) but uses
        /// circuit row 2 and matrix 115/50. The CIC shares profile and tier with them but not
        /// style.
        /// </summary>
        [Fact]
        public void ReceiverChangeCandidatesShareProfileTierAndStyleAndCarryTheirReceiverTypes()
        {
            // Stock, stock with mic and the CtOpen fit flag, which names no receiver type.
            AddConfiguration(3, ConfigurationId + 2, Style.RIC312, 115, 50, circuitId: 2, marketingStyleId: 1, ricReceiverTypes: 0x19);
            var bundle = CreateBundle();
            var provider = bundle.GetRepository<IAcousticOptionsSelectionDataProvider>();

            // Candidates for 21001 are expected to be 21001 itself and 21003, leaving out the CIC
            // 21002. With filterCircuitConfigurations, 21003 drops out too, since its circuit row
            // 2 differs from the first configuration's row 1.
            var candidates = provider.GetReceiverChangeCandidateConfigurations(ConfigurationId);
            var sameCircuit = provider.GetReceiverChangeCandidateConfigurations(ConfigurationId, filterCircuitConfigurations: true);

            // OrderBy makes the check independent of the order in which the provider returns
            // candidates.
            Assert.Equal(new[] { ConfigurationId, ConfigurationId + 2 }, candidates.Select(c => c.HearingAidConfigurationId).OrderBy(id => id));
            // The candidate with matrix 115/50 is 21003, so its receiver types come from the 0x19
            // that AddConfiguration wrote for it.
            Assert.Equal(new[] { PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType.Stock, PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType.StockWithMic },
                candidates.Single(c => c.Matrix == new Matrix(115, 50)).ReceiverTypes);
            Assert.Equal(ConfigurationId, sameCircuit.Single().HearingAidConfigurationId);
            // The candidate's receiver types must match what the RIC receiver provider reports for
            // the same configuration id.
            Assert.Equal(candidates.Single(c => c.HearingAidConfigurationId == ConfigurationId + 2).ReceiverTypes,
                bundle.GetRepository<PRINOZO.VirtualFitting.DataAccess.IRicReceiverDataProvider>().GetSupportedRicReceiverTypes(ConfigurationId + 2));
        }

        [Fact]
        public void AKeyTheCatalogDoesNotHoldIsRejected()
        {
            // 56 is no marketing line's aid-storage id in this export, where the only line is 55,
            // so catalog 7 holds no configuration under this key.
            var key = new MarketedHearingAidConfigurationKey(7, 56, ConfigurationId, CrosDeviceType.None, Side.Left, null);

            AssertRejectedByTheFactory<InvalidDataException>(() =>
                MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(key, CreateBundle(), new FreshCache()));
        }

        [Fact]
        public void ACircuitWithAnExtendedPropertyThisProgramDoesNotKnowIsRejected()
        {
            // Circuit row 1 is used only by configuration 21001, so only that configuration picks
            // up the changed EXTENDED_ATTRIBUTES_ENUM_VALUE. The factory is expected to fail with
            // NotImplementedException.
            Execute("MasterMelverexExport.db", "UPDATE CIRCUIT_CONFIGURATION SET EXTENDED_ATTRIBUTES_ENUM_VALUE = 3 WHERE ID = 1");
            var key = new MarketedHearingAidConfigurationKey(7, 55, ConfigurationId, CrosDeviceType.None, Side.Left, null);

            AssertRejectedByTheFactory<NotImplementedException>(() =>
                MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(key, CreateBundle(), new FreshCache()));
        }

        [Fact]
        public void StylesMapToShellCodesAndAStyleWithoutOneIsRejected()
        {
            Assert.Equal(ProductType.Custom, Style.HalfShell.ToProductType());
            Assert.Equal(ShellCode.CICStock, Style.CICStock.ToShellCode());
            // ToShellCode is expected to throw for a style that has no shell code rather than
            // return a default value.
            Assert.Throws<ArgumentException>(() => Style.BodyWorn.ToShellCode());
        }

        /// <summary>
        /// Package row 1 has aid-storage id 300 and is the one named by the only dynamic row
        /// (configuration 4, style row 1, side 1, CROS 1). Package row 2, aid-storage 301, appears
        /// in no dynamic row.
        /// </summary>
        [Fact]
        public void AVariationPackageTheConfigurationCannotCarryReportsTheParametersVariationsAffect()
        {
            Execute("ParameterValuesMelverexExport.db",
                "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER, HEARING_AID_DESIGN_CONFIGURATION_ID INTEGER)",
                "CREATE TABLE HEARING_AID_DESIGN_CONFIGURATION (ID INTEGER, HEARING_AID_DESIGN_ID INTEGER)",
                "CREATE TABLE HARDWARE_PARAMETER_SET_STYLE (ID INTEGER, NAME TEXT)",
                "CREATE TABLE HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE (ID INTEGER, HEARING_AID_DESIGN_ID INTEGER, HARDWARE_PARAMETER_SET_STYLE_ID INTEGER)",
                "CREATE TABLE MANUFACTURING_VARIATION_PACKAGE (ID INTEGER, AID_STORAGE_MANUFACTURING_VARIATION_PACKAGE_ID INTEGER)",
                "CREATE TABLE DYNAMIC_HEARING_AID_CONFIGURATION (HEARING_AID_CONFIGURATION_ID INTEGER, HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE_ID INTEGER, EAR_SIDE_ID INTEGER, CROS_DEVICE_TYPE_ID INTEGER, MANUFACTURING_VARIATION_PACKAGE_ID INTEGER)",
                "CREATE TABLE MANUFACTURING_VARIATION_CATEGORY (ID INTEGER, NAME TEXT, PARAMETERS_AFFECTED TEXT)",
                FormattableString.Invariant($"INSERT INTO HEARING_AID_CONFIGURATION VALUES (4, {ConfigurationId}, 8)"),
                "INSERT INTO HEARING_AID_DESIGN_CONFIGURATION VALUES (8, 9)",
                "INSERT INTO HARDWARE_PARAMETER_SET_STYLE VALUES (1, 'Standard')",
                "INSERT INTO HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE VALUES (1, 9, 1)",
                "INSERT INTO MANUFACTURING_VARIATION_PACKAGE VALUES (1, 300), (2, 301)",
                "INSERT INTO DYNAMIC_HEARING_AID_CONFIGURATION VALUES (4, 1, 1, 1, 1)",
                "INSERT INTO MANUFACTURING_VARIATION_CATEGORY VALUES (1, 'Programmable', 'MDA_Telecoil,MDA_Switch'), (2, 'DHAC Type', 'MDA_Switch'), (3, 'Empty', NULL)");
            var provider = CreateBundle().GetRepository<IManufacturingVariationDataProvider>();
            // The configuration is built by hand with only the fields the lookup needs: its
            // aid-storage id, plus a side and style name that match the dynamic row.
            var configuration = new HearingAidConfiguration { HearingAidConfigurationId = ConfigurationId, Side = Side.Left, HardwareParameterSetStyle = "Standard" };

            var carried = provider.GetIsVariationPackageSupportedAndAffectedParameters(configuration, 300);
            var notCarried = provider.GetIsVariationPackageSupportedAndAffectedParameters(configuration, 301);

            // 300 is carried and reports no parameters. 301 is not carried and reports the
            // parameters that variations affect.
            Assert.True(carried.IsSupported);
            Assert.Empty(carried.Parameters);
            Assert.False(notCarried.IsSupported);
            // The expected names are the distinct entries of the comma-separated
            // PARAMETERS_AFFECTED lists. "MDA_Telecoil,MDA_Switch" and "MDA_Switch" give two
            // names, with MDA_Switch counted once, and the NULL row adds none. ToString and
            // OrderBy let the check ignore the element type and order.
            Assert.Equal(new[] { "MDA_Switch", "MDA_Telecoil" }, notCarried.Parameters.Select(p => p.ToString()).OrderBy(p => p));
        }

        /// <summary>
        /// The voice set row joins language 1, gender 1 and generation row 2 ("Gen2"). Phrase row 1
        /// links master phrase 1 to aid-storage phrase 900, and the link row puts that phrase into
        /// set 1 at VOICE_SET_INDEX 6.
        /// </summary>
        [Fact]
        public void VoiceSetsAndTheirPhrasesAreReadFromTheVoiceExports()
        {
            Execute("VoiceDataMasterMelverexExport.db",
                "CREATE TABLE VOICE_LANGUAGE (ID INTEGER, NAME TEXT)",
                "CREATE TABLE VOICE_GENDER (ID INTEGER, NAME TEXT)",
                "CREATE TABLE VOICE_SET_PLATFORM_GENERATION (ID INTEGER, NAME TEXT)",
                "CREATE TABLE VOICE_SET (ID INTEGER, AID_STORAGE_VOICE_SET_IDENTIFIER INTEGER, VOICE_LANGUAGE_ID INTEGER, VOICE_GENDER_ID INTEGER, VOICE_SET_PLATFORM_GENERATION_ID INTEGER)",
                "CREATE TABLE VOICE_PHRASE_MASTER (ID INTEGER, NAME TEXT, VOICE_PHRASE_TYPE_ID INTEGER)",
                "CREATE TABLE VOICE_PHRASE (ID INTEGER, AID_STORAGE_VOICE_PHRASE_IDENTIFIER INTEGER, VOICE_PHRASE_MASTER_ID INTEGER, DATA_SIZE_IN_BYTES INTEGER, NAME TEXT)",
                "CREATE TABLE VOICE_PHRASE_VOICE_SET (VOICE_SET_ID INTEGER, VOICE_PHRASE_ID INTEGER, VOICE_SET_INDEX INTEGER)",
                "INSERT INTO VOICE_LANGUAGE VALUES (1, 'US English')",
                "INSERT INTO VOICE_GENDER VALUES (1, 'Female')",
                "INSERT INTO VOICE_SET_PLATFORM_GENERATION VALUES (2, 'Gen2')",
                "INSERT INTO VOICE_SET VALUES (1, 40, 1, 1, 2)",
                "INSERT INTO VOICE_PHRASE_MASTER VALUES (1, 'LowBattery', 3)",
                "INSERT INTO VOICE_PHRASE VALUES (1, 900, 1, 4, 'Low battery')",
                "INSERT INTO VOICE_PHRASE_VOICE_SET VALUES (1, 1, 6)");
            // This file is opened directly rather than through Execute because the insert needs a
            // blob parameter, which Execute's string-only statements can't pass. Its name holds
            // the language, gender and generation names, and its row ties the phrase data to
            // aid-storage phrase 900.
            using (var connection = new SQLite.SQLiteConnection(Path.Combine(_commonDataPath, "ZenrovioProductData", "VoiceData", "VoiceData_US English_Female_Gen2_MelverexExport.db")))
            {
                connection.Execute("CREATE TABLE VOICE_PHRASE (AID_STORAGE_VOICE_PHRASE_IDENTIFIER INTEGER, FIRMWARE_DATA BLOB)");
                // The blob is the deflated UTF-8 text "0A1BFF00". The asserts expect PhraseData to
                // be the four bytes those hex digits spell, so the test expects reading to inflate
                // the blob and parse the hex.
                connection.Execute("INSERT INTO VOICE_PHRASE VALUES (900, ?)", Deflate("0A1BFF00"));
            }
            var provider = CreateBundle().GetRepository<IVoiceLanguageDataProvider>();

            var voiceSet = provider.GetAvailableVoiceSets(VoicePhraseGeneration.Gen2).Single();
            var phrase = voiceSet.VoicePhrases.Single();

            // 40 comes from AID_STORAGE_VOICE_SET_IDENTIFIER, not from row ID 1. The 6 checked
            // below is the VOICE_SET_INDEX of the link row.
            Assert.Equal(40, voiceSet.Identifier);
            Assert.Equal("US English", voiceSet.Language);
            Assert.Equal("Female", voiceSet.Gender);
            Assert.Equal(900, phrase.PhraseIdentifier);
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0xFF, 0x00 }, phrase.PhraseData);
            Assert.Equal(6, phrase.PhraseChannelAndMappingKeyForVoiceIndicator);
            Assert.Equal(VoicePhraseGeneration.Gen2, phrase.PhraseGeneration);
        }

        [Fact]
        public void ADigitalReceiverIsIdentifiedFromTheRecordsOfItsDataBlock()
        {
            // A 16-byte header whose fifth field (bytes 8-9) is the offset of the records; each
            // record is a type, a length and big-endian values: gain 40, output 118, a non-standard
            // receiver type and sensor capabilities 1.
            var header = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 0, 16, 0, 0, 0, 0, 0, 0 };
            // The header's bytes 8 and 9 are 0 and 16, read big-endian as 16, the header's own
            // length, so the records start right after it. Each record is 8 bytes: a 2-byte type
            // (1, 2, 3, 5), a 2-byte length of 4 and a 4-byte value, making the block 16 + 4 × 8 =
            // 48 bytes. Type 3 holds the value 2 that the asserts expect as StockWithMicReceiver.
            var records = new byte[]
            {
                0, 1, 0, 4, 0, 0, 0, 40,
                0, 2, 0, 4, 0, 0, 0, 118,
                0, 3, 0, 4, 0, 0, 0, 2,
                0, 5, 0, 4, 0, 0, 0, 1,
            };
            var provider = CreateBundle().GetRepository<IReceiverInfoProvider>();

            var receiver = provider.GetReceiverInfo(header.Concat(records).ToArray());

            Assert.Equal(40, receiver.Gain);
            Assert.Equal(118, receiver.Output);
            Assert.Equal(RICReceiverType.StockWithMicReceiver, receiver.ReceiverType);
            // The overload taking two numbers and a ResistiveIDCatalog is expected to return null
            // for 100 and 200 in the default catalog.
            Assert.Null(provider.GetReceiverInfo(100, 200, ResistiveIDCatalog.Default));
        }

        /// <summary>A marketed configuration holding only the values the display sorter reads.</summary>
        public class SortedConfiguration : System.Reflection.DispatchProxy
        {
            /// <summary>
            /// Return values keyed by property name. SortedBte fills it, and Invoke falls back to a
            /// default for any name not set.
            /// </summary>
            public System.Collections.Generic.Dictionary<string, object> Values { get; } = new();

            /// <summary>
            /// Interface property getters reach Invoke as methods named "get_" plus the property
            /// name, so Substring(4) turns get_Style into Style. A name not in Values returns the
            /// default of a value type through Activator.CreateInstance, such as 0 for an int, and
            /// null for any reference type.
            /// </summary>
            protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args) =>
                Values.TryGetValue(targetMethod.Name.Substring(4), out var value) ? value
                    : targetMethod.ReturnType.IsValueType ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }

        /// <summary>
        /// Builds a BTE configuration whose values vary between calls only in connectivity and
        /// switch type. Any order the sorter puts between two of them must therefore come from
        /// those two values.
        /// </summary>
        private static IMarketedHearingAidConfiguration SortedBte(ConnectivityCapabilities connectivity, SwitchType switchType)
        {
            // DispatchProxy.Create returns an object that implements the interface and derives
            // from SortedConfiguration. The cast through object is what reaches its Values.
            var configuration = System.Reflection.DispatchProxy.Create<IMarketedHearingAidConfiguration, SortedConfiguration>();
            var values = ((SortedConfiguration)(object)configuration).Values;
            values["Style"] = Style.BTE;
            values["Matrix"] = new PRINOZO.TeldeLia.Definition.ProductStructures.Matrix("110/50");
            values["ProductProfile"] = "Profile";
            values["ConnectivityCapabilities"] = connectivity;
            values["CircuitConfiguration"] = new CircuitConfiguration(CircuitConfigurationName.None, switchType, PhysicalVolumeControlType.None, false, false, false, false);
            return configuration;
        }

        [Fact]
        public void SorterOrdersABleAndANonBleBehindTheEarItemTheSameWayWhicheverComesFirst()
        {
            var ble = SortedBte(ConnectivityCapabilities.BluetoothProgrammingFromMobile, SwitchType.AlternatingButton);
            var other = SortedBte(default(ConnectivityCapabilities), SwitchType.TwoStep);
            var sorter = new MarketedHearingAidConfigurationSorter();

            // Compare must be antisymmetric for this pair: the sign one way is the negation of the
            // sign the other way. The second assert rules out both signs being zero.
            Assert.Equal(-Math.Sign(sorter.Compare(ble, other)), Math.Sign(sorter.Compare(other, ble)));
            Assert.NotEqual(0, sorter.Compare(ble, other));
        }

        /// <summary>
        /// Compresses the UTF-8 bytes of the text as a raw deflate stream, with no zlib or gzip
        /// header.
        /// </summary>
        private static byte[] Deflate(string text)
        {
            using (var output = new MemoryStream())
            {
                // The DeflateStream must be disposed before ToArray so that it writes its final
                // block. Disposing it also closes the MemoryStream, whose ToArray still works once
                // closed.
                using (var deflate = new DeflateStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    deflate.Write(bytes, 0, bytes.Length);
                }

                return output.ToArray();
            }
        }

        [Fact]
        public void AGaltetoFamilyConvertsToGaltetoFirmware()
        {
            Assert.Equal(Firmware.Galteto, ProductFamily.GorillaFlagshipPDIInstrument.ToFirmware());
            Assert.Equal(Firmware.Galteto, ProductFamily.LynxFlagship.ToFirmware());
            Assert.Equal(Firmware.Roxo, ProductFamily.KoalaFlagship.ToFirmware());
            Assert.Equal(Firmware.Tesla, ProductFamily.Destiny200Instrument.ToFirmware());
        }
    }
}
