/*
 * Builds a virtual aid from the PiccoloAidProduct fixture after editing its product databases and
 * writing speech spectrum files, then checks that the frequency translation modeling service reads
 * its high-frequency speech spectrum from those files. The databases change in three steps. Every
 * row tied to the fixture's configuration moves to a fresh configuration number; a frequency
 * translation feature with three adjustments is added to the serialized feature data; and matching
 * settings plus an audiogram are added to a serialized parameter set. The spectrum files go to a
 * data folder beside the service's assembly and are removed afterwards, even when the test fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling;
using PRINOZO.App.HearingAid.PC;
using ProFit.Tests.Features;
using ProFit.Tests.SessionSerialization;
using Xunit;

namespace ProFit.Tests.FrequencyTranslationModeling
{
    /// <summary>
    /// The Piccolo product with a frequency translation feature, its aid made by the factory with 020's discovery of
    /// features and virtual-fitting services, and the high-frequency speech spectra the modeling service reads beside
    /// the program (test data: flat levels, one modeled spectrum).
    /// </summary>
    public class FrequencyTranslationModelingTests
    {
        /// <summary>The configuration's own number here: the program caches product data per configuration for the process.</summary>
        private const int ConfigurationId = PiccoloAidProduct.ConfigurationId + 10;

        [Fact]
        public void AidWithFrequencyTranslationHasTheModelingServiceWithTheSpeechSpectrumHeldBesideTheProgram()
        {
            using var product = new PiccoloAidProduct();
            var productData = Path.Combine(product.CommonDataPath.GetCommonDataPath(), "ZenrovioProductData");
            // Every database is scanned, and every table whose definition mentions the
            // configuration column is updated.
            foreach (var database in Directory.GetFiles(productData, "*.db"))
            {
                using var connection = new SQLite.SQLiteConnection(database);
                // sqlite_master lists each table with its CREATE statement in sql, so the LIKE
                // finds the tables that declare the configuration column.
                foreach (var table in connection.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = ? AND sql LIKE ?", "table", "%AID_STORAGE_HEARING_AID_CONFIGURATION_ID%"))
                {
                    // The table name goes into the text because SQLite binds values, not names;
                    // only rows of the fixture's own configuration are renumbered.
                    connection.Execute($"UPDATE {table} SET AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ? WHERE AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?", ConfigurationId, PiccoloAidProduct.ConfigurationId);
                }
            }

            using (var connection = new SQLite.SQLiteConnection(Path.Combine(productData, "OrionMelverexExport.db")))
            {
                var featureSerializer = new GpbSerializer<IDictionary<string, FeatureData>>();
                // The feature dictionary is stored as one serialized blob, so it is read whole,
                // changed and written back whole.
                var features = featureSerializer.DeserializeFromBytes(connection.ExecuteScalar<byte[]>("SELECT DATA FROM FEATURE_DATA WHERE ID = ?", 50));
                // The enable switch gets positions False and True, while gain and bandwidth get a
                // single position of 0, each with one parameter per preset.
                features["Frequency Translation"] = new FeatureData
                {
                    Capabilities = new Dictionary<string, string>(),
                    AdjustmentDataDictionary = new[]
                    {
                        ("IsFrequencyTranslationEnabled", FeatureWiring.PositionMapDataFor("Memory#.FrequencyTranslationEnable", "bool", ApplicablePreset.OneParameterPerPreset, null, ("False", "False"), ("True", "True"))),
                        ("FrequencyTranslationGain", FeatureWiring.PositionMapDataFor("Memory#.FrequencyTranslationGain", "int", ApplicablePreset.OneParameterPerPreset, null, ("0", "0"))),
                        ("FrequencyTranslationBandwidth", FeatureWiring.PositionMapDataFor("Memory#.FrequencyTranslationBandwidth", "int", ApplicablePreset.OneParameterPerPreset, null, ("0", "0"))),
                    }.ToDictionary(a => a.Item1, a => new AdjustmentData { Name = a.Item1, PositionMapData = a.Item2 }),
                };
                connection.Execute("UPDATE FEATURE_DATA SET DATA = ? WHERE ID = ?", featureSerializer.SerializeToBytes(features), 50);
            }

            using (var connection = new SQLite.SQLiteConnection(Path.Combine(productData, "ParameterValuesMelverexExport.db")))
            {
                var setSerializer = new GpbSerializer<AnchoredInstrumentValues>();
                // The parameter set is likewise read, edited and written back as one serialized
                // value.
                var settings = setSerializer.DeserializeFromBytes(connection.ExecuteScalar<byte[]>("SELECT DATA FROM PARAMETER_SET WHERE ID = ?", 11));
                // Memory 1 gets the frequency translation parameters: off, with zero gain and
                // bandwidth, a knee of 2000, a warping ratio of 2 and nine zero splitting filter
                // gains.
                settings["Memory1.FrequencyTranslationEnable"] = false;
                settings["Memory1.FrequencyTranslationGain"] = 0;
                settings["Memory1.FrequencyTranslationBandwidth"] = 0;
                settings["Memory1.FrequencyTranslationKneeFrequency"] = 2000d;
                settings["Memory1.FrequencyTranslationWarpingRatio"] = 2d;
                settings["Memory1.FrequencyTranslationSplittingFilterGain"] = Enumerable.Repeat(0d, 9).ToList();
                // An audiogram to choose the bandwidths from: 40 dB HL everywhere.
                settings["Manufacturer.AirConductionThresholds"] = Enumerable.Repeat(10, 11).ToList();
                connection.Execute("UPDATE PARAMETER_SET SET DATA = ? WHERE ID = ?", setSerializer.SerializeToBytes(settings), 11);
            }

            // The aid's 10 kHz bandwidth reads the "10KSpeech" spectra.
            var data = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(typeof(IFrequencyTranslationModelingService).Assembly.Location), "FrequencyTranslationModeling", "Data"));
            // A header row of frequencies 1000, 4000 and 8000 and a row of levels 60, 55 and 50;
            // the assertion expects exactly these levels back.
            File.WriteAllLines(Path.Combine(data.FullName, "10KSpeech.csv"), new[] { "1000,4000,8000", "60,55,50" });
            // The modeled spectrum file holds a single comma-separated row.
            File.WriteAllLines(Path.Combine(data.FullName, "10KSpeechModeled.csv"), new[] { "2000,2,3000,0,60,58,40" });
            try
            {
                // The PC discovery mechanism supplies the features and virtual-fitting services
                // that the aid is composed from.
                var factory = product.CreateFactory(new PCVirtualFittingServiceDiscoveryMechanism());
                // The key uses the renumbered configuration, so the aid is built from the edited
                // rows, and its initial values come from the product's parameter-set repository.
                var aid = factory.CreateVirtualHearingAid(new MarketedHearingAidConfigurationKey(1, 1, ConfigurationId, CrosDeviceType.None, Side.Left, "Standard"),
                    new ParameterSetManagerInitialParameterValueProvider(factory.DataAccess.GetRepository<IParameterSetProvider>()),
                    PiccoloAidProduct.Limits, PatientData.DefaultPatientData, new TargetPreferences(0, 0), PiccoloAidProduct.Lamarr);

                var speech = aid.GetComponent<IFrequencyTranslationModelingService>().GetHighFrequencySpeechInputSpectrum();
                Assert.Equal(new[] { 60d, 55, 50 }, speech.Levels);
            }
            finally
            {
                // The data folder is deleted recursively, and in finally, so the spectrum files
                // never outlive the test.
                data.Delete(true);
            }
        }
    }
}
