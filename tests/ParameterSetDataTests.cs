/*
 * Builds a small parameter-values SQLite export in a fresh temp directory and reads it back
 * through a provider wired the way the program wires it. The constructor writes configuration rows
 * that tie configuration 31007 to one design with two hardware styles and their key lists. It then
 * writes four parameter sets whose DATA column holds serialized AnchoredInstrumentValues.
 * CreateProvider builds the data access bundle and converter over that directory, and Dispose
 * removes the directory. The one test checks which sets the provider merges for a left,
 * standard-style aid and which it leaves out.
 */
using System;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.Conversion;
using PRINOZO.TeldeLia.Parameters.Transformations;
using PRINOZO.TeldeLia.Parameters.Transformations.Implementation;
using Xunit;

namespace ProFit.Tests.ParameterSetData
{
    /// <summary>
    /// A product's parameter sets read through ParameterSetDataProvider from the Melverex parameter
    /// values export, which the test writes under a temporary common data path: the provider joins
    /// the data access bundle that DefaultSQLiteReflectionDiscovery builds, as a repository container
    /// resolves its dependencies.
    /// </summary>
    public sealed class ParameterSetDataTests : IDisposable
    {
        /// <summary>
        /// Matches AID_STORAGE_HEARING_AID_CONFIGURATION_ID in the HEARING_AID_CONFIGURATION row,
        /// which is the key the lookup starts from.
        /// </summary>
        private const int ConfigurationId = 31007;
        /// <summary>
        /// Lies inside the 20.3.4.4.0–20.3.4.9.0 range of sets 10 to 12 and above the upper bound
        /// of set 13, 20.3.4.4.9, with the versions compared through AsInt64.
        /// </summary>
        private static readonly FirmwareConfigurationVersion Firmware = new FirmwareConfigurationVersion(20, 3, 4, 5, 6);
        private static readonly ParameterIdentifier Gain = new ParameterIdentifier("Memory1", "Gain");
        private static readonly ParameterIdentifier Enable = new ParameterIdentifier("Memory1", "Enable");
        private static readonly ParameterIdentifier PhoneAlertTones = new ParameterIdentifier("IndicatorPhoneLeftBehindAlert", "ToneCount");
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own directory.
        /// </summary>
        private readonly string _commonDataPath = Path.Combine(Path.GetTempPath(), "parameter-sets-" + Guid.NewGuid().ToString("N"));

        /// <summary>The tables of the parameter values export; the segment export holds the configuration tables too.</summary>
        internal static readonly string[] Schema =
        {
            "CREATE TABLE IF NOT EXISTS HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER, HEARING_AID_DESIGN_CONFIGURATION_ID INTEGER)",
            "CREATE TABLE IF NOT EXISTS HEARING_AID_DESIGN_CONFIGURATION (ID INTEGER, HEARING_AID_DESIGN_ID INTEGER)",
            "CREATE TABLE IF NOT EXISTS HARDWARE_PARAMETER_SET_STYLE (ID INTEGER, NAME TEXT)",
            "CREATE TABLE IF NOT EXISTS HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE (ID INTEGER, HEARING_AID_DESIGN_ID INTEGER, HARDWARE_PARAMETER_SET_STYLE_ID INTEGER)",
            "CREATE TABLE IF NOT EXISTS PARAMETER_SET_KEYS (ID INTEGER, PARAMETER_SET_IDS TEXT)",
            "CREATE TABLE IF NOT EXISTS MANUFACTURING_VARIATION_PACKAGE (ID INTEGER, AID_STORAGE_MANUFACTURING_VARIATION_PACKAGE_ID INTEGER)",
            "CREATE TABLE IF NOT EXISTS DYNAMIC_HEARING_AID_CONFIGURATION (HEARING_AID_CONFIGURATION_ID INTEGER, HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE_ID INTEGER, PARAMETER_SET_KEYS_ID INTEGER, EAR_SIDE_ID INTEGER, CROS_DEVICE_TYPE_ID INTEGER, MANUFACTURING_VARIATION_PACKAGE_ID INTEGER)",
            "CREATE TABLE IF NOT EXISTS PARAMETER_SET (ID INTEGER, PARAMETER_SET_USE_CASE_ID INTEGER, MIN_FIRMWARE_CONFIGURATION_BIG_INT INTEGER, MAX_FIRMWARE_CONFIGURATION_BIG_INT INTEGER, TAG TEXT, DATA BLOB)",
        };

