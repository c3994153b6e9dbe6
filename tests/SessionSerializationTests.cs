/*
 * Builds a throwaway set of product databases and data units in a fresh temporary directory for
 * one left-side configuration. It then makes a virtual hearing aid from them and checks two
 * things: that a fitting session survives an XML save and load, and that legacy memories of one
 * name are merged. PiccoloAidProduct holds the directory path. Its constructor must finish writing
 * every export before CreateFactory reads them through repository discovery, CreateAid needs that
 * factory, and Dispose deletes the whole directory. The static Key and Limits are shared by the
 * product and the tests, so the saved aid and the loaded aid see the same configuration key and
 * parameter limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.App.HearingAid;
using PRINOZO.App.HearingAid.PC;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.DataAccess.SQLite;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.HearingAid.Factory.Sessions;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;
using ProFit.Tests.EAModel;
using ProFit.Tests.Features;
using ProFit.Tests.ParameterSetData;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.SessionSerialization
{
    /// <summary>
    /// The product data of one Piccolo aid (configuration, firmware and interface versions, channels, feature data,
    /// factory settings) under a common data path, and its virtual hearing aid as the factory family makes it with
    /// 020's feature discovery.
    /// </summary>
    internal sealed class PiccoloAidProduct : IDisposable
    {
        /// <summary>
        /// The configuration id ties the exports together. It appears in the master export's
        /// configuration row, the real-ear export's row 9 and the Key. The parameter values export
        /// writes the literal 4711 in its own HEARING_AID_CONFIGURATION row, so changing this value
        /// means changing that statement too.
        /// </summary>
        internal const int ConfigurationId = 4711;
        /// <summary>
        /// This version is written into the segment export both as its string and as its sortable
        /// Int64. It also bounds both parameter sets as their minimum and maximum and is passed to
        /// CreateVirtualHearingAid, so all of these stay in step.
        /// </summary>
        internal static readonly FirmwareConfigurationVersion Lamarr = new FirmwareConfigurationVersion(20, 1, 1, 1, 0);
        /// <summary>
        /// The same interface version goes into the LPI_VERSION row, into the metadata it describes
        /// and into the metadata file's name. A lookup by version therefore finds the file only
        /// while all three agree.
        /// </summary>
        private static readonly LogicalParameterInterfaceVersion Interface = new LogicalParameterInterfaceVersion(3, 1, 2, 2, 7);
        /// <summary>
        /// Field initializers run before the constructor body, so each instance gets its own new
        /// directory before any data is written. Dispose removes it recursively.
        /// </summary>
        private readonly string _commonDataPath = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// The steps must keep their order. Later statements alter tables that earlier ones leave
        /// in the same database, and the segment export is opened four times: for firmware rows,
        /// for the dynamic configuration, for channels and for feature data.
        /// </summary>
        public PiccoloAidProduct()
        {
            // The base product data comes first. Everything below drops, replaces or extends
            // tables in these files, starting with the master export's configuration table.
            FourSegmentModelTests.WriteProductData(_commonDataPath);
            // All the Melverex exports below live in this folder under the common data path.
            var productData = Path.Combine(_commonDataPath, "ZenrovioProductData");
            // The master export's configuration row in full: a Piccolo CIC of the plain circuit.
            FourSegmentModelTests.Execute(Path.Combine(productData, "MasterMelverexExport.db"),
                "DROP TABLE HEARING_AID_CONFIGURATION",
                "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER, RELEASE_PROGRAM_ID INTEGER, PRODUCT_PROFILE_ID INTEGER, TIER_ID INTEGER, STYLE_ID INTEGER, MATRIX_PEAK_OUTPUT INTEGER, MATRIX_MAX_GAIN INTEGER, POWER_LEVEL TEXT, LEGACY_AID_STORAGE_CIRCUIT_FEATURE_PACKAGE_ID INTEGER, CONNECTION_CAPABILITY_FLAGS INTEGER, IS_RECHARGEABLE INTEGER, LEGACY_AID_STORAGE_PRODUCT_FAMILY_ID INTEGER, LEGACY_AID_STORAGE_DESIGN_GROUP_ID INTEGER, FIRMWARE_CONFIGURATION_FIRST_DIGIT INTEGER, CIRCUIT_CONFIGURATION_ID INTEGER, RIC_RECEIVER_TYPES INTEGER, IS_HEARING_PROTECTION INTEGER, IS_PICCOLO INTEGER)",
                "CREATE TABLE PRODUCT_PROFILE (ID INTEGER, NAME TEXT)",
                "CREATE TABLE TIER (ID INTEGER, NAME TEXT, SORT_ORDER INTEGER)",
                "CREATE TABLE CIRCUIT_CONFIGURATION (ID INTEGER, PERMANENT_ID INTEGER, CIRCUIT_CONFIGURATION_PHYSICAL_VOLUME_CONTROL_ID INTEGER, CIRCUIT_CONFIGURATION_SWITCH_ID INTEGER, IS_DIRECTIONAL INTEGER, HAS_TELECOIL INTEGER, HAS_GMR INTEGER, EXTENDED_ATTRIBUTES_ENUM_VALUE INTEGER)",
                $"INSERT INTO HEARING_AID_CONFIGURATION VALUES (1, {ConfigurationId}, 3, 1, 1, {(int)Style.CIC}, 118, 50, 'M', 0, 0, 0, 0, 0, 20, 1, 1, 0, 1)",
                "INSERT INTO PRODUCT_PROFILE VALUES (1, 'Lyra')",
                "INSERT INTO TIER VALUES (1, 'Flagship', 1)",
                "INSERT INTO CIRCUIT_CONFIGURATION VALUES (1, 2, 2, 4, 0, 0, 0, 0)");
            // The static statements come first so the tables exist before the rows that
            // RealEarData appends. RealEarData numbers spectra by their position and links each
            // one to configuration row 9 and acoustic option 1. For example, "LTASS Third Octave"
            // is second, so it gets type, data row and link id 1, and its data is 21 zeros joined
            // by commas; the other six spectra get 100 zeros each.
            FourSegmentModelTests.Execute(Path.Combine(productData, "RealEarModelingMelverexExport.db"),
                new[]
                {
                    "CREATE TABLE EXPORT_VERSION (CODE_CONTRACT_MAJOR_VERSION INTEGER)",
                    "INSERT INTO EXPORT_VERSION VALUES (6)",
                    "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER)",
                    "CREATE TABLE REAL_EAR_MODELING_DATA_TYPE (ID INTEGER, NAME TEXT)",
                    "CREATE TABLE REAL_EAR_MODELING_DATA (ID INTEGER, REAL_EAR_MODELING_DATA_TYPE_ID INTEGER, FIT_DEPTH_ID INTEGER, DATA TEXT)",
                    "CREATE TABLE REAL_EAR_MODELING_DATA_HEARING_AID_CONFIGURATION (REAL_EAR_MODELING_DATA_ID INTEGER, HEARING_AID_CONFIGURATION_ID INTEGER)",
                    "CREATE TABLE FIT_DEPTH (ID INTEGER, NAME TEXT)",
                    "CREATE TABLE RECEIVER_TYPE (ID INTEGER, NAME TEXT)",
                    "CREATE TABLE REAL_EAR_MODELING_DATA_RECEIVER_TYPE (REAL_EAR_MODELING_DATA_ID INTEGER, RECEIVER_TYPE_ID INTEGER)",
                    "CREATE TABLE ACOUSTIC_OPTION (ID INTEGER, NAME TEXT)",
                    "CREATE TABLE REAL_EAR_MODELING_DATA_ACOUSTIC_OPTION (REAL_EAR_MODELING_DATA_ID INTEGER, ACOUSTIC_OPTION_ID INTEGER)",
                    "INSERT INTO ACOUSTIC_OPTION VALUES (1, 'CustomOccluded')",
                    $"INSERT INTO HEARING_AID_CONFIGURATION VALUES (9, {ConfigurationId})",
                }.Concat(RealEarData(("LTASS 100Hz", 100), ("LTASS Third Octave", 21), ("Microphone Location Effect", 100), ("RECD Correction", 100),
                    ("Residual Cavity Correction", 100), ("Vent In", 100), ("Vent Out", 100))).ToArray());
            // This chain links segment row 7 to firmware configuration 20 (Lamarr) and that
            // configuration to LPI version row 1 (Interface). It also gives preset 0 the Fitting
            // capability and the default environment Normal. Normal is the only position of the
            // Environments feature, with code 0, which matches the factory value of
            // Manufacturer.MemoryEnvironments.0.
            FourSegmentModelTests.Execute(Path.Combine(productData, "OrionMelverexExport.db"),
                "CREATE TABLE SUPPORTED_FIRMWARE_CONFIGURATION (HEARING_AID_CONFIGURATION_ID INTEGER, FIRMWARE_CONFIGURATION_ID INTEGER)",
                "CREATE TABLE FIRMWARE_CONFIGURATION (ID INTEGER, FIRMWARE_CONFIGURATION_STRING TEXT, SORTABLE_VERSION_BIG_INT INTEGER)",
                "CREATE TABLE SUPPORTED_LPI_VERSION (FIRMWARE_CONFIGURATION_ID INTEGER, LPI_VERSION_ID INTEGER)",
                "CREATE TABLE LPI_VERSION (ID INTEGER, LPI_VERSION_BIG_INT INTEGER)",
                "INSERT INTO SUPPORTED_FIRMWARE_CONFIGURATION VALUES (7, 20)",
                $"INSERT INTO FIRMWARE_CONFIGURATION VALUES (20, '{Lamarr}', {Lamarr.AsInt64()})",
                "INSERT INTO SUPPORTED_LPI_VERSION VALUES (20, 1)",
                $"INSERT INTO LPI_VERSION VALUES (1, {Interface.AsInt64()})",
                "CREATE TABLE PRESET_CAPABILITY (ID INTEGER, NAME TEXT)",
                "CREATE TABLE PRESET_CAPABILITY_ASSIGNMENT (HEARING_AID_CONFIGURATION_ID INTEGER, PRESET_INDEX INTEGER, PRESET_CAPABILITY_ID INTEGER)",
                "CREATE TABLE PRESET_DEFAULT (HEARING_AID_CONFIGURATION_ID INTEGER, PRESET_INDEX INTEGER, ENVIRONMENT_NAME TEXT)",
                "INSERT INTO PRESET_CAPABILITY VALUES (1, 'Fitting')",
                "INSERT INTO PRESET_CAPABILITY_ASSIGNMENT VALUES (7, 0, 1)",
                "INSERT INTO PRESET_DEFAULT VALUES (7, 0, 'Normal')");
            // The configuration's standard style for the left aid, in the segment and the parameter values export; its factory
            // settings hold the matrix-defining values: the maximum gain and output of each channel.
            var dynamicConfiguration = ParameterSetDataTests.Schema.Concat(new[]
            {
                "INSERT INTO HARDWARE_PARAMETER_SET_STYLE VALUES (4, 'Standard')",
                "INSERT INTO HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE VALUES (6, 700, 4)",
                "INSERT INTO PARAMETER_SET_KEYS VALUES (8, '10,1')",
                $"INSERT INTO DYNAMIC_HEARING_AID_CONFIGURATION VALUES (7, 6, 8, {(int)Side.Left}, 1, 0)",
            }).ToArray();
            // The same array is written to the segment export here and to the parameter values
            // export below, so both databases carry identical style, design and key rows. The
            // Key's "Standard" style name and Side.Left must match the rows here.
            FourSegmentModelTests.Execute(Path.Combine(productData, "OrionMelverexExport.db"), dynamicConfiguration);
            // 24 MECO channels over as many firmware channels, centred on the four-segment frequencies.
            var centres = new[] { 150, 500, 800, 1100, 1400, 1700, 2000, 2300, 2700, 3000, 3300, 3600, 3900, 4200, 4500, 4800, 5200, 5600, 6300, 6900, 7500, 8100, 8800, 9400 };
            // Both channel groups (types 0 and 1) get all 24 channels. Each band's edges are the
            // integer midpoints to its neighbours' centres, with 100 Hz below channel 0 and 10000
            // Hz above channel 23. For example, channel 1 (500) spans (150+500)/2 = 325 to
            // (500+800)/2 = 650. The channel == 23 check keeps centres[channel + 1] inside the
            // array. The channel count must stay 24 to match MECO_FIRMWARE_CHANNEL_COUNT, Channels
            // and the gain parameter's ElementCount.
            FourSegmentModelTests.Execute(Path.Combine(productData, "OrionMelverexExport.db"), new[]
            {
                "ALTER TABLE HEARING_AID_CONFIGURATION ADD COLUMN MECO_FIRMWARE_CHANNEL_COUNT INTEGER",
                "UPDATE HEARING_AID_CONFIGURATION SET MECO_FIRMWARE_CHANNEL_COUNT = 24",
                "CREATE TABLE PRODUCT_CHANNEL_GROUP (PRODUCT_CHANNEL_GROUP_ID INTEGER, HEARING_AID_CONFIGURATION_ID INTEGER, PRODUCT_CHANNEL_GROUP_TYPE_ID INTEGER)",
                "CREATE TABLE PRODUCT_CHANNEL (PRODUCT_CHANNEL_GROUP_ID INTEGER, CHANNEL INTEGER, CHILD_CHANNEL_GROUP_TYPE_ID INTEGER, STARTING_CHILD_CHANNEL INTEGER, ENDING_CHILD_CHANNEL INTEGER, LOW_FREQUENCY INTEGER, HIGH_FREQUENCY INTEGER, ACTUAL_CENTER_FREQUENCY INTEGER, DISPLAY_CENTER_FREQUENCY INTEGER)",
                "INSERT INTO PRODUCT_CHANNEL_GROUP VALUES (1, 7, 0), (2, 7, 1)",
            }.Concat(Enumerable.Range(0, 24).SelectMany(channel => new[] { 1, 2 }.Select(group =>
                $"INSERT INTO PRODUCT_CHANNEL VALUES ({group}, {channel}, 0, {channel}, {channel}, {(channel == 0 ? 100 : (centres[channel - 1] + centres[channel]) / 2)}, " +
                $"{(channel == 23 ? 10000 : (centres[channel] + centres[channel + 1]) / 2)}, {centres[channel]}, {centres[channel]})"))).ToArray());
            // The parameter values export gets the same dynamic configuration plus a configuration
            // row 7 that points to design configuration 70, and row 70 maps back to design 700.
            FourSegmentModelTests.Execute(Path.Combine(productData, "ParameterValuesMelverexExport.db"), dynamicConfiguration
                .Append("INSERT INTO HEARING_AID_CONFIGURATION VALUES (7, 4711, 70)").Append("INSERT INTO HEARING_AID_DESIGN_CONFIGURATION VALUES (70, 700)").ToArray());
            // The compression thresholds, the gains at them and the feedback canceller's stimulus level, which the model
            // translates between their digital and acoustic values.
            FourSegmentModelTests.WriteAcousticParameters(_commonDataPath, Enumerable.Range(1, 3).SelectMany(kneepoint => new[]
                {
                    new AcousticParamNameDefinition("SlowCompressorThresholdKneePoint" + kneepoint, AcousticTranslatorType.CompressionThresholdTranslator, AnchoredAcousticProperty.Digital),
                    new AcousticParamNameDefinition("SlowCompressorGainAtThresholdKneePoint" + kneepoint, AcousticTranslatorType.GainTranslator, AnchoredAcousticProperty.Acoustic),
                })
                .Append(new AcousticParamNameDefinition("FbcStimulusScalar", AcousticTranslatorType.NoiseGenTranslator, AnchoredAcousticProperty.Digital)).ToArray());

            // The logical interface's firmware metadata as the program finds it, an encrypted data unit named after the version:
            // the first memory's channel gains.
            var gains = new LogicalParameterGroup { Id = 1, Index = 0, Name = "Gains", Cacheable = true };
            // The parameter's name matches the first knee point gain that the acoustic parameters
            // translate, and its 24 elements match the channel count.
            gains.SetGroupParametersAndDirection(new List<LogicalParameter> { new LogicalParameter { Id = 1, Index = 0, Name = "SlowCompressorGainAtThresholdKneePoint1",
                DecodedType = ParameterType.Integer, ElementCount = 24 } }, LogicalParameterGroupDirection.Bidirectional);
            // The context's name Memory1 is the prefix that the parameter sets below use for
            // per-memory values.
            var memory = new LogicalParameterContext { Id = 1, Index = 1, Name = "Memory1", IsPersistent = true };
            // The context holds only the gains group, so the metadata exposes just this one group.
            memory.SetContextGroups(new List<LogicalParameterGroup> { gains });
            // Directory.CreateDirectory creates the data unit's folder if needed and returns it.
            // The file is named by the interface version's string plus ".md", the same version the
            // LPI_VERSION row stores.
            LogicalFirmwareMetadataSerializer.CreateForEncryptedGpbSerialization(DiscardCategorizedLogger.Common).SerializeToFile(
                new LogicalFirmwareMetadata { MutableLogicalParameterInterfaceVersion = Interface, MutableContexts = new List<LogicalParameterContext> { memory } },
                Path.Combine(Directory.CreateDirectory(Path.Combine(_commonDataPath, LogicalFirmwareMetadataDataUnitDefinition.Common.Name)).FullName, Interface + ".md"));

            // The feature data of the configuration, one protobuf blob in the segment export.
            using (var connection = new SQLite.SQLiteConnection(Path.Combine(productData, "OrionMelverexExport.db")))
            {
                // The column is added to an existing table, so this must run after the earlier
                // statements on this file.
                connection.Execute("ALTER TABLE HEARING_AID_CONFIGURATION ADD COLUMN FEATURE_DATA_KEYS_ID INTEGER");
                // Without a WHERE clause, every configuration row in this export points at feature
                // keys row 5.
                connection.Execute("UPDATE HEARING_AID_CONFIGURATION SET FEATURE_DATA_KEYS_ID = 5");
                connection.Execute("CREATE TABLE FEATURE_DATA_KEYS (ID INTEGER, FEATURE_DATA_IDS TEXT)");
                // Row 5 lists feature data id 50 as its only entry.
                connection.Execute("INSERT INTO FEATURE_DATA_KEYS VALUES (5, '50')");
                // NULL minimum and maximum firmware bounds leave the feature data unbounded by
                // firmware configuration.
                connection.Execute("CREATE TABLE FEATURE_DATA (ID INTEGER, MIN_FIRMWARE_CONFIGURATION_BIG_INT INTEGER, MAX_FIRMWARE_CONFIGURATION_BIG_INT INTEGER, DATA BLOB)");
                // The ? parameter takes the serialized byte array, so the protobuf blob is stored
                // as-is rather than spliced into the SQL text.
                connection.Execute("INSERT INTO FEATURE_DATA VALUES (50, NULL, NULL, ?)",
                    new GpbSerializer<IDictionary<string, FeatureData>>().SerializeToBytes(ProductFeatures()));
            }

            // The earlier connection is disposed before this one opens a different file, so only
            // one connection is held at a time.
            using (var connection = new SQLite.SQLiteConnection(Path.Combine(productData, "ParameterValuesMelverexExport.db")))
            {
                // Set 10 carries the name MatrixDefining and holds a 40 dB second knee point gain
                // in every channel. Sets 10 and 11 are both limited to Lamarr as their minimum and
                // maximum, so they apply only to that firmware configuration.
                ParameterSetDataTests.AddParameterSet(connection, 10, 1, Lamarr.AsInt64(), Lamarr.AsInt64(), "MatrixDefining",
                    ("Memory1.GainAtThresholdKneePoint2", Channels(40)), ("Memory1.OCLThreshold", Channels(0)),
                    ("MemoryGlobal.FogShaping", Channels(0)), ("FbcCalibration.FbcStimulusScalar", 0d));
                // Factory settings: linear compression of 10 dB gain in every channel, no output limiting.
                ParameterSetDataTests.AddParameterSet(connection, 11, 1, Lamarr.AsInt64(), Lamarr.AsInt64(),
                    ("Memory1.SlowCompressorThresholdKneePoint1", Channels(-80)), ("Memory1.SlowCompressorThresholdKneePoint2", Channels(-70)),
                    ("Memory1.SlowCompressorThresholdKneePoint3", Channels(-60)), ("Memory1.SlowCompressorGainAtThresholdKneePoint1", Channels(10)),
                    ("Memory1.SlowCompressorGainAtThresholdKneePoint2", Channels(10)), ("Memory1.SlowCompressorGainAtThresholdKneePoint3", Channels(10)),
                    ("Memory1.SlowCompressorCompressionRatio3", Channels(1)), ("Memory1.ExpanderExpansionRatio", Channels(1)), ("Memory1.OclThreshold", Channels(0)), ("Memory1.EqualizerSliderGain", Channels(0)),
                    ("Memory1.StreamingEqualizerGain", Channels(3)),
                    ("MemoryGlobal.DirectionalityGainLimit", Channels(60)), ("MemoryGlobal.FogShaping", Channels(0)), ("MemoryGlobal.OutputReferredOclEnable", true),
                    ("MemoryEnable[0]", true), ("Manufacturer.MemoryEnvironments.0", 0), ("Side", 0), ("FittingFormula", 1), ("FitType", "Occluded"), ("Manufacturer.VentId", 0), ("Manufacturer.EarpieceId", 0), ("Manufacturer.ExperienceManagerLevel", 3),
                    ("System.VolumeControlGain", 0), ("System.VolumeControlReserveGain", 0), ("System.VolumeControlTable", Channels(0)), ("System.VolumeControlTableSet", 0),
                    ("DeviceManufacturing.CircuitId", 0), ("DeviceManufacturing.SerialNumber", "1234"),
                    ("FittingConfiguration.OtherHaEncryptedDiversifier", 0), ("FittingConfiguration.OtherHaIdentityResolvingKey", new List<int> { 0 }),
                    ("FittingConfiguration.OtherHaLongTermKey", new List<int> { 0 }), ("FittingConfiguration.OtherHaRandomNumber", new List<int> { 0 }),
                    // No thresholds yet: every level is the empty code; measured discomfort levels of 100 dB HL (code 22).
                    ("Manufacturer.AirConductionThresholds", Enumerable.Repeat(64, 11).ToList()), ("Manufacturer.BoneConductionThresholds", Enumerable.Repeat(64, 11).ToList()),
                    ("Manufacturer.UncomfortableThresholds", Enumerable.Repeat(22, 11).ToList()), ("Manufacturer.AirConductionNoResponses", Enumerable.Repeat(false, 11).ToList()),
                    ("Manufacturer.BoneConductionNoResponses", Enumerable.Repeat(false, 11).ToList()), ("Manufacturer.AudiogramAclSource", 0),
                    ("Manufacturer.AudiogramBclSource", 0), ("Manufacturer.AudiogramUclSource", 0), ("Manufacturer.PediatricGroup", 0), ("Manufacturer.PatientName", "Patient"),
                    ("Manufacturer.MeasuredRealEarUnaidedGain", Enumerable.Repeat(0, 24).ToList()), ("Manufacturer.MeasuredModelError", Enumerable.Repeat(0, 24).ToList()));
            }
        }

        /// <summary>
        /// Each call wraps the same directory string in a new CommonDataPath object.
        /// </summary>
        public ICommonDataPath CommonDataPath => new CommonDataPath(_commonDataPath);

        /// <summary>
        /// Static, so the test's session can answer with the same key the factory builds aids for.
        /// Its configuration id, left side and "Standard" style must agree with the rows written
        /// above.
        /// </summary>
        public static IMarketedHearingAidConfigurationKey Key { get; } = new MarketedHearingAidConfigurationKey(1, 1, ConfigurationId, CrosDeviceType.None, Side.Left, "Standard");

        /// <summary>
        /// The factory the program makes aids with: the product databases' repositories, 020's feature discovery and
        /// the given service discovery. The acoustic view conversion data reads the NAL library's predicted real-ear data
        /// (outside code, not held here) through its override: the library's answers as test data.
        /// </summary>
        public VirtualHearingAidFactory CreateFactory(VirtualFittingServiceDiscoveryMechanism services)
        {
            // Repository discovery reads every database under the common data path. Every
            // repository passes through unchanged except an acoustic view conversion provider,
            // which is replaced by a new one whose predicted real-ear data comes from
            // NalPredictions. The type test also matches subclasses of that provider.
            var productData = new RepositoryContainer(new DefaultSQLiteReflectionDiscovery(CommonDataPath).CreateDataAccessBundle(new RepositoryBindingContext(CommonDataPath))
                .Select(repository => repository is SQLiteAcousticViewConversionDataProvider
                    ? new SQLiteAcousticViewConversionDataProvider(DiscardCategorizedLogger.Common, nalPredictedRealEarDataProviderOverride: new NalPredictions())
                    : repository), DiscardCategorizedLogger.Common);
            // An empty service data dictionary gives the factory no stored service data to start
            // from.
            return new VirtualHearingAidFactory(CommonDataPath, productData, new PCFeatureDiscoveryMechanism(), services,
                serviceData: new Dictionary<string, ServiceData>());
        }

        /// <summary>A new aid from the configuration's factory settings.</summary>
        public IVirtualHearingAid CreateAid(VirtualHearingAidFactory factory) => factory.CreateVirtualHearingAid(Key,
            new ParameterSetManagerInitialParameterValueProvider(factory.DataAccess.GetRepository<IParameterSetProvider>()),
            Limits, PatientData.DefaultPatientData, new TargetPreferences(0, 0), Lamarr);

        /// <summary>The firmware's parameter limits the features read, as the aid's access answers them.</summary>
        public static IParameterPropertyAndQuantizationAccess Limits { get; } = new ParameterLimits(("OclThreshold", Channels(-60), Channels(0)));

        /// <summary>
        /// The tests' using declarations make this run when the test ends, even if it fails, and
        /// the recursive delete removes every export and data unit.
        /// </summary>
        public void Dispose() => Directory.Delete(_commonDataPath, true);

        /// <summary>Real-ear modeling data of the configuration, flat spectra of the given names and band counts, for its occluded custom shell.</summary>
        private static IEnumerable<string> RealEarData(params (string Name, int Bands)[] spectra) => spectra.SelectMany((spectrum, id) => new[]
        {
            $"INSERT INTO REAL_EAR_MODELING_DATA_TYPE VALUES ({id}, '{spectrum.Name}')",
            $"INSERT INTO REAL_EAR_MODELING_DATA VALUES ({id}, {id}, NULL, '{string.Join(",", Enumerable.Repeat(0, spectrum.Bands))}')",
            $"INSERT INTO REAL_EAR_MODELING_DATA_HEARING_AID_CONFIGURATION VALUES ({id}, 9)",
            $"INSERT INTO REAL_EAR_MODELING_DATA_ACOUSTIC_OPTION VALUES ({id}, 1)",
        });

        /// <summary>The NAL library's predicted real-ear data: flat, no unaided gain and no coupler difference.</summary>
        private sealed class NalPredictions : INalPredictedRealEarDataProvider
        {
            /// <summary>
            /// The arguments are ignored, so every birth date and gender gets the same all-zero
            /// third-octave spectrum.
            /// </summary>
            public Spectrum GetRealEarUnaidedGain(DateTime birthDate, Gender gender) => new Spectrum(0, SpectrumDefinition.ThirdOctave);

            /// <summary>
            /// All zeros as well, so a coupler-to-ear conversion adds nothing.
            /// </summary>
            public Spectrum GetInsertRealEarCouplerDifference(DateTime birthDate, Gender gender) => new Spectrum(0, SpectrumDefinition.ThirdOctave);
        }

        /// <summary>
        /// The firmware's parameter limits the features read: per name, any context or preset; every parameter is
        /// quantizable in steps of 0.5 dB and values pass as they are.
        /// </summary>
        private sealed class ParameterLimits : IParameterPropertyAndQuantizationAccess
        {
            /// <summary>
            /// Keyed by plain parameter name, so context and preset never affect a lookup.
            /// ToDictionary throws if two limits share a name.
            /// </summary>
            private readonly Dictionary<string, (object Minimum, object Maximum)> _limits;

            public ParameterLimits(params (string Name, object Minimum, object Maximum)[] limits) =>
                _limits = limits.ToDictionary(l => l.Name, l => (l.Minimum, l.Maximum));

            /// <summary>
            /// A lookup succeeds only if the name is present and the selected bound has the
            /// requested type. For example, OclThreshold's minimum is a List&lt;double&gt; of 24
            /// values of -60, so TryGetMinValue&lt;List&lt;double&gt;&gt; returns it, while
            /// TryGetMinValue&lt;double&gt; returns false with default.
            /// </summary>
            private bool TryGet<T>(ParameterIdentifier parameter, Func<(object Minimum, object Maximum), object> select, out T value)
            {
                var found = _limits.TryGetValue(parameter.Name, out var limits) && select(limits) is T;
                value = found ? (T)select(limits) : default;
                return found;
            }

            /// <summary>
            /// Reads the first value of the limit tuple.
            /// </summary>
            public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value) => TryGet(parameterName, l => l.Minimum, out value);
            /// <summary>
            /// Reads the second value of the limit tuple.
            /// </summary>
            public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value) => TryGet(parameterName, l => l.Maximum, out value);
            /// <summary>
            /// No parameter ever has a default here, so callers always fall back to their own
            /// value.
            /// </summary>
            public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value) { value = default; return false; }
            /// <summary>
            /// Values come back unchanged, so the saved aid and the loaded aid hold exactly the
            /// values that were set.
            /// </summary>
            public DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues) => parameterValues;
            /// <summary>
            /// Every requested identifier gets a one-element list of 0.5, whether or not it has
            /// limits.
            /// </summary>
            public DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers)
            {
                var quanta = new DigitalInstrumentValues();
                foreach (var parameter in parameterIdentifiers)
                {
                    quanta[parameter] = new List<double> { 0.5 };
                }
                return quanta;
            }

            /// <summary>
            /// Reports one element for every name, including the 24-channel parameters.
            /// </summary>
            public int ElementCount(ParameterIdentifier parameterName) => 1;
            public bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier) => true;
            /// <summary>
            /// Claims every parameter, even one that has no limit entry.
            /// </summary>
            public bool Contains(ParameterIdentifier parameterIdentifier) => true;
            /// <summary>
            /// Lists no simple parameter names.
            /// </summary>
            public IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames => new ParameterIdentifier[0];
        }

        /// <summary>
        /// 24 copies of a value, one per channel, matching the channel count written to the segment
        /// export.
        /// </summary>
        private static List<double> Channels(double value) => Enumerable.Repeat(value, 24).ToList();

        /// <summary>
        /// A null capability map becomes an empty one. Adjustments are keyed by name, so a repeated
        /// adjustment name makes ToDictionary throw.
        /// </summary>
        private static FeatureData Feature(Dictionary<string, string> capabilities, params (string Adjustment, PositionMapData Positions)[] adjustments) => new FeatureData
        {
            Capabilities = capabilities ?? new Dictionary<string, string>(),
            AdjustmentDataDictionary = adjustments.ToDictionary(a => a.Adjustment, a => new AdjustmentData { Name = a.Adjustment, PositionMapData = a.Positions }),
        };

        /// <summary>
        /// The product's feature data, as the product database holds it: MECO compression with gains up to 60 dB and four
        /// expansion steps (a ratio per channel), the
        /// fitting configuration (side and formula), one environment per preset, acoustic options, the preset
        /// enable and no user controls of its own.
        /// </summary>
        private static Dictionary<string, FeatureData> ProductFeatures() => new Dictionary<string, FeatureData>
            {
                ["MECO"] = Feature(new Dictionary<string, string> { ["GainAdjustmentMaximumValue"] = "60", ["MaxOutputAdjustmentMaximumValue"] = "60" },
                    ("Expansion", FeatureWiring.PositionMapDataFor("Memory#.ExpanderExpansionRatio", "list:double", ApplicablePreset.OneParameterPerPreset, null,
                        new[] { "1", "1.5", "2", "3" }.Select((ratio, step) => (step.ToString(), string.Join(",", Enumerable.Repeat(ratio, 24)))).ToArray()))),
                ["Fitting Configuration"] = Feature(null,
                    ("Side", FeatureWiring.PositionMapDataFor("Side", "int", ("Left", "0"), ("Right", "1"))),
                    ("FittingFormula", FeatureWiring.PositionMapDataFor("FittingFormula", "int", ("Nalr", "1"), ("Wfa", "3"), ("Estat", "5"))),
                    ("HearingAidId", FeatureWiring.PositionMapDataFor("DeviceManufacturing.SerialNumber", "string"))),
                ["Environments"] = Feature(null,
                    ("Environment", FeatureWiring.PositionMapDataFor("Manufacturer.MemoryEnvironments", "int", ApplicablePreset.OneElementPerPreset, null, ("Normal", "0")))),
                ["Acoustic Options"] = Feature(null, ("PrivateFitTypeParameterHolder", FeatureWiring.PositionMapDataFor("FitType", "string")),
                    ("EarPiece", FeatureWiring.PositionMapDataFor("Manufacturer.EarpieceId", "int", ("Earmold", "0"))),
                    ("PrivateNoiseGeneratorLevelParameterHolder", FeatureWiring.PositionMapDataFor("FbcCalibration.FbcStimulusScalar", "double")),
                    ("Vent", new PositionMapData
                    {
                        ParameterDefinitions = new List<PositionMapDataParameter>
                        {
                            new PositionMapDataParameter { ParameterName = "Manufacturer.VentId", ParameterType = "int" },
                            new PositionMapDataParameter { ParameterName = "#ConsideredOpen", ParameterType = "bool" },
                        },
                        Values = new List<PositionMapDataValue>
                        {
                            new PositionMapDataValue { Position = "Occluded", ParameterValues = new List<string> { "0", "False" } },
                            new PositionMapDataValue { Position = "Open", ParameterValues = new List<string> { "1", "True" } },
                        },
                    })),
                ["Preset Enabled"] = Feature(null,
                    ("IsPresetEnabled", FeatureWiring.PositionMapDataFor("MemoryEnable", "bool", ApplicablePreset.OneParameterPerPreset, null, ("True", "True"), ("False", "False")))),
                ["User Controls"] = Feature(null),
                ["Audio Input Configuration"] = Feature(null),
                ["Indicators"] = Feature(null),
                ["Gain Acclimation"] = Feature(null, ("ExperienceLevel", FeatureWiring.PositionMapDataFor("Manufacturer.ExperienceManagerLevel", "int",
                    ("Novice", "1"), ("Familiar", "2"), ("Experienced", "3")))),
                ["Volume Control"] = Feature(null, ("Gain", FeatureWiring.PositionMapDataFor("System.VolumeControlGain", "int", ("0", "0"))),
                    ("ReserveGain", FeatureWiring.PositionMapDataFor("System.VolumeControlReserveGain", "int", ("0", "0")))),
                // A streaming equalizer gain in each preset (the parameter's name is the test's own).
                ["Streaming"] = Feature(null, ("PresetStreamingEqualizerGain", FeatureWiring.PositionMapDataFor("Memory#.StreamingEqualizerGain", "list:double",
                    ApplicablePreset.OneParameterPerPreset, null))),
            };
    }

    public class SessionSerializationTests
    {
        /// <summary>
        /// Saves a session around a fresh aid whose patient name has been changed, reads it back
        /// with the same factory, data and limits, and expects the same name and the same
        /// serialized parameter values.
        /// </summary>
        [Fact]
        public void SavedFittingSessionLoadsBackWithTheSavedValues()
        {
            // The using declaration deletes the temporary product data at the end of the method.
            // The stream declared later is disposed first.
            using var product = new PiccoloAidProduct();
            var factory = product.CreateFactory(new PCVirtualFittingServiceDiscoveryMechanism());
            // The aid starts from the configuration's factory settings (parameter set 11).
            var aid = product.CreateAid(factory);
            // A changed value gives the round trip something that differs from the factory
            // settings to carry.
            aid.GetComponent<IPatientInformationFeature>().PatientName = "Ada";
            // The session answers only two property getters, named by their accessor methods: the
            // configuration key, and a controller whose virtual aid is the one just built.
            var session = Answers.Create<IMarketedHearingAidController>(("get_MarketedHearingAidConfigurationKey", _ => PiccoloAidProduct.Key),
                ("get_HearingAidController", _ => Answers.Create<IHearingAidController>(("get_VirtualHearingAid", _ => aid))));
            // The XML strategy here and in the aid serializer override below must be the same
            // kind, or the loaded data would not parse.
            var serializer = new FittingSessionSerializer(new XmlSerializationStrategy());
            using var stream = new MemoryStream();

            // Serialization leaves the stream positioned at its end.
            serializer.Serialize(session, stream);
            // Rewinding makes Deserialize read from the start of the written data.
            stream.Position = 0;
            // Loading uses the same factory, patient data, preferences and limits as the saved
            // aid, so any difference in the comparison comes from the saved data itself.
            var loaded = serializer.Deserialize(stream, factory, PatientData.DefaultPatientData, new TargetPreferences(0, 0), product.CommonDataPath,
                serializerOverride: VirtualHearingAidSerializer.CreateSerializer(new XmlSerializationStrategy(), factory, PiccoloAidProduct.Limits,
                    PatientData.DefaultPatientData, new TargetPreferences(0, 0)), fittingServiceDiscoveryMechanism: new PCFittingServiceDiscoveryMechanism()).HearingAidController.VirtualHearingAid;

            // Shows that the changed patient name was written and restored.
            Assert.Equal("Ada", loaded.GetComponent<IPatientInformationFeature>().PatientName);
            // Both sides are sorted by the key's string form, so the order in which the
            // orchestrators enumerate values does not affect the comparison.
            Assert.Equal(aid.SerializationOrchestrator.Serialize(true).OrderBy(value => value.Key.ToString()),
                loaded.SerializationOrchestrator.Serialize(true).OrderBy(value => value.Key.ToString()));
        }

        // A legacy session's settings collections that name the same memory give it the parameters of both.
        [Fact]
        public void LegacyMemoriesOfOneNameAreJoined()
        {
            // Collects, per memory name, the parameters extracted from each entity.
            var memories = new Dictionary<string, IEnumerable<KeyValuePair<string, object>>>();
            // Two separate entities share the name EEPROM, each with a single parameter.
            foreach (var id in new[] { "Gain", "Mode" })
            {
                // Each call adds its entity's parameters to the shared dictionary under the
                // memory's name.
                LegacySessionInstrumentEntitiesWrapper.ExtractParameterInfoFromInstrumentMemoryEntity(new LegacySessionInstrumentMemoryEntity
                {
                    Name = "EEPROM",
                    InstrumentParameter = new[] { new LegacySessionInstrumentParameterEntity { Id = id, Value = "1.5" } },
                }, memories);
            }

            // Assert.Equal compares sequences in order, so the join must keep the first entity's
            // parameter ahead of the second's. The value 1.5 is not checked.
            Assert.Equal(new[] { "Gain", "Mode" }, memories["EEPROM"].Select(parameter => parameter.Key));
        }
    }
}
