using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWireless;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2;
using PRINOZO.FCP.Programmers.BLE.ZenvaTec;
using PRINOZO.FCP.Programmers.UserInterface;
using PRINOZO.FCP.Programmers.BLE.Remote.Device;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories;
using PRINOZO.FCP.Programmers.BLE.Remote.Programmer;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using Xunit;
using Nibelung2.CPD;
using Nibelung2.CPD.Exceptions;
using Address = Nibelung2.Domain.Address;
using AddressType = Nibelung2.Domain.AddressType;
using Nlw2DeviceIdentity = Nibelung2.CPD.Device.DeviceIdentity;
using Zenrovio.DALNOREN.NordicBLE.IoC;

namespace ProFit.Tests.BleProgrammers
{
    public class BleProgrammersTests
    {
        /// <summary>
        /// Connecting aids (detect a BLE programmer): the Nordic DAL's own default wiring enumerates the USB
        /// devices present (here a sysfs tree the device stand-in reads) and keeps only the Nordic
        /// dongle's vendor and product.
        /// </summary>
        [Fact]
        public void NordicDongleIsDetectedAmongThePresentUsbDevices()
        {
            var root = Path.Combine(Path.GetTempPath(), "profit-usb-" + Guid.NewGuid().ToString("N"));
            AddUsbDevice(root, "1-1", "cafe", "4010", "D0N6LE01");
            AddUsbDevice(root, "1-2", "0403", "6001", "FTDI0001");
            Environment.SetEnvironmentVariable("PROFIT_USB_SYSFS", root);
            try
            {
                var dongles = NordicBLEInstanceProvider.DongleEnumerator.EnumerateDongles().Result;

                var dongle = Assert.Single(dongles);
                Assert.Contains("vid_cafe&pid_4010#D0N6LE01", dongle.Label);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROFIT_USB_SYSFS", null);
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Connecting aids through the Nordic programmer's detector: a dongle that is present but can't be
        /// opened to read its serial number and firmware is skipped, not reported as a programmer.
        /// </summary>
        [Fact]
        public async Task NordicDetectorSkipsADongleThatCannotBeOpened()
        {
            var root = Path.Combine(Path.GetTempPath(), "profit-usb-" + Guid.NewGuid().ToString("N"));
            AddUsbDevice(root, "1-1", "cafe", "4010", "D0N6LE02");
            Environment.SetEnvironmentVariable("PROFIT_USB_SYSFS", root);
            try
            {
                var found = await new PRINOZO.FCP.Programmers.BLE.Nordic.NordicProgrammerDetector()
                    .DiscoverHardwareProgrammersAsync(Logger.Common().BindCategory("test"), null);

                Assert.Empty(found);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROFIT_USB_SYSFS", null);
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// A bonded hearing aid advertises under resolvable private addresses: the programmer's
        /// identity store finds its identity from such an address made with its key, and not from
        /// one made with another key.
        /// </summary>
        [Fact]
        public void IdentityStoreResolvesPrivateAddressesOfItsKeysOnly()
        {
            var irk = Enumerable.Range(1, 16).Select(b => (byte)b).ToArray();
            var otherIrk = Enumerable.Range(100, 16).Select(b => (byte)b).ToArray();
            var identityAddress = new DeviceAddress(new byte[] { 0x00, 0x1B, 0xDC, 0x01, 0x02, 0x03 });
            var identity = new BleDeviceIdentity(identityAddress, new IdentityResolvingKeyCollection(irk), null);
            var store = new BleProgrammerIdentityDictionary();
            store.AddOrUpdateKnownValidDeviceIdentity(identity);

            Assert.True(store.TryGetValue(ResolvablePrivateAddress(irk, 0x45, 0x67, 0x89), true, out var found));
            Assert.Equal(identityAddress, found.IdentityAddress);
            Assert.False(store.TryGetValue(ResolvablePrivateAddress(otherIrk, 0x45, 0x67, 0x89), true, out _));
        }

        /// <summary>
        /// Connecting aids over a NOAHlink Wireless 2: its transceiver factory finds the programmer plugged in
        /// and opens it; the programmer takes the static random address and the identity resolving
        /// key it derives from its serial number (SHA-256, the key folded to 16 bytes), and reports
        /// them as its own identity.
        /// </summary>
        [Fact]
        public async Task NoahlinkWireless2ProgrammerIsFoundAndOpensWithTheIdentityOfItsSerialNumber()
        {
            await using var connection = await OpenNoahlinkWireless2Async("NLW2-TEST-1");

            var hash = SHA256.HashData(System.Text.Encoding.ASCII.GetBytes("NLW2-TEST-1"));
            var address = hash.Take(6).ToArray();
            address[0] |= 0xC0;
            var irk = Enumerable.Range(0, 16).Select(i => (byte)(hash[i] ^ hash[i + 16])).ToArray();
            Assert.True(connection.TryGetProgrammerBleDeviceIdentity(out var identity));
            Assert.Equal(new DeviceAddress(address), identity.IdentityAddress);
            Assert.Equal(irk, identity.IdentityResolvingKey.ToArray());
        }

        /// <summary>
        /// Unplugging the programmer closes it.
        /// </summary>
        [Fact]
        public async Task UnpluggedNoahlinkWireless2ProgrammerIsClosed()
        {
            await using var connection = await OpenNoahlinkWireless2Async("NLW2-TEST-2");

            UsbPort.Unplug("NLW2-TEST-2");

            Assert.False(connection.Programmer.IsOpen);
        }

        /// <summary>
        /// A hearing aid that does not answer: the connection attempt fails with the programmer's
        /// error, and no connection is kept for its address, so the next attempt is made again.
        /// </summary>
        [Fact]
        public async Task NoahlinkWireless2ConnectionToAnAbsentHearingAidFailsAndIsNotKept()
        {
            await using var connection = await OpenNoahlinkWireless2Async("NLW2-TEST-3");
            var aid = new DeviceAddress(new byte[] { 0x00, 0x1B, 0xDC, 0x0A, 0x0B, 0x0C });

            await Assert.ThrowsAsync<ConnectException>(() => connection.ConnectToBleDeviceAsync(aid, true));
            await Assert.ThrowsAsync<ConnectException>(() => connection.ConnectToBleDeviceAsync(aid, true));
        }

        /// <summary>
        /// Connecting aids, searching for hearing aids through a NOAHlink Wireless 2 with none in range: the
        /// search ends with no devices, and its LEDs go back to idle without failing the search.
        /// </summary>
        [Fact]
        public async Task NoahlinkWireless2SearchWithNoHearingAidInRangeFindsNone()
        {
            await using var connection = await OpenNoahlinkWireless2Async("NLW2-TEST-5");

            var found = await connection.DiscoverDevicesAsync(discoveryDuration: TimeSpan.FromMilliseconds(200));

            Assert.Empty(found);
        }

        /// <summary>
        /// The LEDs of a NOAHlink Wireless 2 follow the programmer UI states that its connections
        /// report through the program's user interface component: connected shows green, an error red.
        /// </summary>
        [Fact]
        public async Task NoahlinkWireless2LedsShowConnectedAndErrorStates()
        {
            await using var connection = await OpenNoahlinkWireless2Async("NLW2-TEST-6");
            var ui = connection.GetComponent<IProgrammerUserInterface>();

            await ui.UpdateUserInterfaceStateAsync(ProgrammerUiState.Connected, ProgrammerUiState.Error, true);

            var device = (CPDevice)connection.Programmer.Instance;
            Assert.Equal(LedPattern.Green, device.LeftLed);
            Assert.Equal(LedPattern.Red, device.RightLed);
        }

        /// <summary>
        /// The states the BLE device connection reports (busy while it reaches the aid, fault when
        /// the link drops) and the end of a fitting light the LEDs rather than fail the UI update.
        /// </summary>
        [Fact]
        public async Task NoahlinkWireless2LedsShowTheStatesTheConnectionsReport()
        {
            await using var connection = await OpenNoahlinkWireless2Async("NLW2-TEST-7");
            var ui = connection.GetComponent<IProgrammerUserInterface>();
            var device = (CPDevice)connection.Programmer.Instance;

            await ui.UpdateUserInterfaceStateAsync(ProgrammerUiState.Busy, ProgrammerUiState.Fault, true);
            Assert.Equal(LedPattern.Green, device.LeftLed);
            Assert.Equal(LedPattern.Red, device.RightLed);

            await ui.ResetStateForSideAsync(Side.Right, ProgrammerUiState.TgoButtonDisabled);
            Assert.Equal(LedPattern.Off, device.RightLed);
        }

        /// <summary>
        /// Connecting aids over the ZenvaTec remote programmer: its detector always offers the one remote
        /// programmer, which has no serial number of its own.
        /// </summary>
        [Fact]
        public async Task ZenvaTecDetectorOffersTheRemoteProgrammer()
        {
            var found = await new ZenvaTecProgrammerDetector().DiscoverHardwareProgrammersAsync(Logger.Common().BindCategory("test"), null);

            var programmer = Assert.Single(found);
            Assert.Equal(ProgrammerType.ZenvaTec, programmer.ProgrammerType);
            Assert.Equal("", programmer.Serial);
        }

        /// <summary>
        /// The Windows Bluetooth adapter is a programmer only on Windows 10 1709 or later: on any
        /// other host its detector finds none, without calling the Windows Bluetooth API.
        /// </summary>
        [Fact]
        public async Task WindowsBluetoothDetectorFindsNoProgrammerOffWindows()
        {
            var detector = new PRINOZO.FCP.Programmers.BLE.WindowsBluetooth.WindowsBluetoothProgrammerDetector();

            var found = await detector.DiscoverHardwareProgrammersAsync(Logger.Common().BindCategory("test"), null);

            Assert.Empty(found);
        }

        /// <summary>
        /// A bond made by the programmer (keys most significant byte first) enters the identity
        /// store least significant byte first; an EDIV of 0 without RAND means none.
        /// </summary>
        [Fact]
        public async Task NoahlinkWireless2BondIsStoredWithItsKeysReversed()
        {
            await using var connection = await OpenNoahlinkWireless2Async("NLW2-TEST-4");
            var peer = new byte[] { 0x00, 0x1B, 0xDC, 0x01, 0x02, 0x03 };
            var irk = Enumerable.Range(1, 16).Select(b => (byte)b).ToArray();
            var ltk = Enumerable.Range(101, 16).Select(b => (byte)b).ToArray();
            var bond = Nlw2DeviceIdentity.CreateFromKnownValues(new Address(AddressType.Public, peer), 0, irk, ltk, null, null,
                null, false, true, false, true, default, default, null);

            var stored = connection.AddOrUpdateBleDeviceIdentity(bond);

            Assert.Equal(new DeviceAddress(peer), stored.IdentityAddress);
            Assert.Equal(irk.Reverse(), stored.IdentityResolvingKey.ToArray());
            Assert.Equal(ltk.Reverse(), stored.PeripheralBondKeys.LongTermKey);
            Assert.Null(stored.PeripheralBondKeys.EncryptedDiversifier);
            Assert.Equal(stored, await connection.GetDeviceIdentityByAddressAsync(new DeviceAddress(peer), true));
        }

        /// <summary>
        /// A bond held without a long-term key is written to the Nordic dongle's key store in its
        /// fixed layout, so the dongle reads back the identity and signing keys that follow.
        /// </summary>
        [Fact]
        public void NordicBondWithoutALongTermKeyKeepsItsOtherKeysOnTheWire()
        {
            var irk = Enumerable.Range(1, 16).Select(b => (byte)b).ToArray();
            var csrk = Enumerable.Range(101, 16).Select(b => (byte)b).ToArray();
            var peer = new Zenrovio.DALNOREN.NordicBLE.BLE.GAP.BLEAddr { AddrType = Zenrovio.DALNOREN.NordicBLE.Communication.AddressType.Public,
                PhysicalAddress = new System.Net.NetworkInformation.PhysicalAddress(new byte[] { 0x00, 0x1B, 0xDC, 0x01, 0x02, 0x03 }) };
            var bond = new Zenrovio.DALNOREN.NordicBLE.BLE.SMP.PeripheralSecretStore(peer, csrk, null, irk, 0x1234, 0x5678);
            var wire = new byte[bond.WireSizeInBytes];
            bond.FillToBuffer(wire);

            var read = new Zenrovio.DALNOREN.NordicBLE.BLE.SMP.PeripheralSecretStore();
            read.FillFromBuffer(wire.AsSpan());

            Assert.Null(read.LTK);
            Assert.Equal(irk, read.IRK);
            Assert.Equal(csrk, read.CSRK);
        }

        /// <summary>
        /// A characteristic whose 16-bit UUID the Nordic dongle reports in its full 128-bit form
        /// (base UUID, least significant byte first) is found in its service under the 16-bit and
        /// the 32-bit form of that UUID.
        /// </summary>
        [Fact]
        public void NordicServiceFindsACharacteristicReportedInFullUnderItsShortUuid()
        {
            var wire = new byte[] { 128, 0xFB, 0x34, 0x9B, 0x5F, 0x80, 0x00, 0x00, 0x80, 0x00, 0x10, 0x00, 0x00, 0x00, 0x2A, 0x00, 0x00 };
            var characteristic = new Zenrovio.DALNOREN.NordicBLE.BLE.GATT.GATTCharacteristic(2, 3, new Zenrovio.DALNOREN.NordicBLE.BLE.UUID(wire));
            var service = new Zenrovio.DALNOREN.NordicBLE.BLE.GATT.GATTService(1, 5, Zenrovio.DALNOREN.NordicBLE.Communication.CommonUUIDS.GAPService,
                new List<Zenrovio.DALNOREN.NordicBLE.BLE.GATT.IGATTCharacteristic> { characteristic });

            Assert.True(service.DiscoveredCharacteristics.ContainsKey(Zenrovio.DALNOREN.NordicBLE.BLE.UUID.CreateUUIDKeyManually((ushort)0x2A00)));
            Assert.True(service.DiscoveredCharacteristics.ContainsKey(Zenrovio.DALNOREN.NordicBLE.BLE.UUID.CreateUUIDKeyManually((uint)0x2A00)));
        }

        /// <summary>
        /// A Nordic characteristic written to its wire form puts its UUID after the handles, the
        /// property byte and three skipped bytes, at byte 8, where reading takes it from.
        /// </summary>
        [Fact]
        public void NordicCharacteristicWritesItsUuidWhereReadingTakesIt()
        {
            var uuid = Zenrovio.DALNOREN.NordicBLE.Communication.CommonUUIDS.CCCDType;
            var characteristic = new Zenrovio.DALNOREN.NordicBLE.BLE.GATT.GATTCharacteristic(2, 3, uuid, 0x10);
            var wire = new byte[characteristic.WireSizeInBytes];
            characteristic.FillToBuffer(wire);
            var uuidWire = new byte[20];
            var length = uuid.FillToBuffer(uuidWire);

            Assert.Equal(uuidWire.Take(length), wire.Skip(8).Take(length));
        }

        /// <summary>
        /// A supervision timeout below 500 ms is raised to what the raised interval and the latency
        /// need, not only to 500 ms.
        /// </summary>
        [Fact]
        public void NoahlinkWirelessSettingsRaiseAShortTimeoutToWhatTheLatencyNeeds()
        {
            var settings = new BleConnectionParameters(7.5, 499, 32).GetNoahlinkWirelessFriendlyConnectionSettings();

            Assert.Equal(670, settings.SupervisionTimeout);
        }

        /// <summary>Plugs a programmer in and opens it through the program's transceiver factory.</summary>
        private static async Task<NoahlinkWireless2ProgrammerConnection> OpenNoahlinkWireless2Async(string serial)
        {
            UsbPort.Plug(serial, new Version(1, 2, 3));
            var factory = new NoahlinkWireless2TransceiverFactory();
            var info = Assert.Single(await factory.GetConnectedTransceiversAsync(), i => i.SerialNumber == serial);
            return (NoahlinkWireless2ProgrammerConnection)await factory.CreateAsync(info);
        }

        private static void AddUsbDevice(string root, string name, string vendor, string product, string serial)
        {
            var dir = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            File.WriteAllText(Path.Combine(dir, "idVendor"), vendor + "\n");
            File.WriteAllText(Path.Combine(dir, "idProduct"), product + "\n");
            File.WriteAllText(Path.Combine(dir, "serial"), serial + "\n");
        }

        /// <summary>prand (top bits 01) followed by the 24-bit hash ah(irk, prand).</summary>
        private static DeviceAddress ResolvablePrivateAddress(byte[] irk, byte p0, byte p1, byte p2)
        {
            var prand = new byte[] { (byte)((p0 & 0x3F) | 0x40), p1, p2 };
            using var aes = Aes.Create();
            aes.Key = irk;
            var block = new byte[16];
            prand.CopyTo(block, 13);
            var hash = aes.EncryptEcb(block, PaddingMode.None).Skip(13).ToArray();
            return new DeviceAddress(prand.Concat(hash).ToArray());
        }

        private static readonly Uuid HearingAidService = Uuid.ParseFromHexString("896c9518-d4ea-11e1-af45-58b035fea743");
        private static readonly Uuid VersionCharacteristic = Uuid.ParseFromHexString("43a7fe35-b058-4baf-e111-ead4b6976c89");

        /// <summary>
        /// Connecting aids over a remote BLE programmer: the connection, made as the remote programmer makes
        /// it (a logger, the default commands, serializer and device factory) and opened on the
        /// session, detects the hearing aid the remote side reports, opens it and reads one of its
        /// characteristics through the session.
        /// </summary>
        [Fact]
        public async Task RemoteProgrammerDetectsTheReportedHearingAidAndReadsItsCharacteristic()
        {
            var remote = new RemoteSide(VersionCharacteristic, new byte[] { 1, 2, 3 });
            using var connection = new RemoteProgrammerConnection(Logger.Common().BindCategory("RemoteTest"), null, null, null);
            connection.Open(remote);

            var device = Assert.Single(await connection.DiscoverDevicesAsync());
            Assert.Equal(WiredAddresses.LeftChannel, device.DeviceAddress);

            var link = await ((IRemoteProgrammableDevice)device).OpenAsync();
            var value = await link.ReadFromCharacteristicAsync(HearingAidService, VersionCharacteristic);

            Assert.Equal(new byte[] { 1, 2, 3 }, value);
            Assert.Equal(MessageSide.Left, remote.Requests.Last().Side);
        }

        /// <summary>
        /// A reply that carries an error is no device list: discovery reports no hearing aid rather
        /// than failing.
        /// </summary>
        [Fact]
        public async Task RemoteProgrammerReportsNoHearingAidWhenTheRemoteSideAnswersWithAnError()
        {
            var remote = new RemoteSide(VersionCharacteristic, new byte[] { 1 }) { DeviceInformation = "{\"ErrorType\":\"Unknown\",\"ErrorMessage\":\"no link\"}" };
            using var connection = new RemoteProgrammerConnection(Logger.Common().BindCategory("RemoteTest"), null, null, null);
            connection.Open(remote);

            Assert.Empty(await connection.DiscoverDevicesAsync());
        }

        /// <summary>
        /// Replies are matched by arrival: a read answered for another characteristic is refused.
        /// </summary>
        [Fact]
        public async Task RemoteReadAnsweredForAnotherCharacteristicIsRefused()
        {
            var remote = new RemoteSide(HearingAidService, new byte[] { 9 });
            using var connection = new RemoteProgrammerConnection(Logger.Common().BindCategory("RemoteTest"), null, null, null);
            connection.Open(remote);
            var link = await ((IRemoteProgrammableDevice)Assert.Single(await connection.DiscoverDevicesAsync())).OpenAsync();

            await Assert.ThrowsAsync<BLEDeviceCommunicationException>(() => link.ReadFromCharacteristicAsync(HearingAidService, VersionCharacteristic));
        }

        /// <summary>
        /// A request the remote side never answers times out without taking the next request's
        /// reply.
        /// </summary>
        [Fact]
        public async Task RemoteRequestAfterAnUnansweredOneGetsItsReply()
        {
            var remote = new RemoteSide(VersionCharacteristic, new byte[] { 1 }) { Unanswered = 1 };
            using var connection = new RemoteProgrammerConnection(Logger.Common().BindCategory("RemoteTest"), null, null, null);
            connection.Open(remote);
            var request = new BasicBleMessageFactory().CreateBleMessageThatHasNoCustomData(
                new MessageType(ParentType.BleRequest, MessageSide.Both, "GetConnectedDeviceInformation"));

            await Assert.ThrowsAsync<TimeoutException>(() => connection.SendMessageAndWaitForResponseAsync<IGetConnectedDeviceInformationMessage>(TimeSpan.FromMilliseconds(200), request));
            Assert.Single(await connection.DiscoverDevicesAsync());
        }

        /// <summary>
        /// One session at a time: a second open is refused, and a closed connection discovers
        /// nothing until it is opened again.
        /// </summary>
        [Fact]
        public async Task RemoteProgrammerConnectionServesOneOpenSessionAtATime()
        {
            using var connection = new RemoteProgrammerConnection(Logger.Common().BindCategory("RemoteTest"), null, null, null);
            connection.Open(new RemoteSide(VersionCharacteristic, new byte[] { 1 }));

            Assert.Throws<InvalidOperationException>(() => connection.Open(new RemoteSide(VersionCharacteristic, new byte[] { 1 })));
            connection.Close();
            await Assert.ThrowsAsync<InvalidOperationException>(() => connection.DiscoverDevicesAsync());
        }

        /// <summary>
        /// A firmware update's reconnect: the rebooted aid's connection replaces the first behind the
        /// BLE proxy, and the proxy then reads from it and passes on its notifications.
        /// </summary>
        [Fact]
        public async Task ProxyReadsAndHearsTheConnectionThatReplacedTheFirst()
        {
            var handlers = new Dictionary<byte, EventHandler<CharacteristicChangedEventArgs>>();
            IBleDeviceConnection Aid(byte id) => FittingServices.FittingServicesTests.Answers.Create<IBleDeviceConnection>(
                ("ReadFromCharacteristicAsync", _ => Task.FromResult(new[] { id })),
                ("add_CharacteristicChanged", args => handlers[id] = (EventHandler<CharacteristicChangedEventArgs>)args[0]));
            var proxy = new BluetoothProxyDeviceConnection(Aid(1), Logger.Common().BindCategory("test"));
            var heard = new List<IReadOnlyList<byte>>();
            proxy.CharacteristicChanged += (_, e) => heard.Add(e.Data);

            proxy.ReplaceActiveConnection(Aid(2));
            handlers[2](null, new CharacteristicChangedEventArgs(HearingAidService, VersionCharacteristic, new byte[] { 7 }, true));

            Assert.Equal(new byte[] { 2 }, await proxy.ReadFromCharacteristicAsync(HearingAidService, VersionCharacteristic));
            Assert.Equal(new byte[] { 7 }, Assert.Single(heard));
        }

        /// <summary>
        /// The remote side of a remote programming session (the patient's programmer, a host): it
        /// reports one hearing aid on the left and answers every read with one characteristic's value.
        /// </summary>
        private sealed class RemoteSide : IRemoteProgrammingSession
        {
            private readonly Uuid _answeredCharacteristic;
            private readonly byte[] _value;

            public RemoteSide(Uuid answeredCharacteristic, byte[] value)
            {
                _answeredCharacteristic = answeredCharacteristic;
                _value = value;
                DeviceInformation = "{\"Left\":{\"MaximumTransmissionUnit\":185,\"Services\":{\"" + HearingAidService + "\":[\"" + VersionCharacteristic + "\"]}}}";
            }

            public string DeviceInformation { get; set; }

            public List<IMessageType> Requests { get; } = new List<IMessageType>();

            public int Unanswered { get; set; }

            public event EventHandler<MessageReceivedEventArgs> MessageReceived;

            public event EventHandler SessionClosed;

            public Task SendMessageAsync(IMessageType messageType, string messageData)
            {
                Requests.Add(messageType);
                if (Requests.Count <= Unanswered)
                    return Task.CompletedTask;
                var reply = messageType.ChildType == "GetConnectedDeviceInformation"
                    ? DeviceInformation
                    : "{\"Uuid\":\"" + _answeredCharacteristic + "\",\"Payload\":\"" + Convert.ToBase64String(_value) + "\"}";
                var replyType = new MessageType(ParentType.BleResponse, messageType.Side == MessageSide.Both ? MessageSide.Remote : messageType.Side, messageType.ChildType);
                _ = Task.Run(() => MessageReceived?.Invoke(this, new MessageReceivedEventArgs(new SerializedMessage(replyType, reply))));
                return Task.CompletedTask;
            }
        }
    }
}