        public ParameterSetDataTests()
        {
            // The export must sit in this subfolder under the given file name for the discovered
            // data access to find it.
            Directory.CreateDirectory(Path.Combine(_commonDataPath, "ZenrovioProductData"));
            // Disposed when the constructor ends, after all rows are written and before any
            // provider opens the file.
            using var connection = new SQLite.SQLiteConnection(Path.Combine(_commonDataPath, "ZenrovioProductData", "ParameterValuesMelverexExport.db"));
            foreach (var statement in Schema.Concat(new[]
            {
                "INSERT INTO HEARING_AID_CONFIGURATION VALUES (1, 31007, 2)",
                "INSERT INTO HEARING_AID_DESIGN_CONFIGURATION VALUES (2, 3)",
                "INSERT INTO HARDWARE_PARAMETER_SET_STYLE VALUES (4, 'Standard'), (5, 'Power')",
                "INSERT INTO HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE VALUES (6, 3, 4), (7, 3, 5)",
                // Sets 10, 12 and 13 for the left standard aid, set 11 for the power style; the
                // ids are stored as deltas.
                "INSERT INTO PARAMETER_SET_KEYS VALUES (8, '10,2,1'), (9, '11')",
                "INSERT INTO DYNAMIC_HEARING_AID_CONFIGURATION VALUES (1, 6, 8, 1, 1, 0), (1, 7, 9, 1, 1, 0)",
            }))
            {
                // Every table is created with IF NOT EXISTS, so the same schema statements can be
                // run against a file that already holds them.
                connection.Execute(statement);
            }

            // Bounds for the sets that apply: the test firmware 20.3.4.5.6 falls between them.
            var earlier = new FirmwareConfigurationVersion(20, 3, 4, 4, 0).AsInt64();
            var later = new FirmwareConfigurationVersion(20, 3, 4, 9, 0).AsInt64();
            // Factory settings (use case 1) and best fit (use case 4) for the firmware; a best fit
            // set of older firmware and one of the power style that must not be read.
            AddParameterSet(connection, 10, 1, earlier, later, (Gain, 10), (Enable, true), (PhoneAlertTones, 0));
            // Best fit for the power style only; the standard aid's key list does not include 11,
            // so Gain 99 must never appear.
            AddParameterSet(connection, 11, 4, earlier, later, (Gain, 99));
            // Best fit for the standard style; its Gain 25 overrides the factory Gain 10.
            AddParameterSet(connection, 12, 4, earlier, later, (Gain, 25));
            // Its upper bound, 20.3.4.4.9, is below the test firmware, so its Enable false is left
            // out and the factory true stays.
            AddParameterSet(connection, 13, 4, earlier, new FirmwareConfigurationVersion(20, 3, 4, 4, 9).AsInt64(), (Enable, false));
        }

        public void Dispose()
        {
            // Recursive, so the export and its folder go with the root; the connection was already
            // closed in the constructor.
            Directory.Delete(_commonDataPath, true);
        }

        /// <summary>
        /// Writes a set with no tag.
        /// </summary>
        internal static void AddParameterSet(SQLite.SQLiteConnection connection, int id, int useCase, long minimumFirmware, long maximumFirmware,
            params (ParameterIdentifier Parameter, object Value)[] values) => AddParameterSet(connection, id, useCase, minimumFirmware, maximumFirmware, null, values);

        internal static void AddParameterSet(SQLite.SQLiteConnection connection, int id, int useCase, long minimumFirmware, long maximumFirmware, string tag,
            params (ParameterIdentifier Parameter, object Value)[] values)
        {
            // Values are collected by parameter identifier, and a later duplicate replaces an
            // earlier one.
            var set = new AnchoredInstrumentValues();
            foreach (var value in values)
            {
                set[value.Parameter] = value.Value;
            }

            // Positional arguments follow the PARAMETER_SET column order: id, use case, minimum
            // and maximum firmware, tag, then the serialized values.
            connection.Execute("INSERT INTO PARAMETER_SET VALUES (?, ?, ?, ?, ?, ?)", id, useCase, minimumFirmware, maximumFirmware, tag,
                new GpbSerializer<AnchoredInstrumentValues>().SerializeToBytes(set));
        }

        private IParameterSetProvider CreateProvider()
        {
            // Discovery and the converter's maps and firmware metadata all read from the temp
            // root.
            var commonDataPath = new CommonDataPath(_commonDataPath);
            var bundle = new DefaultSQLiteReflectionDiscovery(commonDataPath).CreateDataAccessBundle(new RepositoryBindingContext(commonDataPath));
            var converter = new ParameterConverter(new MdaParameterMapProvider(commonDataPath), new DefaultFirmwareMetadataProvider(commonDataPath),
                new ManualLogicalTransformationRuleCollection(Enumerable.Empty<ILogicalParameterTransformRule>()));
            var provider = new ParameterSetDataProvider(converter);
            // Building the container resolves the provider's dependencies from the bundle; only
            // the provider is kept.
            new RepositoryContainer(bundle.Append(provider), DiscardCategorizedLogger.Common);
            return provider;
        }

        [Fact]
        public void TheShippingSetOfAPiccoloAidTakesBestFitValuesOverFactorySettingsOfItsFirmwareAndStyle()
        {
            // Left side, no CROS device, Standard style: this selects key list 8 and so sets 10,
            // 12 and 13.
            var configuration = new HearingAidConfiguration { HearingAidConfigurationId = ConfigurationId, Side = Side.Left, CrosDeviceType = CrosDeviceType.None, HardwareParameterSetStyle = "Standard", CircuitConfiguration = CircuitConfiguration.NoFeatures };

            var values = CreateProvider().GetShippingParameterValues(configuration, Firmware).AnchoredInstrumentValues;

            // The best fit value wins over the factory value.
            Assert.Equal(25, values[Gain]);
            Assert.Equal(true, values[Enable]);
            // An alert tone count of 0 is read as one tone.
            Assert.Equal(1, values[PhoneAlertTones]);
            // Only Gain, Enable and the tone count come through: nothing from the power set or the
            // other-firmware set is added.
            Assert.Equal(3, values.Count);
        }
    }
}
