/*
 * Runs a firmware update end to end against a simulated Piccolo aid, and checks the update
 * process, the recovery controller, the dialog and the decryption data that go with it.
 * UpdateAsync installs logical parameter metadata and an encrypted update package in a temporary
 * folder for each test, attaches an UpdatingAid to the static ProgrammingBox, builds the firmware
 * control and the DFU agent, and hands the agent to a test delegate. The aid answers the agent's
 * Programming commands and records its requests, parcels, memory writes and script bytes for the
 * assertions. Because ProgrammingBox is static, those tests share the ProgrammersTests collection
 * and detach the box in a finally block. The other classes drive their subjects through mocks from
 * Answers and by reflection on private members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Force.Crc32;
using PRINOZO.CalteVo.FirmwareFeatures.DeviceFirmwareUpdate;
using PRINOZO.CalteVo.FirmwareServices.DeviceFirmwareUpdate.Factory;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareControl.CommonDataPath.Factory;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Factory;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.Fitting.Services.ProductUpdate;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Application.FittingLogicCore.LongRunningProcess.DeviceUpdate.FirmwareUpdate;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingViews.DeviceUpdate;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Tests.Piccolo;
using WiredProgrammerBox;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.FirmwareUpdate
{
    /// <summary>
    /// Firmware update on a Piccolo aid behind the HiPro programmer: the firmware control the program's
    /// factory makes for the aid discovers the DFU agent factory, which builds the agent for an
    /// update package on disk; the agent transfers the application package and the parameter
    /// script package in parcels, switches the aid to the new image and confirms it there.
    /// </summary>
    [Collection("ProgrammersTests")]
    public sealed class FirmwareUpdateTests : IDisposable
    {
        /// <summary>
        /// Used three times: for the name of the metadata file, for the manifest's lpi_version, and
        /// as the six bytes 3, 1, 2, 2, 0x4D, 0x46 that the aid returns for command 0x40. All three
        /// must stay in step.
        /// </summary>
        private static readonly LogicalParameterInterfaceVersion InterfaceVersion = new LogicalParameterInterfaceVersion(3, 1, 2, 2, 0x4D46);
        /// <summary>
        /// Names the package directory and is the version the agent confirms. The aid reports it as
        /// 8, 4, 0, 6, 0, 200 once it has switched, and as 8.4.0.5.100 before that.
        /// </summary>
        private static readonly FirmwareVersion Target = new FirmwareVersion(8, 4, 0, 6, 200);
        /// <summary>
        /// The style value the aid reports. It picks the EEPROM segment through the condition
        /// "style:Style1", and it is one of the two enumeration values the metadata defines.
        /// </summary>
        private const string Style = "Style1";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a folder of its own, made by
        /// the constructor and deleted with everything in it on Dispose.
        /// </summary>
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "ProFitFirmwareUpdateTests-" + Guid.NewGuid().ToString("N"));

        public FirmwareUpdateTests() => Directory.CreateDirectory(_dataPath);

        public void Dispose() => Directory.Delete(_dataPath, true);

        /// <summary>The aid's AFS files: (id, type, format version, length, preservable).</summary>
        private static readonly (ushort Id, FileTypeIds Type, byte Major, byte Minor, int Length, bool Preservable)[] Files =
        {
            (3, FileTypeIds.VoiceData, 1, 0, 4096, true),
            (4, FileTypeIds.Script, 1, 0, 1024, false),
            (8, FileTypeIds.ContextData, 2, 1, 512, true),
        };

        /// <summary>
        /// The aid's update agent: it answers the version, file system, logical parameter and DFU
        /// commands of the update, checks each parcel's sequence number and checksum, writes the
        /// memory blocks that validate, and reports its state changes as DFU status events.
        /// </summary>
        private sealed class UpdatingAid : PiccoloAid
        {
            /// <summary>
            /// The encoded style parameter, returned unchanged for a parameter read (0x45).
            /// </summary>
            private readonly byte[] _style;
            /// <summary>
            /// Data and checksum bytes of each accepted parcel since the last Reset or start of a
            /// script package, begin parcel included; the end parcel's package checksum is checked
            /// against them.
            /// </summary>
            private readonly List<byte> _package = new List<byte>();
            /// <summary>
            /// The block being collected between a begin-block parcel and its end parcel; null
            /// until the first begin-block parcel arrives.
            /// </summary>
            private List<byte> _block;
            private int _blockLength;
            /// <summary>
            /// Where a finished NVM block is stored in Memory: the memory id from data byte 14 and
            /// the address from data bytes 9 to 12.
            /// </summary>
            private (int Memory, uint Address) _blockTarget;
            /// <summary>
            /// The sequence number the next parcel must carry; it goes up only when a parcel passes
            /// every check.
            /// </summary>
            private uint _nextSequenceNumber;
            /// <summary>
            /// Set by each begin-package parcel and compared by the end-package parcel; a Reset
            /// clears it, the start of a script package keeps it.
            /// </summary>
            private uint _dfuId;
            private bool _packageValid;
            /// <summary>
            /// The sequence number whose last data byte gets flipped on arrival, or null for a
            /// clean transfer.
            /// </summary>
            private readonly uint? _damagedParcel;

            public UpdatingAid(byte[] encodedStyle, uint? damagedParcel) => (_style, _damagedParcel) = (encodedStyle, damagedParcel);

            public DfuStatesV1 State { get; private set; } = DfuStatesV1.Ready;
            /// <summary>
            /// True from the moment UpdateFirmware is accepted, so command 0x05 reports the target
            /// version while the aid waits for its confirmation.
            /// </summary>
            public bool Switched => State is DfuStatesV1.ReconnectingTarget or DfuStatesV1.UpdateComplete;
            /// <summary>
            /// Every request the agent sends, refused ones included, in order of arrival.
            /// </summary>
            public List<DfuRequestsV1> DfuRequests { get; } = new List<DfuRequestsV1>();
            /// <summary>
            /// Every parcel's sequence number as it arrives, before any check, so refused and
            /// resent parcels show up too.
            /// </summary>
            public List<uint> Parcels { get; } = new List<uint>();
            /// <summary>
            /// Finished NVM blocks by (memory, address); a block written again to the same target
            /// replaces the old one, and Reset does not clear them.
            /// </summary>
            public Dictionary<(int Memory, uint Address), byte[]> Memory { get; } = new Dictionary<(int, uint), byte[]>();
            public List<byte> Script { get; } = new List<byte>();

            // AFS: version, attributes, directory; device: protocol, firmware version, fitting
            // compatibility; DFU: request, parcel, script and package capabilities, package
            // information, status; event subscriptions; LPI: version, read and write parameters.
            protected override byte[] Capabilities(int set) => set switch
            {
                0 => Set(0, 5, 9), 1 => Set(3, 5, 6), 4 => Set(6, 7, 8, 9, 12, 14), 6 => Set(5), 15 => Set(0, 5, 16, 18), _ => Set(),
            };

            /// <summary>
            /// Requests on other services, and Programming requests whose first byte is 0x21, go to
            /// the base aid; every other Programming request is a chain of commands handled here.
            /// </summary>
            protected override byte[] Answer(PiccoloServiceType service, List<byte> request)
            {
                if (service != PiccoloServiceType.Programming || request[0] == 0x21)
                {
                    return base.Answer(service, request);
                }
                var reply = new List<byte>();
                // Each command moves the index past its own bytes, and the replies are joined in
                // the same order; an unknown command throws and ends the whole request.
                for (var at = 0; at < request.Count;)
                {
                    reply.AddRange(Command(request, ref at));
                }
                return reply.ToArray();
            }

            /// <summary>One command of a chained request, from <paramref name="at"/>; moves past it.</summary>
            private IEnumerable<byte> Command(List<byte> r, ref int at)
            {
                var command = r[at];
                // 0x1A and 0x19 take their next byte as a subcommand, so the key joins the two:
                // 0x1A followed by 0x06 gives 0x1A06, and any other command byte stands for
                // itself.
                switch (command == 0x1A ? 0x1A00 | r[at + 1] : command == 0x19 ? 0x1900 | r[at + 1] : command)
                {
                    case 0x03: at++; return new byte[] { 4, 3, 0, 7, 1 };
                    // the firmware version: the target's once the aid has switched to its new image
                    case 0x05: at++; return Switched ? new byte[] { 8, 4, 0, 6, 0, 200 } : new byte[] { 8, 4, 0, 5, 0, 100 };
                    case 0x06: at++; return new byte[] { 5, 21, 1, 0, 0, 0 };
                    case 0x20: at++; return new byte[] { 1, 2 };
                    // Directory listing: a two-byte length of 2 + 3 × 3 = 11, the count 3, then
                    // each file's id as two big-endian bytes and its type byte.
                    case 0x29:
                        at++;
                        return ((ushort)(2 + 3 * Files.Length)).ToBigEndianBytes(2).Concat(((ushort)Files.Length).ToBigEndianBytes(2))
                            .Concat(Files.SelectMany(f => f.Id.ToBigEndianBytes(2).Append((byte)f.Type)));
                    case 0x25:
                        // The file id comes from the two big-endian bytes after the command and
                        // the type from the third. The command takes five bytes in all, and Single
                        // throws for a file the aid does not have.
                        var (id, fileType) = (r[at + 1] << 8 | r[at + 2], r[at + 3]);
                        var file = Files.Single(f => f.Id == id && (byte)f.Type == fileType);
                        at += 5;
                        // File attributes: 16, id, type, three zero bytes, a three-byte length,
                        // 0x10 when preservable, two zeros, then the format's major and minor
                        // version and two zeros.
                        return new byte[] { 16 }.Concat(file.Id.ToBigEndianBytes(2)).Append((byte)file.Type).Concat(new byte[3])
                            .Concat(file.Length.ToBigEndianBytes(3)).Append((byte)(file.Preservable ? 0x10 : 0)).Concat(new byte[] { 0, 0, file.Major, file.Minor, 0, 0 });
                    case 0x40: at++; return new byte[] { 3, 1, 2, 2, 0x4D, 0x46 };
                    // a parameter read: the one parameter the update reads, the parameter set style
                    case 0x45: at = r.Count; return _style;
                    // a parameter set by id (the battery level step size the confirmation sets)
                    case 0x50: at += 10; return new byte[] { 0 };
                    // Byte at+2 gives the length of what follows the three leading bytes; the
                    // command is skipped and gets an empty reply.
                    case 0x1905: at += 3 + r[at + 2]; return new byte[0];
                    // Current state with no error; the second flag, set in the events Request
                    // sends, stays false here.
                    case 0x1A02: at += 2; return DfuGetStatusV1aResponse.ToBytes(true, false, false, State, DfuErrors.None);
                    // Reports the sequence number expected next and the current DFU id, which is
                    // what an agent needs in order to pick up a transfer.
                    case 0x1A05: at += 2; return DfuGetPackageInfoV1aResponse.ToBytes(_nextSequenceNumber, _dfuId, 0);
                    case 0x1A08: at += 2; return Set(0, 1, 3, 4, 5);
                    case 0x1A09: at += 2; return Set(1, 2);
                    case 0x1A06:
                        // The request code sits at at+3 and the length of the command's data at
                        // at+2; the reply is a single byte holding the request's error.
                        var requested = (DfuRequestsV1)r[at + 3];
                        at += 3 + r[at + 2];
                        return new[] { (byte)Request(requested) };
                    case 0x1A07:
                        // The low three bits of byte at+2 give the data length: 16 << 2 = 64
                        // bytes, for example. A parcel is then 9 + length bytes long: the two
                        // command bytes, five header bytes, the data and a two-byte checksum.
                        var length = 16 << (r[at + 2] & 0x07);
                        var parcel = r.Skip(at).Take(9 + length).ToArray();
                        at += 9 + length;
                        return new[] { (byte)Parcel(parcel, length) };
                }
                // The unread rest of the request goes into the message, so the failing test shows
                // the command bytes the aid did not know.
                throw new InvalidOperationException($"Unexpected command {BitConverter.ToString(r.Skip(at).ToArray())}");
            }

            /// <summary>
            /// A request the agent accepts in its state: it reports the request in progress, then the
            /// state the request ends in.
            /// </summary>
            private DfuErrors Request(DfuRequestsV1 request)
            {
                DfuRequests.Add(request);
                // Reset is taken in any state; each other request only in the state listed for it.
                // A validation request is accepted even when the package is bad, and ends in a
                // failed state with the matching error.
                var (accepted, next, error) = (request, State) switch
                {
                    (DfuRequestsV1.Reset, _) => (true, DfuStatesV1.Ready, DfuErrors.None),
                    (DfuRequestsV1.Prepare, DfuStatesV1.Ready) => (true, DfuStatesV1.ReadyToDownload, DfuErrors.None),
                    (DfuRequestsV1.ValidateImagePackage, DfuStatesV1.DownloadingImagePackage) => _packageValid
                        ? (true, DfuStatesV1.ImagePackageValidated, DfuErrors.None)
                        : (true, DfuStatesV1.ImagePackageValidationFailed, DfuErrors.PackageIntegrityFailed),
                    (DfuRequestsV1.DownloadScriptPackage, DfuStatesV1.ImagePackageValidated or DfuStatesV1.DownloadingScriptPackage or DfuStatesV1.ScriptPackageValidated)
                        => (true, DfuStatesV1.DownloadingScriptPackage, DfuErrors.None),
                    (DfuRequestsV1.ValidateScriptPackage, DfuStatesV1.DownloadingScriptPackage) => _packageValid
                        ? (true, DfuStatesV1.ScriptPackageValidated, DfuErrors.None)
                        : (true, DfuStatesV1.ScriptPackageValidationFailed, DfuErrors.ScriptDataValidationFailed),
                    (DfuRequestsV1.UpdateFirmware, DfuStatesV1.ScriptPackageValidated) => (true, DfuStatesV1.ReconnectingTarget, DfuErrors.None),
                    (DfuRequestsV1.AcknowledgeUpdate, DfuStatesV1.ReconnectingTarget) => (true, DfuStatesV1.UpdateComplete, DfuErrors.None),
                    _ => (false, State, DfuErrors.RequestDenied),
                };
                // A refused request changes no state and sends no event.
                if (!accepted)
                {
                    return error;
                }
                // The first event marks the request as in progress and still carries the state
                // from before it.
                Notify(PiccoloEventGroupId.DFU, 1, DfuGetStatusV1aResponse.ToBytes(true, true, false, State, DfuErrors.None));
                // Reset, and each move into DownloadingScriptPackage, starts sequence numbers at 0
                // again and drops the collected package bytes and the validity flag; only Reset
                // also clears the DFU id.
                if (request == DfuRequestsV1.Reset || next == DfuStatesV1.DownloadingScriptPackage)
                {
                    (_nextSequenceNumber, _dfuId, _packageValid) = (0, request == DfuRequestsV1.Reset ? 0 : _dfuId, false);
                    _package.Clear();
                }
                State = next;
                // The second event carries the new state and the request's error, for example
                // ImagePackageValidationFailed with PackageIntegrityFailed, while the command
                // reply itself still says None.
                Notify(PiccoloEventGroupId.DFU, 1, DfuGetStatusV1aResponse.ToBytes(true, false, false, State, error));
                return DfuErrors.None;
            }

            /// <summary>
            /// A parcel: its header, its data and the data's checksum. The package checksum runs
            /// over the data and checksums of the parcels before the package's end parcel.
            /// </summary>
            private DfuErrors Parcel(byte[] parcel, int length)
            {
                // The top bit of header byte 2 tells data parcels from control parcels; its low
                // bits held the size code.
                var type = (DfuParcelTypes)(parcel[2] >> 7);
                // A 24-bit big-endian number in bytes 4 to 6: bytes 0, 0, 6 give parcel 6.
                var sequenceNumber = (uint)(parcel[4] << 16 | parcel[5] << 8 | parcel[6]);
                var data = parcel.Skip(7).Take(length).ToArray();
                var checksum = parcel.Skip(7 + length).ToArray();
                Parcels.Add(sequenceNumber);
                if (sequenceNumber == _damagedParcel)
                {
                    // The damage comes after the parcel is recorded and before any check, so its
                    // checksum no longer matches and the aid answers ParcelDataError.
                    data[^1] ^= 0x80;
                }
                // Outside the three download states every parcel is refused, whatever its sequence
                // number.
                if (State is not (DfuStatesV1.ReadyToDownload or DfuStatesV1.DownloadingImagePackage or DfuStatesV1.DownloadingScriptPackage))
                {
                    return DfuErrors.WrongModeForParcelDelivery;
                }
                // A parcel that is out of order is refused, and the expected number stays where it
                // was.
                if (sequenceNumber != _nextSequenceNumber)
                {
                    return DfuErrors.BadParcelSequenceNumber;
                }
                if (!checksum.SequenceEqual(Checksum(data)))
                {
                    return DfuErrors.ParcelDataError;
                }
                // Reached only by a parcel that passed the state, sequence and checksum checks.
                _nextSequenceNumber++;
                // For a control parcel the first data byte is its code; it is read for data
                // parcels too, but used only in the control branches.
                var control = (DfuControlParcelsV1)data[0];
                if (type == DfuParcelTypes.DataParcel)
                {
                    // Only as many bytes as the block still lacks are taken, so the tail of the
                    // last data parcel is dropped: with a 40-byte block and 64-byte parcels, 40
                    // bytes are kept.
                    _block.AddRange(data.Take(_blockLength - _block.Count));
                }
                else if (control is DfuControlParcelsV1.BeginImagePackage or DfuControlParcelsV1.BeginScriptPackage)
                {
                    // The DFU id is in data bytes 1 to 4.
                    _dfuId = (uint)Field(data, 1);
                    // Only the first begin-package parcel moves the agent out of ReadyToDownload;
                    // a script package's begin parcel arrives in DownloadingScriptPackage and
                    // changes nothing.
                    if (State == DfuStatesV1.ReadyToDownload)
                    {
                        State = DfuStatesV1.DownloadingImagePackage;
                        Notify(PiccoloEventGroupId.DFU, 1, DfuGetStatusV1aResponse.ToBytes(true, false, false, State, DfuErrors.None));
                    }
                }
                else if (control is DfuControlParcelsV1.BeginNvmBlock or DfuControlParcelsV1.BeginScript)
                {
                    (_block, _blockLength, _blockTarget) = (new List<byte>(), Field(data, 5), (data[14], (uint)Field(data, 9)));
                }
                else if (control == DfuControlParcelsV1.EndNvmBlock)
                {
                    // The block's CRC-32 is in data bytes 5 to 8 and is continued from
                    // uint.MaxValue, not computed as the script's is.
                    if (Field(data, 5) != (int)Crc32Algorithm.Append(uint.MaxValue, _block.ToArray()))
                    {
                        return DfuErrors.NvmDataValidationFailed;
                    }
                    Memory[_blockTarget] = _block.ToArray();
                }
                else if (control == DfuControlParcelsV1.EndScript)
                {
                    // Script blocks are checked with a plain CRC-32 over their bytes.
                    if (Field(data, 5) != (int)Crc32Algorithm.Compute(_block.ToArray()))
                    {
                        return DfuErrors.ScriptDataValidationFailed;
                    }
                    // Bytes of successive script blocks are added one after another.
                    Script.AddRange(_block);
                }
                else if (control is DfuControlParcelsV1.EndImagePackage or DfuControlParcelsV1.EndScriptPackage)
                {
                    // The end parcel must repeat the begin parcel's DFU id and carry, in bytes 5
                    // to 8, the CRC over the package bytes so far, which do not yet include the
                    // end parcel itself.
                    _packageValid = (uint)Field(data, 1) == _dfuId && Field(data, 5) == (int)Crc32Algorithm.Append(uint.MaxValue, _package.ToArray());
                }
                // Begin, block and end parcels all add their data and checksum here, after the
                // end-package check has run.
                _package.AddRange(data.Concat(checksum));
                return DfuErrors.None;
            }

            /// <summary>
            /// Reads a big-endian 32-bit value starting at index.
            /// </summary>
            private static int Field(byte[] data, int index) => data[index] << 24 | data[index + 1] << 16 | data[index + 2] << 8 | data[index + 3];
        }

        /// <summary>The interface the aid speaks: its system context holding the parameter set style, and the manufacturer's context.</summary>
        private void InstallMetadata()
        {
            // Each context holds one cacheable, bidirectional group whose id is the context id
            // plus 10, and that group holds the one parameter.
            LogicalParameterContext Context(ushort id, string name, LogicalParameter parameter)
            {
                var group = new LogicalParameterGroup { Id = (ushort)(id + 10), Index = 0, Name = name, Cacheable = true };
                group.SetGroupParametersAndDirection(new List<LogicalParameter> { parameter }, LogicalParameterGroupDirection.Bidirectional);
                var context = new LogicalParameterContext { Id = id, Index = id, Name = name, IsPersistent = true };
                context.SetContextGroups(new List<LogicalParameterGroup> { group });
                return context;
            }

            // A two-bit enumeration with the values Other (0) and Style1 (1); its context name
            // "System" is the one UpdateAsync asks for.
            var style = new LogicalParameter { Id = 20, Index = 0, Name = "ParameterSetStyle", DecodedType = ParameterType.Enumeration, ElementCount = 1 };
            style.SetParameterProperties(new ParameterProperties
            {
                Min = 0, Max = 1, SizeInBits = 2, EnumerationId = 4,
                Values = new Dictionary<string, EnumerationItemIdentifiers> { ["Other"] = new EnumerationItemIdentifiers(0, 40), [Style] = new EnumerationItemIdentifiers(1, 41) },
            });
            // An unsigned 8-bit integer from 0 to 255, which gives the Manufacturer context a
            // parameter of its own.
            var serial = new LogicalParameter { Id = 21, Index = 0, Name = "Serial", DecodedType = ParameterType.Integer, ElementCount = 1 };
            serial.SetParameterProperties(new ParameterProperties { Min = 0, Max = 255, SignBitCount = 0, IntegerBitCount = 8, SizeInBits = 8 });
            var metadata = new LogicalFirmwareMetadata
            {
                MutableLogicalParameterInterfaceVersion = InterfaceVersion,
                MutableContexts = new List<LogicalParameterContext> { Context(0, "System", style), Context(1, "Manufacturer", serial) },
            };
            // The file is named after the interface version, under the data unit's folder in the
            // data path that UpdateAsync later gives the metadata provider.
            var directory = Path.Combine(_dataPath, LogicalFirmwareMetadataDataUnitDefinition.Common.Name);
            Directory.CreateDirectory(directory);
            LogicalFirmwareMetadataSerializer.CreateForEncryptedGpbSerialization(DiscardCategorizedLogger.Common)
                .SerializeToFile(metadata, Path.Combine(directory, InterfaceVersion + ".md"));
        }

        /// <summary>
        /// The update package as the firmware release lays it out, encrypted: its manifest, the
        /// image definition and the memory block files it names (a byte in two hex digits a line). The
        /// development build's block must not reach a production update.
        /// </summary>
        private string WritePackage(IReadOnlyDictionary<string, byte[]> blocks)
        {
            // The package directory is named from Target, and the package factory is later pointed
            // at it.
            var path = Path.Combine(_dataPath, Target.GetFirmwareDirectoryName());
            Directory.CreateDirectory(Path.Combine(path, "image_definition"));
            // Each file is written AES-256 encrypted under its own name plus ".enc".
            void Encrypted(string file, byte[] bytes) => File.WriteAllBytes(Path.Combine(path, file + ".enc"), DataEncryptor.Encrypt(bytes, EncryptionType.Aes256));

            // The manifest's AFS listing is built from Files, the same table the aid's file system
            // answers from, so the two agree file for file.
            Encrypted("manifest.xml", Encoding.UTF8.GetBytes(new XElement("manifest", new XAttribute("version", Target.ToString()),
                new XElement("lpi_version", InterfaceVersion.ToString()),
                new XElement("dfu", new XElement("script", new XAttribute("capabilities", "27")), new XElement("package", new XAttribute("capabilities", "6")),
                    new XElement("image", new XAttribute("integrity_check", "true"))),
                new XElement("afs", new XAttribute("version", "1.2"), Files.Select(f => new XElement("File", new XAttribute("name", f.Type), new XAttribute("id", f.Id),
                    new XAttribute("type", (int)f.Type), new XAttribute("version", f.Major), new XAttribute("revision", f.Minor), new XAttribute("length", f.Length),
                    new XAttribute("preservable", f.Preservable))))).ToString()));
            foreach (var block in blocks)
            {
                // Each byte becomes a line of two upper-case hex digits ending in CRLF: 0xA0 is
                // written as "A0\r\n", and the 40-byte EEPROM block as 40 such lines.
                Encrypted(Path.Combine("image_definition", block.Key), Encoding.ASCII.GetBytes(string.Concat(block.Value.Select(b => $"{b:X2}\r\n"))));
            }
            ConditionDefinition Condition(string id, params string[] values) =>
                new ConditionDefinition { Id = id, Values = values.Select(v => new ConditionValue { Id = v }).ToList() };
            // Two conditions: build, production or development, and style, Style1 or Other.
            var imageDefinition = new FwiFileEntity
            {
                ConditionDefinitions = { Condition("build", "production", "development"), Condition("style", Style, "Other") },
                Images =
                {
                    new Image
                    {
                        // The production and development segments target the same flash address,
                        // so whichever one is chosen ends up at 0x1000. The EEPROM segment is used
                        // only when the aid's style matches Style1.
                        Id = "dfu",
                        ImageSegments = new[]
                        {
                            new ImageSegment { File = "flash.de", Offset = 0x1000, TargetMemory = "flash", ConditionString = "build:production" },
                            new ImageSegment { File = "debug.de", Offset = 0x1000, TargetMemory = "flash", ConditionString = "build:development" },
                            new ImageSegment { File = "eeprom.de", Offset = 0x40, TargetMemory = "eeprom", ConditionString = "style:" + Style },
                        },
                    },
                },
            };
            // The image definition is written YAX-serialized and encrypted under image_definition,
            // next to the block files it names.
            new YaxSerializer<FwiFileEntity>().WithEncryption().SerializeToFile(imageDefinition, Path.Combine(path, "image_definition", "dfu.fwi.enc"));
            return path;
        }

        /// <summary>
        /// 5000 bytes from (i × 7) mod 256. Their values differ from the 32 zero bytes of the
        /// development block, so the stored flash shows which build reached it.
        /// </summary>
        private static readonly byte[] Flash = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        /// <summary>
        /// 40 bytes from 0xA0 up to 0xC7.
        /// </summary>
        private static readonly byte[] Eeprom = Enumerable.Range(0, 40).Select(i => (byte)(0xA0 + i)).ToArray();

        /// <summary>
        /// The aid on the HiPro, its firmware control as the program's factory makes it (the DFU
        /// agent factory and what it depends on discovered for it, the program's SQLite data
        /// access), and the agent its DFU agent factory makes for the package on disk, handed to
        /// <paramref name="update"/> with the aid's protocol.
        /// </summary>
        private async Task<UpdatingAid> UpdateAsync(Func<IDeviceFirmwareUpdateAgent, IPiccoloProtocol, Task> update, uint? damagedParcel = null)
        {
            // The metadata has to be on disk before the definition storage below asks for the
            // style parameter's definition.
            InstallMetadata();
            var commonDataPath = new CommonDataPath(_dataPath);
            var log = DiscardCategorizedLogger.Common;
            var metadataProvider = new LocalLogicalFirmwareMetadataProvider(commonDataPath, log);
            var style = new ElementDefinitionStorage(new FirmwareDefinitionStateFactory(metadataProvider, new ElementDefinitionFactory(), 1, 0), InterfaceVersion)
                .GetDefinitionFor(new ParameterIdentifier("System", "ParameterSetStyle"));
            // The style's value is encoded with the same definition the update will use to decode
            // the aid's answer, and the aid returns those bytes for a parameter read.
            var aid = new UpdatingAid(new NonCompressedLogicalParameterCodec(Logger.Common())
                .EncodeParameters(new[] { new KeyValuePair<IElementDefinition, object>(style, Style) }).EncodedData.ToArray(), damagedParcel);
            // Every segment's file is written, including the development block that must not be
            // used.
            var packagePath = WritePackage(new Dictionary<string, byte[]> { ["flash.de"] = Flash, ["debug.de"] = new byte[32], ["eeprom.de"] = Eeprom });
            // ProgrammingBox is static, so the aid is set for the left side on the one shared
            // simulated programmer.
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, aid);
            try
            {
                using var programmerConnection = await PiccoloWiredTests.OpenProgrammerAsync();
                using var protocol = await PiccoloWiredTests.OpenProtocolAsync(programmerConnection);
                // Manual discovery offers just the four device component factories that the DFU
                // agent factory and its dependencies need; custom and renaming translators are
                // discovered from empty lists, and compressed communication is off.
                using var firmwareControl = await FirmwareControlFactory.Common.CreateFirmwareControlAsync(protocol, CompiledParameterSerializerFactory.Common, false, null,
                    new LogicalParameterAccessFactory(), new DefaultWritableDataPath(commonDataPath), commonDataPath, metadataProvider, Logger.Common(),
                    new ManualCommandDiscoveryMechanism(new DeviceComponentFactory[]
                    {
                        new DeviceFirmwareUpdateAgentFeatureFactory(), new CommonDataPathGenericFactory(commonDataPath),
                        new MarketedHearingAidConfigurationUpdateAssetsAvailabilityProviderFactory(), new HearingAidConfigurationAccessFactory(),
                    }),
                    new RepositoryContainer(new DefaultSQLiteReflectionDiscovery(commonDataPath).CreateDataAccessBundle(new RepositoryBindingContext(commonDataPath)), log),
                    translatorFactoryDiscoveryMechanism: new ManualComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>(Enumerable.Empty<CustomTranslatorFactory>()),
                    structureTranslatorFactoryDiscoveryMechanism: new ManualComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>(Enumerable.Empty<ParameterRenamingTranslatorFactory>()),
                    enableCompressedCommunication: false);
                // The path can yield several packages; Single takes the encrypted build and throws
                // unless there is exactly one.
                var package = DeviceFirmwareUpdatePackageFactory.CreateDeviceFirmwareUpdatePackageFromPath(packagePath).Single(p => p.BuildType == FirmwareEncryptionType.Encrypted);
                // The agent comes from the firmware control's DFU agent factory and is disposed
                // before the firmware control and the connection.
                using var agent = await firmwareControl.GetComponent<IDeviceFirmwareUpdateAgentFactory>().CreateDeviceFirmwareUpdateAgentForPackageAsync(package);
                await update(agent, protocol);
                return aid;
            }
            finally
            {
                // Detaching in finally keeps a failed test from leaving the box attached for the
                // next test in the collection.
                ProgrammingBox.Attached = false;
            }
        }

        [Fact(Timeout = 120000)]
        public async Task TheProgramsFactoriesUpdateTheAidsFirmwareThroughItsUpdateAgent()
        {
            var aid = await UpdateAsync(async (agent, protocol) =>
            {
                // The three transfer calls run in the order the agent requires: application
                // package, parameter script package, then the image switch once the script is
                // validated.
                await agent.TransferApplicationPackageAsync();
                await agent.TransferParameterScriptAndCompleteImageTransferAsync();
                await agent.StartImageSwitchAfterParameterScriptPackageValidatedAsync();
                // The aid runs its new image and waits for its confirmation, the state the update's status reads as such.
                Assert.True(TaskDFUGetFirmwareUpdateStatus.IsWaitingForImageConfirmation((await protocol.Services.Programming.Device.DeviceFirmwareUpdate.GetStatusV1a.GetStatusAsync()).State));
                // The aid now reports Target, since it switched when UpdateFirmware was accepted.
                await agent.ConfirmTargetImageAsync(protocol, Target);
            });

            Assert.Equal(DfuStatesV1.UpdateComplete, aid.State);
            // The requests of a clean run, each taken in the state it needs; AcknowledgeUpdate is
            // sent by the confirmation.
            Assert.Equal(new[] { DfuRequestsV1.Reset, DfuRequestsV1.Prepare, DfuRequestsV1.ValidateImagePackage, DfuRequestsV1.DownloadScriptPackage,
                DfuRequestsV1.ValidateScriptPackage, DfuRequestsV1.UpdateFirmware, DfuRequestsV1.AcknowledgeUpdate }, aid.DfuRequests);
            // The application package: its begin parcel, the blocks of the style and of the
            // production build (each between its begin and end parcels), its end parcel; then the script package's.
            Assert.Equal(Enumerable.Range(0, 27).Concat(Enumerable.Range(0, 5)), aid.Parcels.Select(n => (int)n));
            // Only two targets were written: the development segment never reached flash, and the
            // EEPROM segment was chosen by the style the aid reported.
            Assert.Equal(new[] { ((int)MemoryTargetIdsV1.EzairoEeprom, 0x40u), ((int)MemoryTargetIdsV1.EzairoFlash, 0x1000u) }, aid.Memory.Keys);
            // The block's exact bytes; the padding at the end of the last data parcel was cut off
            // on arrival.
            Assert.Equal(Flash, aid.Memory[((int)MemoryTargetIdsV1.EzairoFlash, 0x1000)]);
            Assert.Equal(Eeprom, aid.Memory[((int)MemoryTargetIdsV1.EzairoEeprom, 0x40)]);
            // The script keeps the aid's voice data file, which the target's file system takes as it is, and ends.
            Assert.Equal(new byte[] { (byte)DfuGetScriptOpcodes.ScriptSaveContextV1, 0, 0, 3, (byte)FileTypeIds.VoiceData }, aid.Script.Take(5));
            // The script's last byte is its end opcode.
            Assert.Equal((byte)DfuGetScriptOpcodes.ScriptEndV1, aid.Script.Last());
        }

        [Fact(Timeout = 120000)]
        public async Task AParcelTheAidReceivesDamagedResetsItsUpdateAgentAndTheTransferFails()
        {
            // The aid corrupts parcel 6 as it arrives, and the agent gives up with
            // InvalidOperationException instead of completing the transfer.
            var aid = await UpdateAsync((agent, _) => Assert.ThrowsAsync<InvalidOperationException>(() => agent.TransferApplicationPackageAsync()), damagedParcel: 6);

            // After the first Reset and Prepare, the failed parcel is followed by two Resets and a
            // new Prepare, which leave the aid ready to download again.
            Assert.Equal(new[] { DfuRequestsV1.Reset, DfuRequestsV1.Prepare, DfuRequestsV1.Reset, DfuRequestsV1.Reset, DfuRequestsV1.Prepare }, aid.DfuRequests);
            Assert.Equal(DfuStatesV1.ReadyToDownload, aid.State);
            // Parcels 1 to 3 carry the whole EEPROM block, so it was stored before parcel 6 failed
            // inside the flash block; Reset does not remove it.
            Assert.Equal(new[] { ((int)MemoryTargetIdsV1.EzairoEeprom, 0x40u) }, aid.Memory.Keys);
        }

        /// <summary>
        /// Polls every 20 ms and fails the test once 20000 ms have gone by; when the condition
        /// already holds, it returns at once.
        /// </summary>
        private static async Task UntilAsync(Func<bool> condition)
        {
            for (var waited = 0; !condition(); waited += 20)
            {
                Assert.True(waited < 20000, "timed out");
                await Task.Delay(20);
            }
        }

        // Firmware update: the update's progress follows the states the aid's update agent reports: 3% as the agent is reset, 4%
        // when it is ready, the application package's parcels up to 81%, then the image switch. The aid is left waiting
        // for its new image's confirmation, so an update resumed there goes on to the confirmation.
        [Fact(Timeout = 120000)]
        public async Task TheUpdatesProgressFollowsTheStatesTheAidsAgentReports()
        {
            // Each percentage the update reports, in order.
            var progress = new List<int>();
            var aid = await UpdateAsync(async (agent, protocol) =>
            {
                var reported = new List<DfuStatesV1>();
                // The service's subscription passes the handler straight on to the agent's event,
                // so the update hears the agent's own status reports.
                var service = Answers.Create<IDeviceFirmwareUpdateService>(("add_FirmwareUpdateProgressChanged", a =>
                {
                    agent.FirmwareUpdateProgressChanged += (EventHandler<DeviceFirmwareUpdateImageTransferStatus>)a[0];
                    return null;
                }));
                // Only the side, the service factory and the progress event are used here; the
                // other dependencies are empty mocks.
                var update = new MonauralFirmwareUpdate(Answers.Create<IFittingInstrument>(("get_Side", _ => Side.Left)), () => Task.FromResult(service),
                    Answers.Create<IFirmwareUpdateTaskFactory>(), Answers.Create<IReconnectHearingAidPlan>(), Answers.Create<IBasicLog>());
                update.ProgressChanged += (_, percent) => progress.Add(percent);
                // The private method looks up the service and subscribes to it, which hooks the
                // update onto the agent through the mock above.
                await (Task)typeof(MonauralFirmwareUpdate).GetMethod("SetCurrentFirmwareUpdateServiceAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(update, null);
                agent.FirmwareUpdateProgressChanged += (_, status) => reported.Add(status.UpdateState);
                // The reported percentage depends on the update's stage, which is set by
                // reflection before each part of the transfer.
                var stage = typeof(MonauralFirmwareUpdate).GetProperty(nameof(MonauralFirmwareUpdate.FirmwareUpdateSyncStatus));

                stage.SetValue(update, FirmwareUpdateSyncStatus.DownloadingPackages);
                await agent.TransferApplicationPackageAsync();
                await agent.TransferParameterScriptAndCompleteImageTransferAsync();
                // The test waits for the event itself before checking progress, instead of relying
                // on the completed calls alone.
                await UntilAsync(() => reported.LastOrDefault() == DfuStatesV1.ScriptPackageValidated);
                // The first two distinct values must be 3 and 4: the reset and the ready state.
                Assert.Equal(new[] { 3, 4 }, progress.Distinct().Take(2));
                Assert.Equal(81, progress.Last());

                // The stage must change before the switch starts, so that the switch's states
                // count toward the image switch part.
                stage.SetValue(update, FirmwareUpdateSyncStatus.RunningImageSwitch);
                await agent.StartImageSwitchAfterParameterScriptPackageValidatedAsync();
                await UntilAsync(() => reported.LastOrDefault() == DfuStatesV1.ReconnectingTarget);
            });

            // 95 is the last value reported once the aid is reconnecting, before any confirmation.
            Assert.Equal(95, progress.Last());
            Assert.True(TaskDFUGetFirmwareUpdateStatus.IsWaitingForImageConfirmation(aid.State));
        }
    }

    /// <summary>The ends of one ear's firmware update.</summary>
    public class MonauralFirmwareUpdateTests
    {
        // Firmware update: an ear that its partner's failure cancels (paused here by a disconnect) ends as failed during recovery,
        // which finishes it and which the dialog names as the other ear's failure; a user's cancel ends as cancelled.
        [Fact]
        public async Task AnEarItsPartnersFailureCancelsEndsAsFailedDuringRecovery()
        {
            // Each reason is paired with the state the update has to end in.
            foreach (var (reason, end) in new[] { (CancellationReason.CancelledByBinauralPair, LongRunningProcessState.FailedAbortedDuringRecovery),
                (CancellationReason.CancelledByUser, LongRunningProcessState.Cancelled) })
            {
                // The chain of mocks only has to reach a reconnection plan manager from the
                // instrument's side.
                var deviceModel = Answers.Create<IDeviceModel>(("GetDeviceModelComponent", _ => Answers.Create<IReconnectionPlanManager>()));
                var instrument = Answers.Create<IFittingInstrument>(("get_Side", _ => Side.Right), ("get_CommServices", _ => Answers.Create<ICommunicationsServiceProvider>(
                    ("get_CommunicationsManager", _ => Answers.Create<ICommunicationsManager>(("GetDeviceModel", _ => deviceModel))))));
                // The service factory returns null, so no firmware update service is involved in
                // cancelling.
                var update = new MonauralFirmwareUpdate(instrument, () => Task.FromResult<IDeviceFirmwareUpdateService>(null), Answers.Create<IFirmwareUpdateTaskFactory>(),
                    Answers.Create<IReconnectHearingAidPlan>(), Answers.Create<IBasicLog>());
                // The update is put in the paused state by setting both its Status and its private
                // pause flag.
                typeof(MonauralFirmwareUpdate).GetProperty(nameof(MonauralFirmwareUpdate.Status)).SetValue(update, LongRunningProcessState.Paused);
                typeof(MonauralFirmwareUpdate).GetField("_isPaused", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(update, true);

                // The cancel must succeed, and the end state counts as finished.
                Assert.True(await update.CancelAsync(reason));
                Assert.Equal(end, update.Status);
                Assert.True(update.Status.HasFinished());
            }
        }
    }

    /// <summary>The live controller of an aid whose firmware update failed.</summary>
    public class FailedFirmwareUpdateRecoveryTests
    {
        /// <summary>
        /// Offers a product update service for every context and nothing else, so the controller
        /// factory can only build its recovery services from this one.
        /// </summary>
        private sealed class RecoveryServiceOnly : FittingServiceDiscoveryMechanism
        {
            private sealed class Factory : FittingServiceFactory
            {
                public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) => true;
                public override Type ComponentType => typeof(IProductUpdateService);
                public override object CreateComponent(FittingServiceFactoryContext context) => Answers.Create<IProductUpdateService>();
            }

            public override IEnumerable<FittingServiceFactory> AvailableComponents(Action<Type, Exception> onLoadError = null) => new[] { new Factory() };

            public override IEnumerable<Type> SerializationKnownTypes() => new Type[0];
        }

        // Live fitting: an aid recovering from a failed firmware update, which reports another configuration version than the
        // fitting's aid, gets the recovery controller that offers the update services, not a version mismatch.
        [Fact]
        public void AnAidRecoveringFromAFailedUpdateGetsTheRecoveryControllerWhateverVersionItReports()
        {
            // The connected device reports configuration 8.1.1.1.0.
            var protocol = Answers.Create<PRINOZO.FCP.Protocols.IProtocol>(("GetComponent<IFirmwareConfigurationCommand>", _ => Answers.Create<IFirmwareConfigurationCommand>(
                ("GetFirmwareConfigurationVersionAsync", _ => Task.FromResult(new FirmwareConfigurationVersion(8, 1, 1, 1, 0))))));
            // The failure detector says the last update failed, which is what decides the
            // controller type here.
            var firmwareControl = Answers.Create<IFirmwareControl>(("get_Protocol", _ => protocol), ("GetComponentsOfType<Object>", _ => new object[0]),
                ("GetComponent<IDigitalParameterAccess>", _ => Answers.Create<IDigitalParameterAccess>()),
                ("GetComponent<IFirmwareUpdateFailureDetector>", _ => Answers.Create<PRINOZO.FCP.FirmwareServices.FirmwareUpdate.IFirmwareUpdateFailureDetector>(("IsFailedFirmwareUpdateAsync", _ => Task.FromResult(true)))));
            // Only the common data path is given; every other creation value is null.
            var creationData = new VirtualHearingAidCreationData(null, null, null, null, Answers.Create<ICommonDataPath>(), null, null, null, null, null, null);
            // The fitting's aid reports 8.1.1.2.0, which differs from the device's version in the
            // fourth field.
            var aid = Answers.Create<IVirtualHearingAid>(("get_FirmwareConfigurationVersion", _ => new FirmwareConfigurationVersion(8, 1, 1, 2, 0)),
                ("get_VirtualHearingAidCreationData", _ => creationData));

            var controller = HearingAidControllerFactory.Common.CreateForLiveAid(firmwareControl, aid, null, null, null,
                failureRecoveryFittingServiceDiscoveryMechanism: new RecoveryServiceOnly());

            // A version mismatch controller would fail this type check.
            Assert.IsType<FailureRecoveryHearingAidController>(controller);
        }
    }

    /// <summary>The firmware update dialog's side view models (their WPF members are not run).</summary>
    [Collection("TranslationContext")]
    public class FirmwareUpdateSideInfoTests
    {
        // Firmware update: each state an update gives, from its start to each of its ends, has a status text on the update
        // dialog's side, which the dialog shows as the update reports it.
        [Fact]
        public void EveryStateOfTheUpdateHasASideStatusText()
        {
            // Created without running a constructor, so the WPF members stay untouched; only the
            // provider's backing field is filled in.
            var side = (FirmwareUpdateSideInfoViewModel)RuntimeHelpers.GetUninitializedObject(typeof(FirmwareUpdateSideInfoViewModel));
            typeof(FirmwareUpdateSideInfoViewModel).GetField("<FirmwareUpgradeProvider>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(side, Answers.Create<IFirmwareUpgradeProvider>());
            // The state field is declared on the base class, so it is looked up there.
            var state = typeof(LongRunningProcessSideInfoViewModel).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance);
            var statusText = typeof(FirmwareUpdateSideInfoViewModel).GetMethod("GetStatusText", BindingFlags.NonPublic | BindingFlags.Instance);

            // Every state the update can take, from NotStarted to each of its ends.
            foreach (var given in new[] { LongRunningProcessState.NotStarted, LongRunningProcessState.Running, LongRunningProcessState.Paused,
                LongRunningProcessState.CompletedSuccessfully, LongRunningProcessState.Failed, LongRunningProcessState.Cancelled,
                LongRunningProcessState.FailedAbortedDuringRecovery })
            {
                state.SetValue(side, given);
                // A missing text would show up here as null.
                Assert.NotNull(statusText.Invoke(side, null));
            }
        }
    }

    public class DecryptionDataTests
    {
        // Firmware update: the files a protocol's decryption data names are found in the folder that holds that data.
        [Fact]
        public void TheFilesADecryptionEntryNamesAreFoundBesideItsDataFile()
        {
            // A new temporary folder, deleted with everything in it in the finally block.
            var folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var version = new FirmwareVersion(8, 4, 0, 6, 200);
                var serializer = new XmlSerializer<DecryptionDataCollectionEntity>();
                var dataFile = Path.Combine(folder, DecryptionDataProvider.DefaultFileName);
                // The named file is created as an empty file next to the data file.
                File.WriteAllText(Path.Combine(folder, "Metadata.xml"), string.Empty);
                using (var stream = File.Create(dataFile))
                {
                    // The entry names the metadata file by a relative path only.
                    serializer.Serialize(new DecryptionDataCollectionEntity
                    {
                        DecryptionData = new[] { new DecryptionDataEntity { FirmwareVersions = new[] { version }, FirmwareMetadata = new FileEntity { Path = "Metadata.xml" } } }
                    }, stream);
                }

                var provider = new DecryptionDataProviderFactory(serializer: serializer).CreateDataProvider(dataFile);

                // The relative path comes back resolved against the folder that holds the
                // decryption data file.
                Assert.Equal(Path.Combine(folder, "Metadata.xml"), provider.GetDecryptionDataFor(version).FirmwareMetadataPath);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
