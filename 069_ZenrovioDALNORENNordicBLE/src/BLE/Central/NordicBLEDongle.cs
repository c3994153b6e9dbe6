/*
 * Drives one BLE central dongle through a byte-level command port: each operation builds a payload
 * buffer, sends one command with SendCommandAsync and decodes the reply. Opening opens the port,
 * creates the advertisement scanner if there is none yet, then runs a setup pass. That pass makes
 * sure a serial number exists, derives the random MAC address and IRK from it, reads the firmware
 * version, pushes the address, IRK and security settings to the dongle, and opens the connection
 * gate. The port and gate are handed to every peripheral the factory builds, and closing shuts the
 * gate before the port. Firmware upgrades stream an image in chunks, reset the dongle, reopen it
 * with retries, then check and confirm the image hash.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Zenrovio.DALNOREN.NordicBLE.BLE.Discovery;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using Zenrovio.DALNOREN.NordicBLE.Peripheral;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.Central
{

    /// <summary>
    /// Owns the command port and connection gate for one dongle, and hands both to the peripherals
    /// created through it. The upgrade-file fields are static, so every instance in the process
    /// shares them.
    /// </summary>
    public class NordicBLEDongle : INordicBLEDongle
    {


        public static readonly int DefaultNordicMTU = 250;
        /// <summary>
        /// Reply timeout of one second, used by most short query and set commands. Bond-key and
        /// resolving-list commands use ten seconds instead.
        /// </summary>
        private static readonly TimeSpan s_defaultTimeout = TimeSpan.FromMilliseconds(1000.0d);

        /// <summary>
        /// Dead sane for someone connecting to a peripheral, but not optimized for run-time.
        /// </summary>
        public static readonly IGAPConnectionParameters defaultConnParams = new GAPConnectionParams()
        {
            itvl_min = 6,
            itvl_max = 6,
            latency = 0,
            min_ce_len = 10,
            max_ce_len = 224,
            supervision_timeout = 200,
            scan_itvl = 48,
            scan_window = 32,
        };

        private static readonly ReadOnlyMemory<byte> MacPrefix = new byte[] { 0xc0, 0x00, 0xc0 };

        /// <summary>
        /// Static flag, shared by all dongles in the process. Once set, the embedded image header
        /// is never parsed again, even if the first attempt threw.
        /// </summary>
        private static bool FirmwareUpgradeFileVersionReadAttempted = false;
        /// <summary>
        /// Version parsed from the embedded image header. It stays null when parsing failed, which
        /// makes the upgrade check report nothing available.
        /// </summary>
        private static Version FirmwareUpgradeFileVersion = null;
        /// <summary>
        /// Full manifest resource name of the embedded image. It is found by substring match on
        /// first use and cached only when the resource stream had content.
        /// </summary>
        private static string FirmwareFileResourceName = null;
        private const string FirmwareResourceName = "Firmware.hable.img";
        private const string BootloaderName = "Firmware.mynewt.img";

        /// <summary>
        /// Shared send buffer for image chunks, hash queries and hash confirmation. It is reused on
        /// every chunk, so only one upgrade may use it at a time; the upgrade lock enforces this
        /// for the embedded path.
        /// </summary>
        private byte[] _writeBuf = new byte[1024];

        /// <summary>
        /// Serialises RunEmbeddedFirmwareUpgradeAsync calls on this instance, so two upgrades never
        /// interleave writes to the same dongle.
        /// </summary>
        private readonly AsyncLock _firmwareUpgradeLock = new AsyncLock();

        private INordicByteLayerComms _comPort;
        private IBLEPeripheralFactory _periphFactory;
        /// <summary>
        /// Tracks whether new peripheral connections may proceed. Setup marks it open, and
        /// CloseConnection shuts it before anything else.
        /// </summary>
        private readonly IConnectionGate _connectionGate = new ConnectionGate();

        private readonly ISecurityManagerParams _defaultSecuritySettings;

        public string PortName { get; protected set; }

        public string SerialNumber { get; protected set; }

        public Version FirmwareVersion { get; protected set; }

        /// <summary>
        /// Reports only the command port's own state, so a port opened for enumeration also counts
        /// as open here.
        /// </summary>
        public bool IsOpen => ((IConnectable)_comPort)?.IsOpen ?? false;

        public IAdvertismentScanner DiscoveryScanner { get; protected set; }

        public ILogger Log { get; protected set; }

        public IBLEAddr MACAddress { get; private set; }

        public IReadOnlyCollection<byte> IRK { get; private set; }

        public string BootloaderVersion => "TODO";

        /// <summary>
        /// Builds a new params object on every access, so a caller who changes the returned
        /// instance does not alter the defaults used by other dongles.
        /// </summary>
        public static ISecurityManagerParams DefaultSecurityManagerSettings
        {
            get
            {
                return new SecurityManagerParams()
                {
                    sm_bonding = 1,
                    sm_io_cap = 3,
                    sm_keypress = 0,
                    sm_mitm = 0,
                    sm_oob_data_flag = 0,
                    sm_sc = 0,
                    sm_our_key_dist = 3,
                    sm_their_key_dist = 7,
                };
            }
        }

        /// <summary>
        /// The logger and peripheral factory come from
        /// NordicBLEInstanceProvider.CurrentServiceProvider at construction time, so that provider
        /// must be set up with both before any dongle is built. When securitySettings is null, the
        /// dongle later pushes DefaultSecurityManagerSettings during every open.
        /// </summary>
        public NordicBLEDongle(INordicByteLayerComms comPort, string portName = null, ISecurityManagerParams securitySettings = null)
        {
            _comPort = comPort ?? throw new ArgumentNullException(nameof(comPort));
            Log = NordicBLEInstanceProvider.CurrentServiceProvider.GetService<ILoggerFactory>().CreateLogger(nameof(NordicBLEDongle));
            _periphFactory = NordicBLEInstanceProvider.CurrentServiceProvider.GetService<IBLEPeripheralFactory>();
            PortName = portName;
            _defaultSecuritySettings = securitySettings ?? DefaultSecurityManagerSettings;
        }

        public async Task<Version> GetDongleFirmwareVersion(CancellationToken token = default)
        {
            Log.LogDebug("Attempting to read dongle firmware version on port " + PortName);
            NordicVCPCmdHeader header = new NordicVCPCmdHeader(NordicCommand.cmd_get_fw_version, 0);
            var result = await _comPort.SendCommandAsync(header.Cmd, new byte[4], 4, token, s_defaultTimeout).ConfigureAwait(false);
            var major = result.Store.Span[0];
            var minor = result.Store.Span[1];
            var rev = BitConverter.ToUInt16(result.Store.Slice(2, 2).ToArray(), 0);
            var build = BitConverter.ToUInt16(result.Store.Slice(4, 2).ToArray(), 0);

            this.FirmwareVersion = new Version(major, minor, rev, build);

            Log.LogInformation($"Dongle firmware version {FirmwareVersion} on port {PortName}");
            return FirmwareVersion;
        }

        public Task OpenConnection(TimeSpan maxWait)
        {
            return OpenConnection(maxWait, CancellationToken.None);
        }

        /// <summary>
        /// When the port is already open, the method still runs the full setup pass. A second call
        /// therefore re-sends the MAC address, IRK and security settings and reopens the gate,
        /// which the post-upgrade reopen depends on.
        /// </summary>
        public async Task OpenConnection(TimeSpan maxWait, CancellationToken token)
        {
            if (!IsOpen)
            {
                Log.LogDebug("Attempting to open dongle on port " + PortName);
                if (!((IConnectable)_comPort).IsOpen)
                    await ((IConnectable)_comPort).OpenConnection(maxWait, token).ConfigureAwait(false);


                // The scanner is created only once per dongle instance and survives later close
                // and open cycles, because CloseConnection does not clear it.
                if (DiscoveryScanner == null)
                {
                    var scanner = await AdvertisementScanner.CreateAsync(_comPort, this).ConfigureAwait(false);
                    DiscoveryScanner = scanner;
                }
            }
            else
            {
                Log.LogDebug("Nordic dongle " + this.SerialNumber + "'s USB layer was open, but OpenConnection was called again.");
            }


            // Setup runs after the port and scanner exist, because every step of it sends commands
            // over the open port.
            await PerformRequiredSetupOnAllOpenCallsAsync().ConfigureAwait(false);

            Log.LogInformation($"Opened dongle {SerialNumber} running firmware {FirmwareVersion} on port {PortName}");
        }

        /// <summary>
        /// Open the connection to the dongle for enumeration and setup only.
        /// </summary>
        /// <param name="maxWait"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task OpenForEnumerationAsync(TimeSpan maxWait, CancellationToken cancellationToken = default)
        {
            // Returns early whenever the port is already open, including when it was fully opened
            // by OpenConnection.
            if (IsOpen)
                return; //Nothing to do

            Log.LogDebug("Attempting to open dongle on port " + PortName + " for enumeration/setup");
            if (!((IConnectable)_comPort).IsOpen)
                await _comPort.OpenForEnumerationAsync(maxWait, cancellationToken).ConfigureAwait(false);

            Log.LogInformation("Opened dongle on port " + PortName + " for enumeration/setup.");
        }

        /// <summary>
        /// Perform setup that should happen any time OpenConnection is called (i.e. after firmware upgrade)
        /// </summary>
        /// <returns></returns>
        private async Task<string> PerformRequiredSetupOnAllOpenCallsAsync()
        {
            var serialNumber = await GetSerialNumberAsync().ConfigureAwait(false);
            // An empty reply or the literal "Unset" counts as no serial number, and triggers
            // generating and storing a new one.
            if (string.IsNullOrEmpty(serialNumber) || string.Equals(serialNumber, "Unset"))
            {
                // Six random bytes become twelve uppercase hex characters, for example 1A 2B 3C 4D
                // 5E 6F gives "1A2B3C4D5E6F". That stays within the 15-character limit
                // SetSerialNumberAsync enforces.
                var buf = new byte[6];
                using (var rng = RandomNumberGenerator.Create())
                    rng.GetBytes(buf);

                var builder = new StringBuilder();
                foreach (var b in buf)
                    builder.Append(String.Format("{0:X2}", b));

                serialNumber = builder.ToString();
                await SetSerialNumberAsync(serialNumber).ConfigureAwait(false);
            }

            var mac = new byte[6];
            byte[] IRKAsBytes = new byte[16];
            // Hashes the ASCII serial with SHA-256. Bytes 0-5 of the 32-byte hash become the MAC
            // address and bytes 6-21 become the 16-byte IRK. The same serial therefore always
            // yields the same address and IRK across opens and processes.
            using (var sha = SHA256.Create())
            {
                var hashBytes = sha.ComputeHash(Encoding.ASCII.GetBytes(serialNumber));
                var macBytes = hashBytes.Take(6).ToArray();

                var irkBytes = hashBytes.Skip(6).Take(16).ToArray();
                irkBytes.AsSpan().CopyTo(IRKAsBytes.AsSpan());
                IRK = IRKAsBytes;
                macBytes.AsSpan().CopyTo(mac);
            }

            ////make sure the mac address matches NCS spec for random mac address
            mac[0] = 0xC0;
            // Overwrites the first and last of the six MAC bytes with fixed values after hashing,
            // so only the middle four bytes vary with the serial.
            mac[5] = 0xC0;

            MACAddress = new BLEAddr()
            {
                AddrType = AddressType.Random,
                PhysicalAddress = new PhysicalAddress(mac)
            };

            this.SerialNumber = serialNumber;

            var result = await this.GetDongleFirmwareVersion().ConfigureAwait(false);
            this.FirmwareVersion = result;

            if (FirmwareVersion >= new Version(1, 0, 2, 0))
            {
                ///MAC address got moved to a parameter at 1.0.2
                await SetMACAddress(this.MACAddress).ConfigureAwait(false);

                await SetIrkAsync(IRKAsBytes).ConfigureAwait(false);
            }

            // Security settings are re-sent on every open, so they survive a dongle reset or
            // firmware upgrade.
            await SetSecurityManagerParams(_defaultSecuritySettings, CancellationToken.None).ConfigureAwait(false);
            await _connectionGate.MarkGateAsOpen(CancellationToken.None).ConfigureAwait(false);

            return serialNumber;
        }

        public Task CloseConnection()
        {
            return CloseConnection(CancellationToken.None);
        }

        /// <summary>
        /// Shutting the gate first stops new peripheral connections before the active ones are
        /// closed. The port is closed only after that. The connection map is cleared last, which
        /// the gate method's name ties to the gate still being shut.
        /// </summary>
        public async Task CloseConnection(CancellationToken token)
        {
            Log.LogInformation("Closing connection to dongle " + SerialNumber + " on port " + PortName);
            ////cancel any outgoing connections on this dongle

            await _connectionGate.MarkGateAsShut(token).ConfigureAwait(false);
            await _connectionGate.CloseAllActiveConnections().ConfigureAwait(false);
            await ((IConnectable)_comPort).CloseConnection(token).ConfigureAwait(false);
            await _connectionGate.ClearConnectionMapIfShut().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the Serial number of a nRF 52 Nordic central dongle.
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetSerialNumberAsync(CancellationToken token = default)
        {
            Log.LogDebug("Reading serial number of dongle on port " + PortName);
            var result = await _comPort.SendCommandAsync(NordicCommand.cmd_get_serial, new byte[4], 4, token).ConfigureAwait(false);

            var serialNumber = Encoding.ASCII.GetString(result.Store.Slice(0, (int)result.Header.PayloadLength).ToArray());

            Log.LogDebug("Serial number of dongle on port " + PortName + " is " + serialNumber);

            return serialNumber;
        }

        public async Task SetSerialNumberAsync(string serial, CancellationToken token = default)
        {
            // The 15-character limit leaves room for the terminating zero byte. For "ABC" the
            // buffer is 4 + 3 + 1 = 8 bytes: bytes 4-6 hold the characters and byte 7 is 0.
            if (string.IsNullOrEmpty(serial) || serial.Length > 15)
                throw new ArgumentOutOfRangeException("serial", "Serial was null or longer than 15 characters.");

            Log.LogDebug("Setting serial number of dongle to " + serial + " on port " + PortName);

            var serialBytes = Encoding.ASCII.GetBytes(serial);
            var buf = new byte[4 + serial.Length + 1];

            serialBytes.CopyTo(buf.AsSpan(4));
            buf[4 + serial.Length] = 0; //NULL terminate it.

            // Allows five seconds for the reply, longer than the one-second default used by other
            // set commands.
            await _comPort.SendCommandAsync(NordicCommand.cmd_set_serial, buf, buf.Length, token, TimeSpan.FromSeconds(5.0d)).ConfigureAwait(false);

            Log.LogInformation("Set serial number of dongle to " + serial + " on port " + PortName);
        }

        public Task<IBLEAddr> GetPublicMACAddress()
        {
            return GetPublicMACAddress(CancellationToken.None);
        }

        public async Task<IBLEAddr> GetPublicMACAddress(CancellationToken token)
        {
            Log.LogDebug("Reading public MAC address of dongle on port " + PortName);
            var result = await _comPort.SendCommandAsync(NordicCommand.cmd_get_mac_address, new byte[4], 4, token, s_defaultTimeout).ConfigureAwait(false);
            // Rejects replies shorter than six bytes. Longer replies are passed to PhysicalAddress
            // as they are, in received byte order, without the reversal used for resolving-list
            // addresses.
            if (result.Store.Length < 6)
                throw new ArgumentOutOfRangeException($"Received insufficient bytes to construct a MAC address, payload: {result.Store}");

            var phy = new PhysicalAddress(result.Store.ToArray());

            Log.LogInformation($"MAC address of dongle on port {PortName} is {phy}");

            return phy.ToPublicBLEAddr();
        }

        public Task SetMACAddress(IBLEAddr address)
        {
            return SetMACAddress(address, CancellationToken.None);
        }

        public async Task SetMACAddress(IBLEAddr address, CancellationToken token)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            // The buffer size comes from the address's own WireSizeInBytes, and the address is
            // written from offset 4, the same payload offset used by every command in this class.
            var buf = new byte[4 + address.WireSizeInBytes];
            address.FillToBuffer(buf, 4);

            await _comPort.SendCommandAsync(NordicCommand.cmd_set_mac_address, buf, buf.Length, token, s_defaultTimeout).ConfigureAwait(false);

            Log.LogInformation($"Set MAC address of dongle on port {PortName} to {address}");
        }

        public Task SetIrkAsync(in ReadOnlyMemory<byte> irk)
        {
            // Requires exactly 16 bytes. The setup pass always passes the 16 hash-derived bytes.
            if (irk.Length != 16)
                throw new ArgumentOutOfRangeException(nameof(irk));

            Log.LogDebug("Setting IRK of dongle on port " + PortName + ".");
            var buf = new byte[4 + irk.Length];
            
            irk.Span.CopyTo(buf.AsSpan(4));

            // Returns the send task directly without awaiting it, and uses no cancellation token.
            return _comPort.SendCommandAsync(NordicCommand.cmd_set_irk, buf, buf.Length, CancellationToken.None, s_defaultTimeout);
        }

        public async Task<ISecurityManagerParams> GetSecurityManagerParams(CancellationToken token)
        {
            Log.LogDebug($"Getting SMP settings of dongle on port " + PortName);
            var result = await _comPort.SendCommandAsync(NordicCommand.cmd_get_security_params, new byte[4], 4, token, s_defaultTimeout).ConfigureAwait(false);
            ISecurityManagerParams ret = new SecurityManagerParams();
            // Decoding starts at offset 0 of the reply store, while the set command below writes
            // the same structure at offset 4 of its send buffer.
            ret.FillFromBuffer(result.Store, 0);

            Log.LogDebug($"SMP settings of dongle on port {PortName}: {ret}");
            return ret;
        }

        public async Task SetSecurityManagerParams(ISecurityManagerParams smParams, CancellationToken token)
        {
            if (smParams == null)
                throw new ArgumentNullException(nameof(smParams));

            Log.LogDebug($"Setting SMP settings of dongle on port {PortName}: {smParams}");

            var buf = new byte[4 + smParams.WireSizeInBytes];
            smParams.FillToBuffer(buf.AsMemory(), 4);
            await _comPort.SendCommandAsync(NordicCommand.cmd_set_security_params, buf, 4 + smParams.WireSizeInBytes, token, s_defaultTimeout).ConfigureAwait(false);

        }

        public async Task ClearAllBondKeysAsync()
        {
            Log.LogInformation("Clearing all stored bond keys saved in dongle " + SerialNumber + " on port " + PortName);
            await _comPort.SendCommandAsync(NordicCommand.cmd_clear_all_stored_keys, new byte[4], 4, TimeSpan.FromSeconds(10.0d)).ConfigureAwait(false);
        }

        /// <summary>
        /// Only Public and Random addresses are sent as given. PublicId maps to Public and RandomId
        /// maps to Random, keeping the same physical address. Any other type throws
        /// InvalidOperationException, and a null address or physical address throws
        /// ArgumentException.
        /// </summary>
        public async Task ClearBondKeysByAddressAsync(IBLEAddr addr)
        {
            Log.LogInformation("Clearing bond keys for peripheral " + addr?.ToString() + " on dongle " + SerialNumber + " on port " + PortName);

            var sendAddr = addr;
            if (addr == null || addr.PhysicalAddress == null)
                throw new ArgumentException(nameof(addr));

            if (addr.AddrType != AddressType.Public && addr.AddrType != AddressType.Random)
            {
                if (addr.AddrType == AddressType.PublicId || addr.AddrType == AddressType.RandomId)
                {
                    sendAddr = new BLEAddr()
                    {
                        AddrType = addr.AddrType == AddressType.PublicId ? AddressType.Public : AddressType.Random,
                        PhysicalAddress = addr.PhysicalAddress
                    };
                }
                else
                    throw new InvalidOperationException($"Address type must be Public or Random to be used as an argument to clear bond keys, received {addr.AddrType} for {addr.PhysicalAddress}.");
            }

            // Eleven bytes: four ahead of the payload plus the seven-byte address written at
            // offset 4.
            var buf = new byte[4 + 7];
            sendAddr.FillToBuffer(buf, 4);

            await _comPort.SendCommandAsync(NordicCommand.cmd_delete_peer_secret_by_address, buf, buf.Length, TimeSpan.FromSeconds(10.0d)).ConfigureAwait(false);
        }

        /// <summary>
        /// The store is logged before the null check, so a null store is logged with an empty
        /// address and then rejected.
        /// </summary>
        public async Task WritePeerSecretToStoreAsync(IPeripheralSecretStore store)
        {
            Log.LogInformation($"Writing bond keys to store for {store?.PeerAddress} on dongle {SerialNumber} on port {PortName}");

            if (store == null)
                throw new ArgumentNullException(nameof(store));

            var buf = new byte[4 + store.WireSizeInBytes];
            store.FillToBuffer(buf, 4);
            await _comPort.SendCommandAsync(NordicCommand.cmd_write_peer_secret_to_store_by_address, buf, 4 + store.WireSizeInBytes, TimeSpan.FromSeconds(10.0d)).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the send task directly. The firmware upgrade calls this before and after
        /// flashing on versions above 1.0.1.5.
        /// </summary>
        public Task ManuallyEraseAllPersistentStoreRecordsAsync()
        {
            Log.LogInformation("Manually erasing all persistent configuration values for dongle " + SerialNumber + " on port " + PortName);
            return _comPort.SendCommandAsync(NordicCommand.cmd_clear_all_consistent_store_config_values, new byte[4], 4, TimeSpan.FromSeconds(10.0d));
        }

        /// <summary>
        /// Unlike ClearBondKeysByAddressAsync, this never throws on an unusual address type.
        /// PublicId maps to Public, and every other non-Public, non-Random type maps to Random. A
        /// non-empty reply counts as found and is decoded from offset 0; an empty reply returns
        /// (false, null).
        /// </summary>
        public async Task<(bool has, IPeripheralSecretStore outKeyStore)> TryGetPeripheralKeysByAddressAsync(IBLEAddr address)
        {
            var sendAddr = address;
            if (address == null || address.PhysicalAddress == null)
                throw new ArgumentException(nameof(address));

            if (address.AddrType != AddressType.Public && address.AddrType != AddressType.Random)
            {
                sendAddr = new BLEAddr()
                {
                    PhysicalAddress = address.PhysicalAddress,
                    AddrType = address.AddrType == AddressType.PublicId ? AddressType.Public : AddressType.Random
                };
            }

            var buf = new byte[4 + 7];
            sendAddr.FillToBuffer(buf, 4);

            var result = await _comPort.SendCommandAsync(NordicCommand.cmd_get_ltk_ediv_rand_csrk_irk_rpa_by_address, buf, buf.Length, TimeSpan.FromSeconds(10.0d)).ConfigureAwait(false);

            if (result.Store.Length > 0)
            {
                IPeripheralSecretStore output = new PeripheralSecretStore();
                output.FillFromBuffer(result.Store, 0);

                Log.LogInformation($"Found bond keys in store for {address} on dongle {SerialNumber} on port {PortName}");
                return (true, output);
            }
            else
            {
                Log.LogInformation($"No bond keys in store for {address} on dongle {SerialNumber} on port {PortName}");
                return (false, null);
            }
        }

        public Task ClearResolvingListAsync()
        {
            Log.LogInformation("Sending command to clear resolving list on dongle " + SerialNumber + " on port " + PortName);
            return _comPort.SendCommandAsync(NordicCommand.cmd_clear_resolving_list, new byte[4], 4, CancellationToken.None, s_defaultTimeout);
        }

        public Task AddEntryToResolvingListAsync(IBLEAddr address, in ReadOnlyMemory<byte> irk)
        {
            Log.LogInformation($"Adding IRK for {address} to the resolving list of dongle {SerialNumber} on port {PortName}");
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            // Accepts either no IRK or exactly 16 bytes. Any other length throws before anything
            // is sent.
            if (irk.Length != 0 && irk.Length != 16)
                throw new ArgumentOutOfRangeException(nameof(irk));

            var noIrkSupplied = irk.Length == 0;

            // Layout of the 28 bytes: 4 bytes ahead of the payload, the 7-byte address at offsets
            // 4-10, a has-IRK flag at 11, and the IRK at 12-27. That gives 4 + 7 + 1 + 16 = 28.
            // Without an IRK the last 16 bytes stay zero and the flag is 0.
            var buf = new byte[28];
            address.FillToBuffer(buf, 4);
            buf[11] = (byte)(noIrkSupplied ? 0 : 1);
            if (!noIrkSupplied)
                irk.CopyTo(buf.AsMemory(12));

            return _comPort.SendCommandAsync(NordicCommand.cmd_add_to_resolving_list, buf, buf.Length, TimeSpan.FromSeconds(10.0d));
        }

        public Task RemoveEntryFromResolvingListAsync(IBLEAddr address)
        {
            Log.LogInformation($"Removing IRK for {address} to the resolving list of dongle {SerialNumber} on port {PortName}");
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            // Four leading bytes plus the seven-byte address, the same layout as the first eleven
            // bytes of the add command.
            var buf = new byte[11];
            address.FillToBuffer(buf, 4);
            return _comPort.SendCommandAsync(NordicCommand.cmd_remove_from_resolving_list, buf, buf.Length, TimeSpan.FromSeconds(10.0d));
        }

        /// <summary>
        /// This will always return a random address, if provided a public address it will first squish the type then try the read the peer address from the controller.
        /// </summary>
        /// <param name="address">Public or Random address to read from the resolving list.</param>
        /// <returns></returns>
        public async Task<(bool success, IBLEAddr peerAddr)> TryGetPeerRandomAddressFromIdentityAddressAsync(IBLEAddr address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            var sendAddr = address;
            if (address.AddrType == AddressType.PublicId)
            {
                sendAddr = new BLEAddr()
                {
                    PhysicalAddress = address.PhysicalAddress,
                    AddrType = AddressType.Public
                };
            }

            if (sendAddr.AddrType != AddressType.Public)
                throw new InvalidOperationException($"Must provide a public address type to read the peer OTA private address, {address}");

            var buf = new byte[4 + 7];
            sendAddr.FillToBuffer(buf, 4);

            try
            {
                //throw an exception if we do not find the device, it is possible no cmd_set_resolving_list was preformed
                var result = await _comPort.SendCommandAsync(NordicCommand.cmd_get_peer_ota_address_if_in_resolving_list, buf, buf.Length, TimeSpan.FromSeconds(10.0d)).ConfigureAwait(false);
                // Only a reply of exactly six bytes counts as a match. The bytes are reversed
                // before building the address, so the reply 01 02 03 04 05 06 becomes
                // 06:05:04:03:02:01. Any other reply length falls through to the not-found return
                // at the end.
                if (result.Store.Length == 6)
                {
                    var addr = new BLEAddr()
                    {
                        AddrType = AddressType.Random,
                        PhysicalAddress = new PhysicalAddress(result.Store.Slice(0, 6).ToArray().Reverse().ToArray()),
                    };

                    Log.LogInformation($"Found random address in resolving list for {address} on dongle {SerialNumber} on port {PortName}");
                    return (true, addr);
                }
            }
            catch (NordicBLEException ex)
            {
                // Raw error code 514 is turned into a not-found result. Every other device error
                // is rethrown to the caller.
                if (ex.RawErrorCode != null && ex.RawErrorCode == 514)
                {
                    Log.LogInformation($"Did not find random address in resolving list for {address} on dongle {SerialNumber} on port {PortName}");
                    return (false, null);
                }

                throw;
            }

            Log.LogInformation($"Did not find random address in resolving list for {address} on dongle {SerialNumber} on port {PortName}");
            return (false, null);
        }

        public Task WaitForOpen(CancellationToken token)
        {
            // Throws InvalidOperationException when the port's wait task is null, rather than
            // returning a null task.
            var fetch = ((IConnectable)_comPort)?.WaitForOpen(token);
            if (fetch == null)
                throw new InvalidOperationException("COM port is null.");

            return fetch;
        }

        /// <summary>
        /// The peripheral receives this dongle's port, gate and serial number, so it uses the
        /// shared connection gate that CloseConnection shuts. It is opened through IConnectable
        /// with the caller's wait and token. overrideConnParams is passed through to the factory
        /// unchanged, even when null.
        /// </summary>
        public async Task<IBLEPeripheral> ConnectToPeripheralAsync(IBLEAddr addr, TimeSpan maxWait, CancellationToken token, IProgress<IDisconnectEvent> disconCb, IGAPConnectionParameters overrideConnParams = null)
        {
            var devInfo = new BLEDeviceInformation(addr.ToString(), false,
                GAPStates.Standby, GAPConnectionRole.Central, addr, 23);

            IBLEPeripheral retHost = _periphFactory.GetBLEPeripheral(addr, disconCb, _comPort, _connectionGate, overrideConnParams, SerialNumber);

            await ((IConnectable)retHost).OpenConnection(maxWait, token).ConfigureAwait(false);
            return retHost;
        }

        /// <summary>
        /// Builds a peripheral the same way ConnectToPeripheralAsync does but never opens it, so
        /// the caller decides when to connect.
        /// </summary>
        public IBLEPeripheral CreatePeripheralWithoutConnecting(IBLEAddr addr, IProgress<IDisconnectEvent> disconCb = null, IGAPConnectionParameters overrideConnParams = null)
        {
            var devInfo = new BLEDeviceInformation(addr.ToString(), false,
                GAPStates.Standby, GAPConnectionRole.Central, addr, 23);

            return _periphFactory.GetBLEPeripheral(addr, disconCb, _comPort, _connectionGate, overrideConnParams, SerialNumber);
        }

        /// <summary>
        /// Reads the whole file in a single ReadAsync and throws if fewer bytes come back. It then
        /// runs the same upload, reset and confirm sequence as the embedded upgrade, without
        /// progress reporting. Returns 0 once that sequence returns without throwing.
        /// </summary>
        public async Task<int> UploadFirmwareAsync(string path)
        {
            using (var fs = File.OpenRead(path))
            {
                var completeFile = new byte[fs.Length];
                if (await fs.ReadAsync(completeFile, 0, completeFile.Length).ConfigureAwait(false) != fs.Length)
                    throw new InvalidOperationException("Failed to read entire firmware image.");

                await PerformFirmwareUpdate(completeFile).ConfigureAwait(false);
            }

            return 0;
        }

        /// <summary>
        /// Reports an upgrade as available only when the embedded header parsed and the dongle's
        /// FirmwareVersion is lower than that header version. FirmwareVersion is set by the last
        /// open or version query.
        /// </summary>
        public async Task<(bool available, Version newVersion)> IsEmbeddedFirmwareUpgradeAvailableAsync()
        {
            if (!FirmwareUpgradeFileVersionReadAttempted)
            {
                try
                {
                    FirmwareUpgradeFileVersion = await GetEmbeddedFirmwareUpgradeVersionAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A parse failure is logged and reported as unavailable. Because the finally
                    // block sets the flag, later calls skip the parse and return (false, null) as
                    // well.
                    Log.LogWarning($"Caught {ex.Message} attempting to parse version from embedded firmware upgrade file.");
                    return (false, null);
                }
                finally
                {
                    FirmwareUpgradeFileVersionReadAttempted = true;
                }
            }

            if (FirmwareUpgradeFileVersion == null)
                return (false, null);

            return (available: FirmwareVersion < FirmwareUpgradeFileVersion, newVersion: FirmwareUpgradeFileVersion);
        }

        /// <summary>
        /// Parses the version from fixed offsets of the embedded image's first 28 bytes. Byte 20 is
        /// major, byte 21 is minor, bytes 22-23 are the revision and bytes 24-27 are the build. Any
        /// read failure, including a missing resource, throws to the caller.
        /// </summary>
        private static async Task<Version> GetEmbeddedFirmwareUpgradeVersionAsync()
        {
            var myAssembly = typeof(UsbNordicBleDongleEnumerator).Assembly;
            string resourceName = FirmwareFileResourceName;
            if (string.IsNullOrEmpty(resourceName))
            {
                // Looks for the resource in the assembly that contains
                // UsbNordicBleDongleEnumerator, matching any manifest name that contains the image
                // file name. FirstOrDefault returns the first match.
                resourceName = myAssembly.GetManifestResourceNames().FirstOrDefault((str) => str.Contains(FirmwareResourceName));
            }

            using (Stream stream = myAssembly.GetManifestResourceStream(resourceName))
            {
                // The name is cached only when the stream exists and has content. A successful
                // version parse therefore guarantees FirmwareFileResourceName is set for
                // RunEmbeddedFirmwareUpgradeAsync.
                if (stream?.Length > 0 && string.IsNullOrEmpty(FirmwareFileResourceName))
                    FirmwareFileResourceName = resourceName;


                var filebuf = new byte[28];
                if (await stream.ReadAsync(filebuf, 0, 28).ConfigureAwait(false) != filebuf.Length)
                    throw new InvalidOperationException("Failed to read entire firmware image.");

                var major = filebuf[20];
                var minor = filebuf[21];
                var rev = BitConverter.ToUInt16(filebuf, 22);
                var build = BitConverter.ToInt32(filebuf, 24);

                return new Version(major, minor, rev, build);
            }
        }

        /// <summary>
        /// Returns false without touching the dongle when no newer embedded image exists. Otherwise
        /// it flashes the image under the upgrade lock and returns true. Exceptions are logged and
        /// rethrown.
        /// </summary>
        public async Task<bool> RunEmbeddedFirmwareUpgradeAsync(IProgress<(int percentDone, string state)> statusReporter = null)
        {
            if ((await this.IsEmbeddedFirmwareUpgradeAvailableAsync().ConfigureAwait(false)).available == false)
            {
                Log.LogInformation("No embedded firmware upgrade available for Port " + PortName + ", Serial " + SerialNumber + ".");
                return false;
            }

            using (await _firmwareUpgradeLock.LockAsync().ConfigureAwait(false))
            {

                if (FirmwareVersion > new Version(1, 0, 1, 5))
                {
                    await ManuallyEraseAllPersistentStoreRecordsAsync().ConfigureAwait(false);
                }

                Log.LogInformation($"Starting firmware upgrade on {PortName}, serial {SerialNumber} from {FirmwareVersion} to {FirmwareUpgradeFileVersion}");
                try
                {
                    // Reads the image through FirmwareFileResourceName, which the availability
                    // check above must have set. That is why the check runs first.
                    using (Stream stream = this.GetType().Assembly.GetManifestResourceStream(FirmwareFileResourceName))
                    {
                        var filebuf = new byte[stream.Length];
                        if (await stream.ReadAsync(filebuf, 0, filebuf.Length).ConfigureAwait(false) != stream.Length)
                            throw new InvalidOperationException("Failed to read entire firmware image.");

                        await PerformFirmwareUpdate(filebuf, statusReporter).ConfigureAwait(false);

                        if (FirmwareVersion > new Version(1, 0, 1, 5))
                        {
                            await ManuallyEraseAllPersistentStoreRecordsAsync().ConfigureAwait(false);
                        }

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.LogWarning($"Caught {ex.Message} attempting to upgrade firmware");
                    throw;
                }
            }
        }

        /// <summary>
        /// Streams the image in slices of up to 430 bytes. Each reply must carry a zero return code
        /// and an offset equal to the end of the slice just sent. For example, a 1000-byte image
        /// goes out as 430, 430 and 140 bytes, with expected offsets 430, 860 and 1000. After the
        /// transfer it resets the dongle, reopens it, checks and confirms the image hash, then
        /// cycles the connection and checks the hash again.
        /// </summary>
        async Task PerformFirmwareUpdate(ReadOnlyMemory<byte> buf, IProgress<(int percentComplete, string current)> progressReporter = null)
        {
            long totalLength = buf.Length;
            int currentPos = 0;
            int written = 0;

            var readBuffer = new byte[430];
            int mostRecentReport = 0;

            while (currentPos < totalLength)
            {
                // The last slice is shortened to whatever remains, so the loop never reads past
                // the end of the image.
                var bytesToRead = (int)Math.Min(readBuffer.Length, totalLength - currentPos);
                // Each request carries the slice, the number of bytes already written and the
                // total image length.
                var req = new ImageManagerRequest(buf.Slice(currentPos, bytesToRead), (ulong)written, (ulong)totalLength, false);
                req.FillToBuffer(_writeBuf, 4);

                var get = await _comPort.SendCommandAsync(NordicCommand.cmd_img_mgmt, _writeBuf, 4 + req.WireSizeInBytes, CancellationToken.None, TimeSpan.FromSeconds(5.0)).ConfigureAwait(false);
                if (get.Store.Length < 8)
                    throw new NordicBLEException($"Received insufficient payload to form an upload image response, expected {8}, received {get.Store.Length}");

                var rc = BitConverter.ToInt32(get.Store.Slice(0, 4).ToArray(), 0);
                var off = BitConverter.ToInt32(get.Store.Slice(4, 4).ToArray(), 0);

                if (rc != 0)
                    throw new NordicBLEException($"Received RC: {rc} in response to uploading image offset: {currentPos} and bytes: {readBuffer.Length}");

                // Any offset other than the slice end aborts the upload, so a dropped or repeated
                // chunk stops the transfer instead of being skipped.
                if (off != currentPos + bytesToRead)
                    throw new NordicBLEException($"Received mismatched offset in response to uploading image offset: {currentPos}, reported: {off} and bytes: {readBuffer.Length}");

                written += bytesToRead;
                currentPos = written;
                Log.LogInformation($"Wrote {currentPos} of {totalLength} bytes.");
                int percentage = (int)(((double)currentPos / totalLength) * 100.0);
                // Progress is reported only after it rises by more than three points, plus once at
                // 100. With 1% per chunk, reports fall at 4, 8, 12 and so on, and at 100.
                if ((percentage - mostRecentReport > 3) || (percentage == 100))
                {
                    mostRecentReport = percentage;
                    progressReporter?.Report((percentage, "Writing new firmware"));
                }
                Log.LogDebug($"Uploaded {written} of {totalLength}");
            }

            progressReporter?.Report((100, "Transfer complete, resetting dongle"));

            // The hash length is read from the image header: a 16-bit value at bytes 8-9 plus a
            // 32-bit value at bytes 12-15. For example, 32 and 100000 hash the first 100032 bytes
            // of the image.
            var protLength = BitConverter.ToUInt16(buf.Slice(8, 2).ToArray(), 0);
            var prodLength = BitConverter.ToUInt32(buf.Slice(12, 4).ToArray(), 0);
            var hashLength = protLength + prodLength;

            Log.LogInformation("Resetting dongle to trigger the update process. Please wait, this can take some time.");
            
            // The reset is the normal acknowledged one. ResetDongle also closes the port, so the
            // loop below must reopen it.
            await this.ResetDongle(preemptAnyRunningCommands: false).ConfigureAwait(false);

            await Task.Delay(TimeSpan.FromSeconds(2.0)).ConfigureAwait(false);

            int retriesExceeded = 10;

            // Makes up to ten attempts, each waiting six seconds before a six-second open. Inside
            // the loop the counter runs 9 down to 0, so a failure on the tenth attempt reports -1
            // and rethrows. Earlier failures close the connection before the next try.
            while (retriesExceeded-- > 0)
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(6.0)).ConfigureAwait(false);
                    progressReporter?.Report((200, $"Attempts remaining to open after reset to trigger update: {retriesExceeded}"));
                    await OpenConnection(TimeSpan.FromSeconds(6.0)).ConfigureAwait(false);
                    break;
                }
                catch (Exception ex)
                {
                    Log.LogInformation($"Retrying post upgrade open, {retriesExceeded} left.");
                    if (retriesExceeded <= 0)
                    {
                        progressReporter?.Report((-1, "Could not open dongle after triggering the update, please unplug it and plug it back in, wait a minute and try again, or try opening it which should fail, then let it set for a few minutes."));
                        throw;
                    }
                    await CloseConnection().ConfigureAwait(false);
                }
            }

            // The hash check and confirmation run only when the dongle is open after the retry
            // loop.
            if (IsOpen)
            {
                Log.LogInformation("Dongle opened and is running new version, attempting to confirm the image.");
                progressReporter?.Report((300, "Opened dongle after update and it is running the new version. Checking the hash and preparing to confirm the new partition."));

                byte[] sha256ImageHash = new byte[32];

                using (var sha256 = SHA256.Create())
                {
                    // The local SHA-256 covers only the header-declared length, not the whole
                    // buffer, so it can match the hash the dongle reports for the running image.
                    sha256ImageHash = sha256.ComputeHash(buf.Slice(0, (int)hashLength).ToArray());

                }

                var hashRes = await _comPort.SendCommandAsync(NordicCommand.cmd_img_mgmt_get_current_hash, _writeBuf, 4, s_defaultTimeout).ConfigureAwait(false);
                // A mismatch at this point is only logged. The confirm command below still runs,
                // and its reply decides whether the upgrade goes on.
                if (hashRes.Store.Span.SequenceCompareTo(sha256ImageHash.AsSpan()) != 0)
                {
                    Log.LogWarning(string.Format("Image hash mismatch, expected: {0}, received: {1}", string.Join(" ", sha256ImageHash.Select(i => i.ToString("X"))), string.Join(" ", hashRes.Store.ToArray().Select(i => i.ToString("X")))));
                }
                try
                {
                    sha256ImageHash.AsSpan().CopyTo(_writeBuf.AsSpan(4, sha256ImageHash.Length));
                    // Sends the locally computed hash at offset 4 of the shared buffer to confirm
                    // the new image.
                    await _comPort.SendCommandAsync(NordicCommand.cmd_img_mgmt_confirm_hash, _writeBuf, 4 + sha256ImageHash.Length).ConfigureAwait(false);
                }
                catch (NordicBLEException nEx)
                {
                    // A bad-data error is reported with progress code -2 before being rethrown.
                    // Any other device error is rethrown without that report.
                    if (nEx.Error == BLEErrorCodes.BLE_HS_EBADDATA)
                    {
                        Log.LogInformation("Image hash mismatched, you will need to unplug and plug back in, wait for the green light to start blinking, repeat that, then try again.");
                        progressReporter?.Report((-2, "Image hash mismatched, you will need to unplug and plug back in, wait for the green light to start blinking, repeat that, then try again."));
                        Log.LogWarning($"Image hash mismatch");
                    }
                    throw;
                }
                catch (Exception)
                {
                    //something else unexpected happened, ignore it.
                }

                await Task.Delay(500).ConfigureAwait(false);

                // Errors while closing are swallowed, so a dongle that has already dropped its
                // connection does not fail the upgrade here.
                if (IsOpen)
                {
                    //We should escape the close if we can, if it is not open, we are ok.
                    try
                    {
                        progressReporter?.Report((400, "Target image confirmed, sleeping for 5 seconds then re-opening the dongle.."));
                        await Task.Delay(TimeSpan.FromSeconds(5.0)).ConfigureAwait(false);
                        Log.LogInformation("Confirm succeeded, closing dongle to give it time to switch to and burn in the new image. This can take a while, please wait.");
                        await CloseConnection().ConfigureAwait(false);
                    }
                    catch
                    { }
                }

                // The reopen is also best effort. If it fails, the hash query below fails in its
                // turn and the exception reaches the caller.
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(5.0)).ConfigureAwait(false);
                    await OpenConnection(TimeSpan.FromSeconds(10.0)).ConfigureAwait(false);
                    Log.LogInformation("Re-opened, getting image hash.");
                    progressReporter?.Report((500, "Dongle re-opened after confirming target image, getting hash."));
                }
                catch
                { }


                hashRes = await _comPort.SendCommandAsync(NordicCommand.cmd_img_mgmt_get_current_hash, _writeBuf, 4, s_defaultTimeout).ConfigureAwait(false);

                // The final check is strict: a short reply or any difference from the local hash
                // throws. Progress codes 200 to 600 mark the stages after the transfer.
                if (hashRes.Store.Length < 32)
                    throw new NordicBLEException($"Did not get expected payload count of image hash, expected: {32}, received: {hashRes.Store.Length}");

                if (hashRes.Store.Span.SequenceCompareTo(sha256ImageHash.AsSpan()) != 0)
                {
                    throw new NordicBLEException($"Image hash mismatch, expected: {string.Join(" ", sha256ImageHash.Select(i => i.ToString("X")))}, received: {string.Join(" ", hashRes.Store.ToArray().Select(i => i.ToString("X")))}");
                }

                progressReporter?.Report((600, "Update succeeded"));
                Log.LogInformation("Upgrade succeeded!");
            }
        }

        /// <summary>
        /// preemptAnyRunningCommands picks the reset command variant, and the reply wait is three
        /// seconds. The port is closed afterwards, and the 600 ms pause gives the dongle time
        /// before any reopen.
        /// </summary>
        public async Task ResetDongle(bool preemptAnyRunningCommands = false)
        {
            NordicCommand cmdToSend = preemptAnyRunningCommands ? NordicCommand.cmd_reset_immediately_without_ack : NordicCommand.cmd_reset;
            await _comPort.SendCommandAsync(cmdToSend, new byte[4], 4, CancellationToken.None, TimeSpan.FromMilliseconds(3000.0d)).ConfigureAwait(false);
            await CloseConnection().ConfigureAwait(false);
            await Task.Delay(600).ConfigureAwait(false);
        }

        /// <summary>
        /// Explicit interface implementations forward the in-parameter to the public method, so
        /// callers through INordicBLEDongle get the same checks and buffer layout.
        /// </summary>
        Task INordicBLEDongle.AddEntryToResolvingListAsync(IBLEAddr address, in ReadOnlyMemory<byte> irk)
        {
            return AddEntryToResolvingListAsync(address, in irk);
        }

        Task INordicBLEDongle.SetIrkAsync(in ReadOnlyMemory<byte> irk)
        {
            return SetIrkAsync(in irk);
        }

        /// <summary>
        /// Disposes the scanner, then closes the connection with every error swallowed, then
        /// disposes the port. Disposal continues even when the dongle has already gone away.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Log.LogInformation("Dispose called on " + SerialNumber + " by application.");
            DiscoveryScanner?.Dispose();
            try
            {
                await CloseConnection().ConfigureAwait(false);
            }
            catch { }


            if (_comPort != null)
            {
                await _comPort.DisposeAsync().ConfigureAwait(false);
            }
        }
    }
}
