/*
 * Tests product-data reading and fitting data rules. ProductDataTests writes a master SQLite
 * export and a segment SQLite export into a fresh temporary folder for each test. It then builds a
 * new data-access bundle from that folder and asks its repositories for presets, interface
 * versions, pictures and environment defaults, including the error raised for each kind of bad
 * input. AudiogramAndPatientDataTests checks audiogram, fitting-formula, spectrum, patient and
 * target-preference rules on plain values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.DataAccess;
using Xunit;

namespace ProFit.Tests.VirtualFittingData
{
    /// <summary>
    /// Product data read from the Melverex SQLite exports through the data access bundle that
    /// DefaultSQLiteReflectionDiscovery builds: the master export names the segment of a hearing aid
    /// configuration, the segment export holds its presets and default environments. The test
    /// writes both exports under a temporary common data path.
    /// </summary>
    public sealed class ProductDataTests : IDisposable
    {
        /// <summary>
        /// The aid-storage id requested from the repositories. The master export's configuration
        /// row maps it to program 3, and the segment export's own row for it has id 7.
        /// </summary>
        private const int ConfigurationId = 4711;
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own folder and
        /// exports, and Dispose removes them.
        /// </summary>
        private readonly string _commonDataPath = Path.Combine(Path.GetTempPath(), "vf-data-" + Guid.NewGuid().ToString("N"));

        public ProductDataTests()
        {
            // Both exports live in this subfolder of the common data path.
            Directory.CreateDirectory(Path.Combine(_commonDataPath, "ZenrovioProductData"));
            Execute("MasterMelverexExport.db",
                "CREATE TABLE PROGRAM (ID INTEGER, NAME TEXT)",
                "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER, RELEASE_PROGRAM_ID INTEGER)",
                "INSERT INTO PROGRAM VALUES (3, 'Orion')",
                "INSERT INTO HEARING_AID_CONFIGURATION VALUES (1, 4711, 3)");
            // PRESET_CAPABILITY holds 'fitting' and 'Fitting' under different ids, plus 'Unknown'.
            // No capability assignments are inserted here, so each test adds its own.
            Execute("OrionMelverexExport.db",
                "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER)",
                "CREATE TABLE PRESET_CAPABILITY (ID INTEGER, NAME TEXT)",
                "CREATE TABLE PRESET_CAPABILITY_ASSIGNMENT (HEARING_AID_CONFIGURATION_ID INTEGER, PRESET_INDEX INTEGER, PRESET_CAPABILITY_ID INTEGER)",
                "CREATE TABLE PRESET_DEFAULT (HEARING_AID_CONFIGURATION_ID INTEGER, PRESET_INDEX INTEGER, ENVIRONMENT_NAME TEXT)",
                "INSERT INTO HEARING_AID_CONFIGURATION VALUES (7, 4711)",
                "INSERT INTO PRESET_CAPABILITY VALUES (1, 'fitting'), (2, 'Mobile'), (3, 'AutoStreaming'), (4, 'InputReferredSpeechPlayback'), (5, 'Fitting'), (6, 'Unknown')",
                "INSERT INTO PRESET_DEFAULT VALUES (7, 0, 'Normal'), (7, 1, 'Music')");
        }

        public void Dispose()
        {
            // Recursive delete, because the folder holds the database files.
            Directory.Delete(_commonDataPath, true);
        }

        /// <summary>
        /// Each call opens its own connection, creating the file if it is missing, runs the
        /// statements in order and disposes the connection before the bundle reads the file.
        /// </summary>
        private void Execute(string fileName, params string[] statements)
        {
            using (var connection = new SQLite.SQLiteConnection(Path.Combine(_commonDataPath, "ZenrovioProductData", fileName)))
            {
                foreach (var statement in statements)
                {
                    connection.Execute(statement);
                }
            }
        }

        /// <summary>
        /// Every assignment targets segment configuration 7. Invariant formatting keeps the numbers
        /// culture-neutral inside the SQL text.
        /// </summary>
        private void AssignCapabilities(params (int PresetIndex, int CapabilityId)[] assignments)
        {
            Execute("OrionMelverexExport.db", assignments
                .Select(a => FormattableString.Invariant($"INSERT INTO PRESET_CAPABILITY_ASSIGNMENT VALUES (7, {a.PresetIndex}, {a.CapabilityId})"))
                .ToArray());
        }

        /// <summary>
        /// A new bundle is built on each call, after the test has written the tables it needs.
        /// </summary>
        private RepositoryContainer CreateBundle()
        {
            var commonDataPath = new CommonDataPath(_commonDataPath);
            return new DefaultSQLiteReflectionDiscovery(commonDataPath).CreateDataAccessBundle(new RepositoryBindingContext(commonDataPath));
        }

        [Fact]
        public void PresetConfigurationIsReadFromTheSegmentExportOfTheConfiguration()
        {
            // Preset 0: fitting (name in another case on its first row) and mobile; preset 1:
            // input-referred speech playback only counts as fitting when it also auto-streams;
            // preset 2 does not auto-stream and stays out of the fitting presets.
            AssignCapabilities((0, 1), (0, 2), (1, 5), (1, 4), (1, 3), (2, 5), (2, 4));

            var presets = CreateBundle().GetRepository<IPresetConfigurationDataProvider>().GetPresetConfiguration(ConfigurationId);

            // Presets 0 to 2 all appear. Preset 2 has Fitting and speech playback but no
            // auto-streaming, so it is left out of the fitting presets.
            Assert.Equal(new[] { 0, 1, 2 }, presets.ProductPresets.OrderBy(p => p));
            Assert.Equal(new[] { 0, 1 }, presets.FittingPresets.OrderBy(p => p));
            // Only preset 0 carries Mobile, and only preset 1 carries AutoStreaming.
            Assert.Equal(new[] { 0 }, presets.MobilePresets);
            Assert.Equal(new[] { 1 }, presets.AutoStreamingPresets);
            Assert.Equal(0, presets.GetMobilePresetIndex());
        }

        [Fact]
        public void TheHighestInterfaceVersionOfTheFirmwareConfigurationIsRead()
        {
            // Configuration 7 supports firmware configurations A (id 20) and B (id 21). A lists
            // interface versions 1 and 2, and B lists version 3.
            Execute("OrionMelverexExport.db",
                "CREATE TABLE SUPPORTED_FIRMWARE_CONFIGURATION (HEARING_AID_CONFIGURATION_ID INTEGER, FIRMWARE_CONFIGURATION_ID INTEGER)",
                "CREATE TABLE SUPPORTED_LPI_VERSION (FIRMWARE_CONFIGURATION_ID INTEGER, LPI_VERSION_ID INTEGER)",
                "CREATE TABLE FIRMWARE_CONFIGURATION (ID INTEGER, FIRMWARE_CONFIGURATION_STRING TEXT)",
                "CREATE TABLE LPI_VERSION (ID INTEGER, LPI_VERSION_BIG_INT INTEGER)",
                "INSERT INTO SUPPORTED_FIRMWARE_CONFIGURATION VALUES (7, 20), (7, 21)",
                "INSERT INTO FIRMWARE_CONFIGURATION VALUES (20, 'A'), (21, 'B')",
                "INSERT INTO SUPPORTED_LPI_VERSION VALUES (20, 1), (20, 2), (21, 3)",
                "INSERT INTO LPI_VERSION VALUES (1, 65536), (2, 131072), (3, 196608)");

            var provider = CreateBundle().GetRepository<PRINOZO.TeldeLia.DataAccess.ILogicalParameterInterfaceVersionDataProvider>();

            // For A the larger of its two values, 131072, is returned, not B's larger 196608, so
            // only the named firmware configuration's versions are compared.
            Assert.Equal(131072, provider.GetLogicalParameterInterfaceVersionDataWithFirmwareConfig(ConfigurationId, "A").LogicalParameterInterfaceVersionInt64);
            // A firmware configuration the segment export does not list yields null rather than an
            // exception.
            Assert.Null(provider.GetLogicalParameterInterfaceVersionDataWithFirmwareConfig(ConfigurationId, "C"));
        }

        [Fact]
        public void AProductPictureFallsBackToTheGenericSetOfTheConfiguration()
        {
            // The master configuration row 1 is linked to picture set 9, whose left and right
            // images are two-byte blobs.
            Execute("MasterMelverexExport.db",
                "CREATE TABLE HEARING_AID_CONFIGURATION_PICTURE_BINAURAL_SET (HEARING_AID_CONFIGURATION_ID INTEGER, HEARING_AID_PICTURE_BINAURAL_SET_ID INTEGER)",
                "CREATE TABLE HEARING_AID_PICTURE_BINAURAL_SET (ID INTEGER, HEARING_AID_PICTURE_TYPE_ID INTEGER, LEFT_IMAGE BLOB, RIGHT_IMAGE BLOB)",
                "INSERT INTO HEARING_AID_CONFIGURATION_PICTURE_BINAURAL_SET VALUES (1, 9)",
                "INSERT INTO HEARING_AID_PICTURE_BINAURAL_SET VALUES (9, 3, x'0102', x'0304')");

            var provider = CreateBundle().GetRepository<IProductResourceDataProvider>();

            // Standard is requested with no further qualifier, and set 9, the only set linked to
            // the configuration, is returned.
            var setId = provider.GetProductImageSetId(ConfigurationId, PictureType.Standard, null);
            Assert.Equal(9, setId);
            Assert.Equal(new byte[] { 1, 2 }, provider.GetProductImageBytes(setId, Side.Left));
            Assert.Equal(new byte[] { 3, 4 }, provider.GetProductImageBytes(setId, Side.Right));
            // PictureType.Unknown is rejected with ArgumentException instead of being looked up.
            Assert.Throws<ArgumentException>(() => provider.GetProductImageSetId(ConfigurationId, PictureType.Unknown, null));
        }

        [Fact]
        public void EnvironmentDefaultsAreReadPerPreset()
        {
            // The rows inserted in the constructor give Normal to preset 0 and Music to preset 1.
            var environments = CreateBundle().GetRepository<IEnvironmentConfigurationProvider>().GetEnvironmentConfiguration(ConfigurationId);

            Assert.Equal(EnvironmentName.Normal, environments.EnvironmentDefaults[0]);
            Assert.Equal(EnvironmentName.Music, environments.EnvironmentDefaults[1]);
        }

        [Fact]
        public void AnUnknownCapabilityOnALaterRowOfAPresetIsRejected()
        {
            // Preset 0's first row names the known Fitting capability and its second row names
            // 'Unknown'. The second row alone must make reading fail.
            AssignCapabilities((0, 5), (0, 6));

            var provider = CreateBundle().GetRepository<IPresetConfigurationDataProvider>();

            Assert.Throws<ArgumentException>(() => provider.GetPresetConfiguration(ConfigurationId));
        }

        [Fact]
        public void AConfigurationTheMasterExportDoesNotListHasNoSegment()
        {
            var provider = CreateBundle().GetRepository<IPresetConfigurationDataProvider>();

            // Id 99 has no configuration row in the master export, so no segment can be chosen and
            // InvalidDataException is thrown.
            Assert.Throws<InvalidDataException>(() => provider.GetPresetConfiguration(99));
        }

        [Fact]
        public void WithoutTheMasterExportTheSegmentLookupReportsTheMissingFile()
        {
            // The master export is deleted before the bundle is built. Building the bundle still
            // succeeds, and the missing file surfaces only when the preset configuration is
            // queried.
            File.Delete(Path.Combine(_commonDataPath, "ZenrovioProductData", "MasterMelverexExport.db"));

            var provider = CreateBundle().GetRepository<IPresetConfigurationDataProvider>();

            Assert.Throws<FileNotFoundException>(() => provider.GetPresetConfiguration(ConfigurationId));
        }
    }

    /// <summary>
    /// The audiogram, patient and target rules the fitting relies on.
    /// </summary>
    public class AudiogramAndPatientDataTests
    {
        /// <summary>
        /// Builds a spectrum from (frequency, level) pairs, each as a plain AudiogramPoint.
        /// </summary>
        private static AudiogramSpectrum Thresholds(params (int Frequency, int Level)[] points) =>
            new AudiogramSpectrum(points.Select(p => new AudiogramPoint(p.Frequency, p.Level)));

        [Fact]
        public void AudiogramSurvivesASessionRoundTrip()
        {
            // Bone conduction is left unset, and one air-conduction point is marked NoResponse, so
            // the round trip must keep both the null and the point type.
            var audiogram = new Audiogram
            {
                AirConductionThresholds = new AudiogramSpectrum(new[] { new AudiogramPoint(500, 40), new AudiogramPoint(1000, 55, AudiogramPointType.NoResponse) }),
                UncomfortableLevel = Thresholds((1000, 100))
            };

            // Serializes with Json.NET and reads back into a new Audiogram. Assert.Equal then
            // compares the spectra by their Equals.
            var read = JsonConvert.DeserializeObject<Audiogram>(JsonConvert.SerializeObject(audiogram));

            Assert.Equal(audiogram.AirConductionThresholds, read.AirConductionThresholds);
            Assert.Null(read.BoneConductionThresholds);
            Assert.Equal(audiogram.UncomfortableLevel, read.UncomfortableLevel);
        }

        /// <summary>
        /// Levels are held within -10 to 130 and rounded to the nearest 5. For example, 131 becomes
        /// 130, -12 becomes -10, 7 becomes 5 and 8 becomes 10.
        /// </summary>
        [Theory]
        [InlineData(131, 130)]
        [InlineData(-12, -10)]
        [InlineData(7, 5)]
        [InlineData(8, 10)]
        public void AudiogramLevelsAreClampedAndRoundedToFiveDecibels(int level, int expected)
        {
            Assert.Equal(expected, new AudiogramPoint(1000, level).Value);
        }

        [Fact]
        public void AudiogramSpectrumAcceptsOnlyAudiogramFrequencies()
        {
            // 1100 Hz is not an accepted audiogram frequency and raises InvalidOperationException.
            // An empty point list raises ArgumentException.
            Assert.Throws<InvalidOperationException>(() => Thresholds((1100, 40)));
            Assert.Throws<ArgumentException>(() => new AudiogramSpectrum(Enumerable.Empty<AudiogramPoint>()));
        }

        [Fact]
        public void AudiogramsWithHighFrequenciesCanBeKeptInASet()
        {
            var audiogram = Thresholds((4000, 60), (6000, 70), (8000, 80));

            // The lookup uses a second, separately built spectrum, so equal points at 4000, 6000
            // and 8000 Hz must give equal hash codes as well as Equals.
            Assert.Contains(Thresholds((4000, 60), (6000, 70), (8000, 80)), new HashSet<AudiogramSpectrum> { audiogram });
        }

        [Fact]
        public void CorrectionsTurnedOffStayOffWhenTheOptionsAreReadBack()
        {
            var options = new FittingFormulaOptions { RealEarCouplerDifferenceType = RealEarCouplerDifferenceType.Off, RealEarUnaidedGainType = RealEarUnaidedGainType.Off };

            var read = new FittingFormulaOptions();
            // Options are read into a fresh default instance, so the Off values must come from the
            // serialized data and not from defaults.
            read.Deserialize(options.Serialize());

            Assert.Equal((RealEarCouplerDifferenceType.Off, RealEarUnaidedGainType.Off), (read.RealEarCouplerDifferenceType, read.RealEarUnaidedGainType));
        }

        [Fact]
        public void FormulasNeedTheirThresholdsAndEstimatedPointsDoNotCount()
        {
            var twoPoints = new Audiogram { AirConductionThresholds = Thresholds((500, 40), (2000, 60)) };
            var estimated = new Audiogram { AirConductionThresholds = twoPoints.AirConductionThresholds.WithMissingPointsEstimated(FittingFormulaName.NalNl2) };

            // Points at 500 and 2000 Hz are enough for the DSL rule but not for NAL-NL2.
            Assert.True(twoPoints.IsValidForFittingFormula(FittingFormulaName.Dslio5Rule));
            Assert.False(twoPoints.IsValidForFittingFormula(FittingFormulaName.NalNl2));
            // Filling the gaps with estimated points is not enough for NAL-NL2 by default. The
            // check passes only when ignoreEstimatedPoints is true.
            Assert.False(estimated.IsValidForFittingFormula(FittingFormulaName.NalNl2));
            Assert.True(estimated.IsValidForFittingFormula(FittingFormulaName.NalNl2, ignoreEstimatedPoints: true));
        }

        [Fact]
        public void MissingThresholdsAreEstimatedInFiveDecibelStepsAndCanBeRemovedAgain()
        {
            var measured = Thresholds((500, 40), (2000, 60));

            var estimated = measured.WithMissingPointsEstimated(FittingFormulaName.NalNl2);

            // Estimation adds 1000 and 4000 Hz to the measured 500 and 2000 Hz. Each added point
            // is marked Estimated, and its level is a multiple of 5.
            Assert.Equal(new[] { 500, 1000, 2000, 4000 }, estimated.Frequencies);
            Assert.Equal(AudiogramPointType.Estimated, estimated[1000].AudiogramPointType);
            Assert.Equal(0, estimated[1000].Value % 5);
            // Removing the estimated points gives back a spectrum equal to the measured one.
            Assert.Equal(measured, estimated.WithEstimatedPointsRemoved());
        }

        [Fact]
        public void AcousticOptionsReadFrequenciesTheAudiogramLacks()
        {
            // No point at 250 Hz: it is filled in from 125 and 500 Hz, and its 60 dB HL calls for
            // the custom earmold.
            var audiogram = new Audiogram { AirConductionThresholds = Thresholds((125, 60), (500, 60), (1000, 30)) };

            Assert.Equal(RicReceiverType.CustomAP, RicReceiverType.GetDefaultRicReceiverTypeFromAudiogram(audiogram));
        }

        /// <summary>
        /// The boundaries sit at 55/56, 70/71 and 109/110. Up to 55 is soft, 56 to 70 is moderate,
        /// 71 to 109 is loud, and 110 is max.
        /// </summary>
        [Theory]
        [InlineData(55, InputLevelCategory.Soft)]
        [InlineData(56, InputLevelCategory.Moderate)]
        [InlineData(70, InputLevelCategory.Moderate)]
        [InlineData(71, InputLevelCategory.Loud)]
        [InlineData(109, InputLevelCategory.Loud)]
        [InlineData(110, InputLevelCategory.Max)]
        public void InputLevelsFallIntoTheirCategories(int inputLevel, InputLevelCategory expected)
        {
            Assert.Equal(expected, FittingSpectrum.GetInputLevelCategory(inputLevel));
        }

        [Fact]
        public void SpeechOutputIsConvertedBetweenBandwidthsButSinusoidOutputIsNot()
        {
            // Two bands, both at 70 dB, at 100 and 1000 Hz.
            var output = new Spectrum(new[] { 70d, 70d }, new SpectrumDefinition(new[] { 100, 1000 }));

            var speech = new FittingSpectrum(output, output, 65, CouplerMode.RealEar, InputStimulusType.Speech, LevelUnit.dBSPL);
            var sinusoid = new FittingSpectrum(output, output, 90, CouplerMode.TwoCc, InputStimulusType.Sinusoid, LevelUnit.dBSPL);

            // For speech, conversion to 100 Hz bandwidth raises the 100 Hz band by 6.368 dB and
            // lowers the 1000 Hz band by 3.632 dB. The values are rounded to three places before
            // comparing.
            Assert.Equal(new[] { 76.368, 66.368 }, speech.GetOutputSpectrum(Bandwidth.HundredHz).Levels.Select(l => Math.Round(l, 3)));
            // The converted output it keeps does not set it apart from an equal fitting.
            var same = new FittingSpectrum(output, output, 65, CouplerMode.RealEar, InputStimulusType.Speech, LevelUnit.dBSPL);
            Assert.Equal((same, same.GetHashCode()), (speech, speech.GetHashCode()));
            // A sinusoid stimulus returns its output unchanged.
            Assert.Equal(output, sinusoid.GetOutputSpectrum(Bandwidth.HundredHz));
            // A speech input at 65 dB is classed as moderate vocal effort.
            Assert.Equal(VocalEffort.Moderate, speech.InputStimulusVocalEffort);
        }

        [Fact]
        public void NotifyingPatientDataThrowsUntilSetAndNotifiesOnlyOnChange()
        {
            var patient = NotifyingPatientData.Uninitialized;
            var changes = 0;
            patient.Changed += (sender, args) => changes++;

            // ToPatientData throws InvalidOperationException until the patient fields have been
            // set.
            Assert.Throws<InvalidOperationException>(() => patient.ToPatientData());
            patient.Birthdate = new DateTime(1950, 1, 1);
            // Setting the same birthdate again does not raise Changed, so the birthdate and the
            // gender give two changes in all.
            patient.Birthdate = new DateTime(1950, 1, 1);
            patient.Gender = Gender.Male;

            Assert.Equal(2, changes);
            Assert.Equal(new PatientData(new DateTime(1950, 1, 1), Gender.Male), patient.ToPatientData());
        }

        [Fact]
        public void TargetPreferencesRejectValuesOutOfRange()
        {
            // A negative first value and a second value above 100 are both rejected.
            Assert.ThrowsAny<ArgumentException>(() => new TargetPreferences(-1, 25));
            Assert.ThrowsAny<ArgumentException>(() => new TargetPreferences(3, 101));

            var preferences = new NotifyingTargetPreferences(3, 25);
            // The notifying variant also rejects a negative percentage and keeps its previous
            // value of 25.
            Assert.ThrowsAny<ArgumentException>(() => preferences.AirBoneGapCorrectionPercentage = -1);
            Assert.Equal(25, preferences.ToTargetPreferences().AirBoneGapCorrectionPercentage);
        }
    }
}
