/*
 * Checks how accessory pairing, the accessories screen's feature and aid-to-aid pairing are wired
 * up for the Piccolo product. AidWithPairableAccessories rewrites the product's SQLite data in
 * place and only then builds anything. It moves every configuration-keyed row to its own
 * configuration number, swaps in an accessories feature made of parameter holders, and gives those
 * parameters starting values. It then creates a virtual aid, serializes it and builds the
 * controller from those bytes, so the fitting services are discovered the same way as for a loaded
 * session. The remaining tests check component factories through proxy interfaces, and the
 * equality of bonded devices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PRINOZO.App.HearingAid.PC;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.OppositeSidePairing;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.AccessoryPairingManager;
using PRINOZO.Fitting.Services.LEAudioDevice;
using PRINOZO.Fitting.Services.LEAudioDevice.Implementation;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Tests.Features;
using ProFit.Tests.SessionSerialization;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.AccessoryPairing
{
    /// <summary>
    /// The Piccolo product with an accessories feature whose paired-accessory records make the Piccolo sub-feature, its
    /// controller made by the controller factory with 020's discovery of features and fitting services.
    /// </summary>
    public class AccessoryPairingTests
    {
        /// <summary>The configuration's own number here: the program caches product data per configuration for the process.</summary>
        private const int ConfigurationId = PiccoloAidProduct.ConfigurationId + 20;

        /// <summary>
        /// Builds a position map with one int parameter and a single position whose only parameter
        /// value is the position itself; for example, Holder("X", "#PairedAccessory", "1") yields
        /// position "1" holding value "1".
        /// </summary>
        private static (string, PositionMapData) Holder(string name, string parameter, string value = "0") => (name, new PositionMapData
        {
            ParameterDefinitions = new List<PositionMapDataParameter> { new PositionMapDataParameter { ParameterName = parameter, ParameterType = "int" } },
            Values = new List<PositionMapDataValue> { new PositionMapDataValue { Position = value, ParameterValues = new List<string> { value } } },
        });

        /// <summary>The Lamarr aid of the product with pairable accessories, and its controller.</summary>
        private static (IVirtualHearingAid Aid, IHearingAidController Controller) AidWithPairableAccessories(PiccoloAidProduct product)
        {
            var productData = Path.Combine(product.CommonDataPath.GetCommonDataPath(), "ZenrovioProductData");
            // Each database in the product data folder is visited, because any of them may key
            // rows by configuration number.
            foreach (var database in Directory.GetFiles(productData, "*.db"))
            {
                using var connection = new SQLite.SQLiteConnection(database);
                // Tables are chosen by whether their schema text mentions the configuration
                // column, and the table name is put into the next statement as text because SQL
                // cannot bind identifiers as parameters.
                foreach (var table in connection.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = ? AND sql LIKE ?", "table", "%AID_STORAGE_HEARING_AID_CONFIGURATION_ID%"))
                {
                    // Only rows still under the product's own configuration number move, so the
                    // aid created below reads its data under a number that no earlier product load
                    // in the process has cached.
                    connection.Execute($"UPDATE {table} SET AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ? WHERE AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?", ConfigurationId, PiccoloAidProduct.ConfigurationId);
                }
            }

            using (var connection = new SQLite.SQLiteConnection(Path.Combine(productData, "OrionMelverexExport.db")))
            {
                var featureSerializer = new GpbSerializer<IDictionary<string, FeatureData>>();
                // Feature row 50 deserializes to a dictionary of feature name to feature data; the
                // accessories entry is replaced or added under its key, and the whole dictionary
                // is written back at the end of this block.
                var features = featureSerializer.DeserializeFromBytes(connection.ExecuteScalar<byte[]>("SELECT DATA FROM FEATURE_DATA WHERE ID = ?", 50));
                // One accessory slot (PairedAccessory1) and the paired device list of one entry.
                features["Accessories"] = new FeatureData
                {
                    Capabilities = new Dictionary<string, string>(),
                    AdjustmentDataDictionary = new[]
                    {
                        ("FavoriteButtonAction", FeatureWiring.PositionMapDataFor("Manufacturer.FavoriteButtonAction", "int", ("Home", "0"))),
                        Holder("PrivateAccessoryAssociationDatabaseParameterHolder", "#PairedAccessory", "1"),
                        Holder("PrivatePairedDeviceTypesParameterHolder", "#PairedDeviceList", "1"),
                        Holder("PrivatePairedDeviceType", "#DeviceType"),
                        Holder("PrivateAccessoryAssociationAccessAddressParameterHolder", "#AccessAddress"),
                        Holder("PrivateAccessoryAssociationBdAddressParameterHolder", "#BdAddress"),
                        Holder("PrivateAccessoryAssociationCodecIdParameterHolder", "#CodecId"),
                        Holder("PrivateAccessoryAssociationProductId", "#ProductId"),
                        Holder("PrivateAccessoryAssociationTransportVersionParameterHolder", "#TransportVersion"),
                        Holder("PrivateAccessoryAssociationChannelInfoParameterHolder", "#ChannelInfo"),
                        Holder("PrivateAccessoryAssociationDeviceIndexParameterHolder", "#DeviceIndex"),
                    }.ToDictionary(a => a.Item1, a => new AdjustmentData { Name = a.Item1, PositionMapData = a.Item2 }),
                };
                connection.Execute("UPDATE FEATURE_DATA SET DATA = ? WHERE ID = ?", featureSerializer.SerializeToBytes(features), 50);
            }

            using (var connection = new SQLite.SQLiteConnection(Path.Combine(productData, "ParameterValuesMelverexExport.db")))
            {
                var setSerializer = new GpbSerializer<AnchoredInstrumentValues>();
                var settings = setSerializer.DeserializeFromBytes(connection.ExecuteScalar<byte[]>("SELECT DATA FROM PARAMETER_SET WHERE ID = ?", 11));
                // Fields held as lists get a one-element list.
                foreach (var field in new[] { "AccessAddress", "BdAddress", "ChannelInfo", "ProductId" })
                {
                    settings["PairedAccessory1." + field] = new List<int> { 0 };
                }

                // The chained assignment gives all three scalar fields the same value 0.
                settings["PairedAccessory1.CodecId"] = settings["PairedAccessory1.TransportVersion"] = settings["PairedAccessory1.DeviceIndex"] = 0;
                // One "None" entry keeps the device type list the same length as the paired device
                // list holder's position "1".
                settings["PairedDeviceList.DeviceType"] = new List<string> { "None" };
                settings["Manufacturer.FavoriteButtonAction"] = 0;
                connection.Execute("UPDATE PARAMETER_SET SET DATA = ? WHERE ID = ?", setSerializer.SerializeToBytes(settings), 11);
            }

            // The factory is created only after every edit above, so whatever product data it
            // loads already holds them.
            var factory = product.CreateFactory(new PCVirtualFittingServiceDiscoveryMechanism());
            // The key uses the re-keyed configuration number, so the aid is built from the edited
            // rows.
            var aid = factory.CreateVirtualHearingAid(new MarketedHearingAidConfigurationKey(1, 1, ConfigurationId, CrosDeviceType.None, Side.Left, "Standard"),
                new ParameterSetManagerInitialParameterValueProvider(factory.DataAccess.GetRepository<IParameterSetProvider>()),
                PiccoloAidProduct.Limits, PatientData.DefaultPatientData, new TargetPreferences(0, 0), PiccoloAidProduct.Lamarr);
            var serializer = VirtualHearingAidSerializer.CreateSerializer(new XmlSerializationStrategy(), factory, PiccoloAidProduct.Limits,
                PatientData.DefaultPatientData, new TargetPreferences(0, 0));
            // The controller is built from the aid's serialized bytes, and the same serializer is
            // passed as the override so both sides use one format; the PC fitting service
            // discovery is what supplies components such as the pairing service.
            var controller = HearingAidControllerFactory.Common.CreateFromSerialization(serializer.SerializeToBytes(aid), new XmlSerializationStrategy(), factory,
                PatientData.DefaultPatientData, new TargetPreferences(0, 0), product.CommonDataPath, serializerOverride: serializer,
                fittingServiceDiscoveryMechanism: new PCFittingServiceDiscoveryMechanism());
            // Aid is the instance created above; the controller was built from its bytes.
            return (aid, controller);
        }

        // Fitting: the Piccolo aid's accessories are paired through the accessory pairing service of its fitting services.
        [Fact]
        public void PiccoloAidWithPairableAccessoriesGetsThePairingService()
        {
            // The product is disposed when the test ends.
            using var product = new PiccoloAidProduct();
            Assert.NotNull(AidWithPairableAccessories(product).Controller.GetComponent<IAccessoryPairingService>());
        }

        // Fitting: the accessories screen's navigation asks the model for the accessories feature (the classic one before
        // the LE audio one), which the model answers for the Lamarr aid's accessories.
        [Fact]
        public void TheModelAnswersTheAccessoriesScreensFeatureForTheLamarrAid()
        {
            using var product = new PiccoloAidProduct();
            var instrument = Answers.Create<IFittingInstrument>(("get_VirtualHearingAid", _ => AidWithPairableAccessories(product).Aid));

            // The classic accessories feature is answered, and the LE audio one is not.
            Assert.True(FittingModel.InstrumentSupportsFeature(instrument, FittingFeatures.ControlAccessory));
            Assert.False(FittingModel.InstrumentSupportsFeature(instrument, FittingFeatures.ControlAccessoryControlDevice));
        }

        /// <summary>A Piccolo protocol over a connection: each interface member answers another such stand-in.</summary>
        public class ProtocolOver : DispatchProxy
        {
            private object _connection;

            public static object Create(Type type, object connection)
            {
                var proxy = DispatchProxy.Create(type, typeof(ProtocolOver));
                ((ProtocolOver)proxy)._connection = connection;
                return proxy;
            }

            /// <summary>
            /// GetComponent returns the connection whatever type is asked for; any other member
            /// returning an interface gets a new proxy over the same connection, so chains of calls
            /// reach the connection at any depth; everything else returns null.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IComponentContainer.GetComponent) ? _connection
                : targetMethod.ReturnType.IsInterface ? Create(targetMethod.ReturnType, _connection) : null;
        }

        // Connecting aids: aid-to-aid pairing: the program's discovery of the firmware control's factories makes the opposite-side
        // pairing service for a Piccolo aid connected over BLE whose parameters hold the opposite side's serial number; a
        // wired aid has none.
        [Fact]
        public void ABleConnectedPiccoloAidGetsTheOppositeSidePairingService()
        {
            // The availability provider answers true to every Contains call, so every parameter,
            // including the opposite side's serial number, counts as present.
            IDeviceContext Context(IDeviceConnection connection) => Answers.Create<IDeviceContext>(
                ("get_FirmwareProtocol", _ => ProtocolOver.Create(typeof(IPiccoloProtocol), connection)),
                ("get_AvailableParameters", _ => Answers.Create<IParameterAvailabilityProvider>(("Contains", _ => true))));
            // Single fails the test unless exactly one discovered device factory makes the
            // opposite-side pairing service; the discovery callback is ignored.
            var factory = ComponentDiscoveryMechanism<DeviceComponentFactory, IDeviceContext>.Default.AvailableComponents((_, _) => { })
                .Single(f => f.ComponentType == typeof(IOppositeSidePairingService));

            var ble = Context(Answers.Create<IBleDeviceConnection>());
            Assert.True(factory.IsComponentSupportedFor(ble));
            Assert.IsAssignableFrom<IOppositeSidePairingService>(factory.CreateComponent(ble));
            // A plain device connection, not a BLE one, stands for the wired aid.
            Assert.False(factory.IsComponentSupportedFor(Context(Answers.Create<IDeviceConnection>())));
        }

        // Connecting aids: the aid's bonded-device list names the same phone at two list positions; as equal devices they count once.
        [Fact]
        public void TheSameBondedDeviceAtTwoListPositionsCountsOnce()
        {
            // The two devices differ only in their last argument, the list position; HashSet uses
            // Equals and GetHashCode, so a single entry shows that the position is left out of
            // equality.
            var devices = new HashSet<BondedDevice> { new BondedDevice(BondedDeviceCategory.Ios, 7, 0), new BondedDevice(BondedDeviceCategory.Ios, 7, 1) };

            Assert.Single(devices);
        }
    }
}
