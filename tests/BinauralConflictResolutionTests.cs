/*
 * Builds two Piccolo aids on an edited copy of the product data. It checks that a preset
 * environment set differently on the two sides is listed as one memory conflict and is copied from
 * the chosen side. AddRightAidAndSecondPreset rewrites the SQLite product databases first: it
 * moves the product to its own configuration number and adds a second preset and a right-side
 * parameter set. The factory and controllers are made after that edit. Controller round-trips each
 * aid through XML serialization, and the binaural connector then links the pair. A second test
 * checks the automatic resolver of the speech-in-noise switch on aids built from tables of member
 * names and values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using PRINOZO.App.HearingAid.PC;
using PRINOZO.Fitting.Binaural.HearingAid;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using ProFit.Tests.Features;
using ProFit.Tests.SessionSerialization;
using Xunit;

namespace ProFit.Tests.BinauralConflictResolution
{
    /// <summary>
    /// The left and right controllers of one Piccolo product as the factory family makes them with 020's discovery of
    /// features, virtual-fitting and fitting services, joined by <see cref="BinauralHearingAidConnector"/> as the fitting
    /// model joins them, and their aids' conflicts listed and resolved by the manager the start of a binaural fitting makes.
    /// </summary>
    public class BinauralConflictResolutionTests
    {
        /// <summary>
        /// The configuration's own number here: the program caches product data per configuration for the whole process,
        /// and the other tests' Piccolo product has one preset.
        /// </summary>
        private const int ConfigurationId = PiccoloAidProduct.ConfigurationId + 1;

        /// <summary>
        /// The two keys differ only in side and both use the configuration number that
        /// AddRightAidAndSecondPreset moves the product data to.
        /// </summary>
        private static readonly IMarketedHearingAidConfigurationKey LeftKey =
            new MarketedHearingAidConfigurationKey(1, 1, ConfigurationId, CrosDeviceType.None, Side.Left, "Standard");

        private static readonly IMarketedHearingAidConfigurationKey RightKey =
            new MarketedHearingAidConfigurationKey(1, 1, ConfigurationId, CrosDeviceType.None, Side.Right, "Standard");

        /// <summary>
        /// Puts the product under this test's configuration number and adds to it a second fitting preset (Normal or Restaurant on it, its factory settings those of the first) and
        /// the right aid's factory settings: the left's with the right side and its own environment of preset 1.
        /// </summary>
        private static void AddRightAidAndSecondPreset(ICommonDataPath commonDataPath, int leftEnvironment, int rightEnvironment)
        {
            // The product databases live in this folder under the common data path, and every .db
            // file in it is edited in place.
            var productData = Path.Combine(commonDataPath.GetCommonDataPath(), "ZenrovioProductData");
            foreach (var database in Directory.GetFiles(productData, "*.db"))
            {
                using var connection = new SQLite.SQLiteConnection(database);
                // Looks in sqlite_master for every table whose CREATE statement mentions the
                // configuration ID column, so all tables that carry it are moved together; the
                // LIKE pattern matches the column name anywhere in the statement text.
                foreach (var table in connection.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = ? AND sql LIKE ?", "table", "%AID_STORAGE_HEARING_AID_CONFIGURATION_ID%"))
                {
                    // A table name cannot be bound as a parameter, so it is put into the text
                    // while both ID values stay bound; rows of other configurations keep their ID.
                    connection.Execute($"UPDATE {table} SET AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ? WHERE AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?", ConfigurationId, PiccoloAidProduct.ConfigurationId);
                }
            }

            using (var connection = new SQLite.SQLiteConnection(Path.Combine(productData, "OrionMelverexExport.db")))
            {
                // Adds the preset capability, parameter-set key and right-side configuration rows;
                // the same key and right-side configuration rows go into the parameter values
                // database below, so both databases describe the right aid alike.
                connection.Execute("INSERT INTO PRESET_CAPABILITY_ASSIGNMENT VALUES (?, ?, ?)", 7, 1, 1);
                connection.Execute("INSERT INTO PARAMETER_SET_KEYS VALUES (?, ?)", 9, "10,2");
                connection.Execute("INSERT INTO DYNAMIC_HEARING_AID_CONFIGURATION VALUES (?, ?, ?, ?, ?, ?)", 7, 6, 9, (int)Side.Right, 1, 0);
                var featureSerializer = new GpbSerializer<IDictionary<string, FeatureData>>();
                // Feature data row 50 holds a serialized dictionary of feature name to
                // FeatureData; it is read, edited and written back to the same row.
                var features = featureSerializer.DeserializeFromBytes(connection.ExecuteScalar<byte[]>("SELECT DATA FROM FEATURE_DATA WHERE ID = ?", 50));
                // Maps the Environment adjustment to the per-preset parameter
                // Manufacturer.MemoryEnvironments, so that value 0 shows as Normal and 1 as
                // Restaurant; the int environments passed to this method are read through this
                // map.
                features["Environments"].AdjustmentDataDictionary["Environment"].PositionMapData = FeatureWiring.PositionMapDataFor(
                    "Manufacturer.MemoryEnvironments", "int", ApplicablePreset.OneElementPerPreset, null, ("Normal", "0"), ("Restaurant", "1"));
                connection.Execute("UPDATE FEATURE_DATA SET DATA = ? WHERE ID = ?", featureSerializer.SerializeToBytes(features), 50);
            }

            using (var connection = new SQLite.SQLiteConnection(Path.Combine(productData, "ParameterValuesMelverexExport.db")))
            {
                connection.Execute("INSERT INTO PARAMETER_SET_KEYS VALUES (?, ?)", 9, "10,2");
                connection.Execute("INSERT INTO DYNAMIC_HEARING_AID_CONFIGURATION VALUES (?, ?, ?, ?, ?, ?)", 7, 6, 9, (int)Side.Right, 1, 0);
                var setSerializer = new GpbSerializer<AnchoredInstrumentValues>();
                // Parameter set 11 holds the left aid's factory values; this one dictionary is
                // written first as the left set and then, changed, as the new right set.
                var left = setSerializer.DeserializeFromBytes(connection.ExecuteScalar<byte[]>("SELECT DATA FROM PARAMETER_SET WHERE ID = ?", 11));
                // ToList takes a snapshot because the loop adds keys to the dictionary it reads,
                // which would otherwise break the enumeration; each Memory1 value is copied under
                // its Memory2 name, so the second preset starts equal to the first.
                foreach (var value in left.Where(value => value.Key.Context == "Memory1").ToList())
                {
                    left[value.Key.Replace("Memory1.", "Memory2.")] = value.Value;
                }
                // Marks memory index 1 enabled alongside the copied Memory2 values.
                left["MemoryEnable[1]"] = true;
                // Only the second preset's environment differs between the sides; with the
                // arguments 1 and 0 the left gets Restaurant and the right gets Normal through the
                // position map above.
                left["Manufacturer.MemoryEnvironments.1"] = leftEnvironment;
                // The left set is serialized here, before Side and the environment change for the
                // right copy, since both sets come from the same dictionary.
                connection.Execute("UPDATE PARAMETER_SET SET DATA = ? WHERE ID = ?", setSerializer.SerializeToBytes(left), 11);
                // Side 1 marks this copy as the right aid's set.
                left["Side"] = 1;
                left["Manufacturer.MemoryEnvironments.1"] = rightEnvironment;
                // Inserts set 12 with the right aid's values and copies the use case, firmware
                // range and tag columns from set 11, so the two rows differ only in their data.
                connection.Execute("INSERT INTO PARAMETER_SET SELECT ?, PARAMETER_SET_USE_CASE_ID, MIN_FIRMWARE_CONFIGURATION_BIG_INT, MAX_FIRMWARE_CONFIGURATION_BIG_INT, TAG, ? FROM PARAMETER_SET WHERE ID = ?",
                    12, setSerializer.SerializeToBytes(left), 11);
            }
        }

        /// <summary>
        /// The side's controller as a saved fitting opens: its aid, new from the factory settings, saved and made again by
        /// the controller factory with 020's fitting services.
        /// </summary>
        private static IHearingAidController Controller(PiccoloAidProduct product, VirtualHearingAidFactory factory, IMarketedHearingAidConfigurationKey key)
        {
            // Makes the aid from factory settings, taking initial values from the product's
            // parameter sets through the factory's repository, with the product's limits and the
            // default patient.
            var aid = factory.CreateVirtualHearingAid(key, new ParameterSetManagerInitialParameterValueProvider(factory.DataAccess.GetRepository<IParameterSetProvider>()),
                PiccoloAidProduct.Limits, PatientData.DefaultPatientData, new TargetPreferences(0, 0), PiccoloAidProduct.Lamarr);
            var serializer = VirtualHearingAidSerializer.CreateSerializer(new XmlSerializationStrategy(), factory, PiccoloAidProduct.Limits,
                PatientData.DefaultPatientData, new TargetPreferences(0, 0));
            // The controller is built from the serialized bytes, with the same serializer passed
            // as override, so it holds the aid as a saved session loads it, with fitting services
            // found by the PC discovery mechanism.
            return HearingAidControllerFactory.Common.CreateFromSerialization(serializer.SerializeToBytes(aid), new XmlSerializationStrategy(), factory,
                PatientData.DefaultPatientData, new TargetPreferences(0, 0), product.CommonDataPath, serializerOverride: serializer,
                fittingServiceDiscoveryMechanism: new PCFittingServiceDiscoveryMechanism());
        }

        /// <summary>
        /// Reads the Environment position of the given preset from the aid's environments feature;
        /// index 1 is the preset the database edit adds.
        /// </summary>
        private static EnvironmentName EnvironmentOf(IVirtualHearingAid aid, int presetIndex) =>
            aid.GetComponent<IEnvironmentsFeature>().FeaturePresets[presetIndex].Environment.Position;

        [Fact]
        public void DifferingPresetEnvironmentIsListedAsAMemoryConflictAndResolvedFromTheChosenSide()
        {
            using var product = new PiccoloAidProduct();
            // Left preset 1 gets environment 1 (Restaurant) and the right gets 0 (Normal).
            AddRightAidAndSecondPreset(product.CommonDataPath, 1, 0);
            // The factory is made only after the database edit, so it reads the moved
            // configuration and the added right aid.
            var factory = product.CreateFactory(new PCVirtualFittingServiceDiscoveryMechanism());
            var leftController = Controller(product, factory, LeftKey);
            var rightController = Controller(product, factory, RightKey);
            // Links the two controllers' binaural references as the fitting model does; the
            // manager below works on the linked aids.
            BinauralHearingAidConnector.ConnectAllBinauralReferences(leftController, rightController);
            var left = leftController.VirtualHearingAid;
            var right = rightController.VirtualHearingAid;
            var manager = new BinauralConflictManager(left, right);

            // Exactly one conflict is expected: both sides and both memories come from set 11, and
            // apart from Side only preset 1's environment differs.
            var conflict = Assert.Single(manager.GetConflicts());
            Assert.Equal(AdjustmentName.EnvironmentName, conflict.AdjustmentName);
            Assert.Equal(PairingConflictCategory.Memories, conflict.PairingConflictCategory);
            Assert.Equal(1, conflict.PresetIndex);
            Assert.Equal("Restaurant", conflict.GetValueBySide(Side.Left));

            // Resolving from the left copies the left value to the right, so afterwards both read
            // Restaurant and no conflict remains.
            manager.ResolveConflicts(Side.Left);

            Assert.Equal(EnvironmentName.Restaurant, EnvironmentOf(right, 1));
            Assert.Equal(EnvironmentName.Restaurant, EnvironmentOf(left, 1));
            Assert.Empty(manager.GetConflicts());
        }

        /// <summary>
        /// Two aids of one tier with binaural speech-in-noise reduction but neither frequency translation nor a
        /// reduction level: the automatic resolution turns the switch on for both when one has it on.
        /// </summary>
        [Fact]
        public void AidsWithoutFrequencyTranslationOrReductionLevelGetTheirBinauralReductionSwitchedOnTogether()
        {
            // Builds a T whose named members each return the fixed value given, whatever the
            // arguments. Getters are named get_Name, and the generic GetComponent is named by its
            // written form.
            static T Of<T>(params (string Member, object Value)[] values) =>
                FittingServices.FittingServicesTests.Answers.Create<T>(values.Select(v => (v.Member, (Func<object[], object>)(_ => v.Value))).ToArray());
            // Each aid is high-end with one product preset, and every preset of its classification
            // feature, whatever the index, exposes the given binaural reduction adjustment.
            static IVirtualHearingAid Aid(IAdjustment<bool> binauralReduction) => Of<IVirtualHearingAid>(
                ("get_HearingAidConfiguration", Of<IHearingAidConfiguration>(("get_Tier", Tier.HighEnd))),
                ("get_PresetConfiguration", Of<IPresetConfiguration>(("get_ProductPresets", new[] { 0 }))),
                ($"GetComponent<{nameof(IAdvancedEnvironmentClassificationFeature)}>", Of<IAdvancedEnvironmentClassificationFeature>(("get_FeaturePresets",
                    Of<IFeaturePresetCollection<IAdvancedEnvironmentClassificationFeaturePreset>>(("get_Item", Of<IAdvancedEnvironmentClassificationFeaturePreset>(
                        ("get_" + nameof(IAdvancedEnvironmentClassificationFeaturePreset.IsBinauralSpeechInNoiseGainReductionEnabled), binauralReduction))))))));
            // The left switch is on and the right is off, both enabled, so the two sides disagree.
            var left = Of<IAdjustment<bool>>(("get_Position", true), ("get_Enabled", true));
            var right = Of<IAdjustment<bool>>(("get_Position", false), ("get_Enabled", true));

            // The resolver reaches the aids through the manager; ResolveAutomatically gets null
            // and is expected to turn the switch on for both sides.
            new AdvancedEnvironmentClassificationConflictResolver(new BinauralConflictManager(Aid(left), Aid(right))).ResolveAutomatically(null);

            Assert.True(left.Position);
            Assert.True(right.Position);
        }
    }
}
