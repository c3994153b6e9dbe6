/*
 * Checks the Piccolo command layer in three ways. Command factories are resolved through the
 * component framework, and the bytes they build and the replies they decode are checked directly.
 * Generated encoders are round-tripped through their decoders, partly by reflection. A
 * PiccoloCommandProcessor over an in-memory packet transport (DeviceStandIn) is checked for
 * chaining, splitting and disconnects. PiccoloAid plays the hearing aid on the wired bus: it
 * verifies each packet's checksums and answers a header, then a payload. This lets
 * PiccoloWiredTests open the protocol through the discovered programmer on ProgrammingBox's left
 * slot, which its tests share and reset in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.ReceiverInCanal;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers.HiPro;
using PRINOZO.FCP.Protocols;
using WiredProgrammerBox;
using Xunit;

namespace ProFit.Tests.Piccolo
{
    /// <summary>
    /// How Piccolo commands are formed for the device, sent through the command processor and packet
    /// factory, and how the device's replies are parsed.
    /// </summary>
    public class PiccoloTests
    {
        /// <summary>
        /// One logger shared by every factory resolution and every processor; it discards what it
        /// is given.
        /// </summary>
        private static readonly ICategorizedLogger Log = DiscardCategorizedLogger.Common;

        /// <summary>A factory with its dependencies resolved by the component framework, as the program resolves them.</summary>
        private static T Resolved<T>(T factory)
        {
            // The factory and the logger are the only objects offered to the resolver, so a
            // factory needing any other dependency cannot be resolved here.
            DependencyResolver.Resolve(new object[] { factory, Log }, logger: Log);
            return factory;
        }

        [Fact]
        public void TheProtocolVersionAndTheDeviceCapabilitiesAreParsedFromChainedReplies()
        {
            var versionCommand = Resolved(new ReadProtocolVersionCommandFactory()).CreateCommand();
            var capabilitiesCommand = Resolved(new ReadDeviceCapabilitiesCommandFactory()).CreateCommand();
            // Two length-prefixed replies back to back: {4,3,0,7,1} for the version, then
            // {2,0b1001,0b1} for the capabilities.
            var replies = new byte[] { 4, 3, 0, 7, 1, 2, 0b0000_1001, 0b0000_0001 };

            // The out overload returns the bytes after the version reply, here {2,9,1}, so the
            // next decoder starts at its own length byte.
            var version = versionCommand.DecodeResponse(replies, out var rest);
            // The overload without an out parameter is given exactly the remaining reply, so it
            // must consume all of it.
            var capabilities = capabilitiesCommand.DecodeResponse(rest.ToArray());

            Assert.Equal(PiccoloServiceType.Programming, versionCommand.Service);
            Assert.Equal(new byte[] { 0x03 }, versionCommand.CommandBytes);
            Assert.Equal(new byte[] { 0x01 }, capabilitiesCommand.CommandBytes);
            Assert.Equal(new Version(3, 0, 7, 1), version);
            // Bits 0 and 3 of the first bitmap byte and bit 0 of the second give capabilities 0, 3
            // and 0+8.
            Assert.Equal(new HashSet<int> { 0, 3, 8 }, capabilities);
        }

        [Fact]
        public void ReplyBytesLeftOverOrMissingAreRejected()
        {
            var capabilitiesCommand = Resolved(new ReadDeviceCapabilitiesCommandFactory()).CreateCommand();

            // A length of 1 leaves the trailing 9 unread, and the decoder without an out parameter
            // rejects leftovers.
            Assert.Throws<InvalidOperationException>(() => capabilitiesCommand.DecodeResponse(new byte[] { 1, 0xFF, 9 }));
            // A length of 2 with only one byte after it runs past the array end.
            Assert.Throws<ArgumentOutOfRangeException>(() => capabilitiesCommand.DecodeResponse(new byte[] { 2, 0xFF }));
            // The version decoder rejects a length of 3 but accepts 2 and 4, as the other tests
            // show.
            Assert.Throws<InvalidOperationException>(() => Resolved(new ReadProtocolVersionCommandFactory()).CreateCommand().DecodeResponse(new byte[] { 3, 1, 2, 3 }));
        }

        [Fact]
        public void ACommandWithoutAReplyConsumesNothingAndADecoderThatLeavesTheRestUnsetIsReported()
        {
            // A command that expects no reply; its last argument is false, as in the other
            // hand-built commands.
            var noReply = new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, new byte[] { 0x17, 0x00 }, false);
            // This decoder returns a value but leaves rest as a default ArraySegment, whose array
            // is null, which the command must report.
            var broken = new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming, new byte[] { 0x03 }, false,
                (ArraySegment<byte> reply, out ArraySegment<byte> rest) => { rest = default; return 0; });

            // With no reply to parse, the result is null and all the input is handed on, so a
            // chained command after it still sees its own reply.
            Assert.Null(noReply.DecodeResponse(new byte[] { 1, 5 }, out var rest));
            Assert.Equal(new byte[] { 1, 5 }, rest.ToArray());
            Assert.Throws<InvalidOperationException>(() => broken.DecodeResponse(new ArraySegment<byte>(new byte[] { 0 }), out _));
        }

        [Fact]
        public void DeviceRepliesAreReadAfterTheirLengthByteAndALegacyFittingCompatibilityReplyHasNone()
        {
            // Length 2 gives a two-part Version(3,1), and the 9 after it is left for the next
            // reply.
            var version = Resolved(new ReadProtocolVersionCommandFactory()).CreateCommand().DecodeResponse(new byte[] { 2, 3, 1, 9 }, out var rest);
            var notifications = Resolved(new PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EventNotificationService.EventNotificationServiceReadStatusCommandFactory()).CreateCommand();
            var motionSensor = Resolved(new PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit.ImuReadStatusCommandFactory()).CreateCommand();
            var compatibility = Resolved(new ReadDeviceFittingCompatibilityInformationCommandFactory()).CreateCommand();

            Assert.Equal(new Version(3, 1), version);
            Assert.Equal(new byte[] { 9 }, rest.ToArray());
            Assert.Equal(PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService.EventNotificationServiceStatusFlags.None, notifications.DecodeResponse(new byte[] { 1, 0 }));
            Assert.Equal(PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit.ImuStatusFlags.None, motionSensor.DecodeResponse(new byte[] { 1, 0 }));
            // The compatibility reply has no length byte, so all five bytes map directly to the
            // version's five parts.
            Assert.Equal(new FirmwareConfigurationVersion(10, 3, 9, 2, 0), compatibility.DecodeResponse(new byte[] { 10, 3, 9, 2, 0 }));
        }

        [Fact]
        public void AFractionalTryWriteAndAGroupCopyAreEncodedAsTheDeviceReadsThem()
        {
            var write = PRINOZO.FCP.Protocols.Piccolo.Factories.LPI.WriteParameterByIdCommandFactoryExtensions.CreateTryWriteParameterByIdAsDoubleCommand(Resolved(new WriteParameterByIdCommandFactory()), 1, 2, 8, 1.5);

            // signed, exponent -8: 1.5 * 2^8 = 0x180
            Assert.Equal(new byte[] { 0x50, 0, 1, 0, 2, 0xE2, 0, 0, 1, 0x80 }, write.CommandBytes);
            // A list of 256 group ids (0 to 255) is rejected at creation, before any bytes are
            // built.
            Assert.Throws<ArgumentOutOfRangeException>(() => Resolved(new CopyGroupsByIdCommandFactory()).CreateCopyGroupsByIdCommand(1, 2, Enumerable.Range(0, 256).ToList()));
        }

        [Fact]
        public void AnLpiReadRequestIsEncodedAsTheLpiDecoderReadsIt()
        {
            // A local helper turning element indexes into request objects, which keeps the nested
            // request tree below readable.
            List<ProtocolElementRequest> Elements(params ushort[] indexes) => indexes.Select(i => new ProtocolElementRequest(i)).ToList();
            var contexts = new List<ProtocolContextRequest>
            {
                new ProtocolContextRequest(1, new List<ProtocolGroupRequest>
                {
                    new ProtocolGroupRequest(0, new List<ProtocolParameterRequest>
                    {
                        new ProtocolParameterRequest(2, Elements(0, 1, 5)),
                        new ProtocolParameterRequest(3, Elements()),
                    }),
                    new ProtocolGroupRequest(4, new List<ProtocolParameterRequest>()),
                }),
                new ProtocolContextRequest(2, new List<ProtocolGroupRequest>()),
                new ProtocolContextRequest(300, new List<ProtocolGroupRequest>()),
            };
            // The tree mixes a parameter with elements, a parameter with none, a group with no
            // parameters, and context 300, an index above 255.
            var command = Resolved(new ReadParametersCommandFactory()).CreateCommand(contexts);
            var all = new PiccoloReadBitStream();
            // An empty context list is encoded on its own so the test can check the smallest
            // stream the encoder writes.
            all.EncodeAndAppendContexts(new List<ProtocolContextRequest>());

            // The first command byte is the command id, so only the bytes after it are the
            // bitstream the decoder reads.
            var decoded = new LpiBitstreamDecoder().DecodeGetOrCheckRequestsFromBitstream(command.CommandBytes.Skip(1).ToList());

            // The id the LPI read command carries in front of its bitstream.
            Assert.Equal(0x45, command.CommandBytes[0]);
            // Each level is printed as index(children), so the decoded tree must match the request
            // exactly, empty groups and parameters included.
            Assert.Equal("1(0(2(0 1 5) 3()) 4()) 2() 300()", string.Join(" ", decoded.Select(c =>
                $"{c.Index}({string.Join(" ", c.Groups.Select(g => $"{g.Index}({string.Join(" ", g.Parameters.Select(p => $"{p.Index}({string.Join(" ", p.Elements.Select(e => e.Index))})"))})"))})")));
            // An empty request encodes to a single zero byte, and decoding that byte yields no
            // contexts.
            Assert.Equal(new byte[] { 0 }, all.Stream);
            Assert.Empty(new LpiBitstreamDecoder().DecodeGetOrCheckRequestsFromBitstream(all.Stream));
        }

        [Fact]
        public void AfsRequestsDecodeTheInactivePartitionAndTheDfuPackageFileTheyEncode()
        {
            // Copies the encoder's output into a fresh array so each decoder gets an ArraySegment
            // over exactly those bytes.
            ArraySegment<byte> Seg(IReadOnlyList<byte> bytes) => new ArraySegment<byte>(bytes.ToArray());
            var type = PRINOZO.FCP.Protocols.Piccolo.Generated.FileTypeIds.Custom;
            // Both values are tried, so a decoder that ignores the partition flag or inverts it
            // fails on one pass.
            foreach (var active in new[] { true, false })
            {
                Assert.Equal(active, PRINOZO.FCP.Protocols.Piccolo.Generated.AfsCheckV1Command.FromBytes(Seg(PRINOZO.FCP.Protocols.Piccolo.Generated.AfsCheckV1Command.ToBytes(7, type, active, 1, 2)), out _).readActivePartition);
                Assert.Equal(active, PRINOZO.FCP.Protocols.Piccolo.Generated.AfsEraseV1Command.FromBytes(Seg(PRINOZO.FCP.Protocols.Piccolo.Generated.AfsEraseV1Command.ToBytes(7, type, active, 1, 2)), out _).readActivePartition);
                Assert.Equal(active, PRINOZO.FCP.Protocols.Piccolo.Generated.AfsProgramV1Command.FromBytes(Seg(PRINOZO.FCP.Protocols.Piccolo.Generated.AfsProgramV1Command.ToBytes(7, type, active, 1, new byte[] { 9 })), out _).readActivePartition);
                Assert.Equal(active, PRINOZO.FCP.Protocols.Piccolo.Generated.AfsReadV1Command.FromBytes(Seg(PRINOZO.FCP.Protocols.Piccolo.Generated.AfsReadV1Command.ToBytes(7, type, active, 1, 2)), out _).readActivePartition);
                Assert.Equal(active, PRINOZO.FCP.Protocols.Piccolo.Generated.AfsGetAttributesV1Command.FromBytes(Seg(PRINOZO.FCP.Protocols.Piccolo.Generated.AfsGetAttributesV1Command.ToBytes(7, type, active)), out _).readActivePartition);
            }

            var dfu = PRINOZO.FCP.Protocols.Piccolo.Generated.AfsReadDfuPackageV1Command.ToBytes(0x123456, 0x20);
            // Only the first five bytes of the encoding are pinned; the round trip on the next
            // line covers the rest.
            Assert.Equal(new byte[] { 0x27, 0x45, 0x45, 0x0D, 0x01 }, dfu.Take(5));
            // Both values come back unchanged, including 0x123456, which needs three bytes.
            Assert.Equal((0x123456u, 0x20u), PRINOZO.FCP.Protocols.Piccolo.Generated.AfsReadDfuPackageV1Command.FromBytes(Seg(dfu), out _));
        }

        [Fact]
        public void AReceiverSensorStartCarriesTypeModeAndSampleCountAndOnlyTheHeartRateSensorMayRunContinuously()
        {
            var factory = Resolved(new StartReceiverSensorCommandFactory());

            // Sample count 300 is 0x012C, which appears as the last two bytes in high-then-low
            // order.
            var heartRate = factory.CreateCommand(ReceiverSensorType.HeartRate, ReceiverSensorMode.Continuous, 300);

            // Skip(1) drops the command id, so only the sensor fields are compared.
            Assert.Equal(new byte[] { 0x05, 0x04, 0x00, 0x01, 0x01, 0x2C }, heartRate.CommandBytes.Skip(1));
            // Continuous mode is refused when the command is created for every sensor type tried
            // except heart rate.
            Assert.Throws<InvalidOperationException>(() => factory.CreateCommand(ReceiverSensorType.SpO2, ReceiverSensorMode.Continuous, 1));
            Assert.Throws<InvalidOperationException>(() => factory.CreateCommand(ReceiverSensorType.Temperature, ReceiverSensorMode.Continuous, 1));
            // On-demand temperature is accepted, and the fourth command byte differs from the
            // heart-rate command's.
            Assert.Equal(0x02, factory.CreateCommand(ReceiverSensorType.Temperature, ReceiverSensorMode.OnDemand, 1).CommandBytes[3]);
        }

        /// <summary>The processor as the program's protocol factory creates it: programming payloads up to 493 bytes.</summary>
        private static PiccoloCommandProcessor Processor(IPacketTransport transport) =>
            new PiccoloCommandProcessor(transport, new PacketFactory(new Dictionary<PiccoloServiceType, int> { [PiccoloServiceType.Programming] = 493, [PiccoloServiceType.LegacySsi] = 4 }, 493), Log);

        [Fact]
        public void GeneratedCommandDecodersReadBackWhatTheirEncodersWrite()
        {
            // The inactive partition's open mode decodes as not active.
            var write = PRINOZO.FCP.Protocols.Piccolo.Generated.AfsWriteV1Command.FromBytes(new ArraySegment<byte>(PRINOZO.FCP.Protocols.Piccolo.Generated.AfsWriteV1Command.ToBytes(7, PRINOZO.FCP.Protocols.Piccolo.Generated.FileTypeIds.Custom, false, 3, new byte[] { 1, 2 }).ToArray()), out _);
            // The property form ReadActivePartition is used here, while the tuple decoders above
            // expose readActivePartition.
            Assert.False(write.ReadActivePartition);
            var attributes = PRINOZO.FCP.Protocols.Piccolo.Generated.AfsGetAttributesV1Command.FromBytes(new ArraySegment<byte>(PRINOZO.FCP.Protocols.Piccolo.Generated.AfsGetAttributesV1Command.ToBytes(7, PRINOZO.FCP.Protocols.Piccolo.Generated.FileTypeIds.Custom, false).ToArray()), out _);
            Assert.False(attributes.readActivePartition);

            // A full 128-bit subscription bitmap keeps its length (18 does not fit in four bits).
            var bitmap = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            // Sixteen bytes hold 128 subscription bits, and the decoder must return all of them.
            var subscribe = PRINOZO.FCP.Protocols.Piccolo.Generated.EnsSubscribeV1Command.FromBytes(new ArraySegment<byte>(PRINOZO.FCP.Protocols.Piccolo.Generated.EnsSubscribeV1Command.ToBytes(true, PRINOZO.FCP.Protocols.Piccolo.Generated.SubscribeEventGroupIds.AFS, bitmap).ToArray()), out _);
            Assert.Equal(bitmap, subscribe.bitmap);

            // A respiratory-rate frame's validity sits above its invalid flag: 40 % reads back as 40, not doubled.
            foreach (var frame in new[] { "MmsPeriodicRespiratoryRateModalityV1Frame", "MmsOnDemandRespiratoryRateModalityV1Frame" })
            {
                // These frame types are reached by name through Generated, and the encoder returns
                // an IReadOnlyList<byte> that is copied to an array for the decoder.
                var bytes = ((IReadOnlyList<byte>)Generated(frame, "ToBytes", 12.5, true, 40.0)).ToArray();
                // The decoder returns a value tuple, read through ITuple because its type is only
                // known at run time.
                var fields = (System.Runtime.CompilerServices.ITuple)Generated(frame, "FromBytes", new ArraySegment<byte>(bytes));
                // The three fields must come back unchanged, so a validity value read from the
                // wrong bits shows as a value other than 40.
                Assert.Equal(new object[] { 12.5, true, 40.0 }, new[] { fields[0], fields[1], fields[2] });
            }
        }

        [Fact]
        public async Task ChainedCommandsGoToTheDeviceInOnePacketAndItsRepliesAreParsed()
        {
            // With no Reply or DisconnectWith set, DeviceStandIn answers each payload byte on its
            // own.
            var device = new DeviceStandIn();
            var versionCommand = Resolved(new ReadProtocolVersionCommandFactory()).CreateCommand();
            var capabilitiesCommand = Resolved(new ReadDeviceCapabilitiesCommandFactory()).CreateCommand();

            // The typed overload returns both results as a tuple in the order the commands were
            // given.
            var (version, capabilities) = await Processor(device).ExecuteCommandsAsync(versionCommand, capabilitiesCommand);

            Assert.Equal(new Version(3, 0, 7, 1), version);
            Assert.Equal(new HashSet<int> { 0, 3, 8 }, capabilities);
            var packet = Assert.Single(device.Received);
            // A single packet: the programming service, a two-byte payload size of 2, then both
            // command ids in order.
            Assert.Equal(new byte[] { (byte)PiccoloServiceType.Programming, 0x00, 0x02, 0x03, 0x01 }, packet.ToArray());
        }

        [Fact]
        public void AModalityRecordCutShortOfItsLengthFieldTakesNoFrameBytesFromBeyondItsSegment()
        {
            // The four frame bytes the records are encoded with; only the first two stay inside
            // the decoded segment.
            var frames = new byte[] { 1, 2, 3, 4 };
            // The record's last two frame bytes are missing and unrelated bytes follow in the same array.
            byte[] CutShort(IReadOnlyList<byte> record) => record.Take(17).Concat(new byte[] { 0xEE, 0xEE }).ToArray();

            var battery = CutShort(PRINOZO.FCP.Protocols.Piccolo.Generated.MmsBatteryVoltageShortPeriodModalityV1.ToBytes(true, false, false, 3, false, false, 2, 7, 9, 2, frames));
            // The segment covers the first 17 bytes, so the two 0xEE bytes are in the array but
            // outside the segment.
            var decoded = new PRINOZO.FCP.Protocols.Piccolo.Generated.MmsBatteryVoltageShortPeriodModalityV1(new ArraySegment<byte>(battery, 0, 17), out _);
            // 17 bytes minus the two frame bytes kept leaves a 15-byte record header, and the
            // decoder returns only the 1 and 2 within the segment.
            Assert.Equal(new byte[] { 1, 2 }, decoded.FrameBytes.ToArray());

            var noiseFloor = CutShort(PRINOZO.FCP.Protocols.Piccolo.Generated.MmsNoiseFloorLevelsShortPeriodModalityV1.ToBytes(true, false, false, 3, false, false, 2, 7, 9, 2, frames));
            // The noise-floor record in the same cut-short shape throws instead of returning
            // partial frames.
            Assert.Throws<ArgumentOutOfRangeException>(() => new PRINOZO.FCP.Protocols.Piccolo.Generated.MmsNoiseFloorLevelsShortPeriodModalityV1(new ArraySegment<byte>(noiseFloor, 0, 17), out _));
        }

        [Fact]
        public void StreamStatisticsFramesDecodedFromTheSameBytesAreEqual()
        {
            PRINOZO.FCP.Protocols.Piccolo.Generated.MmsBleStreamStatisticsModalityV1Frame Decode() =>
                new PRINOZO.FCP.Protocols.Piccolo.Generated.MmsBleStreamStatisticsModalityV1Frame(new ArraySegment<byte>(new byte[] { 1, 1, 2, 3, 4, 5, 6, 7, 8, 9 }));

            // Two separate decodes of equal bytes must compare equal and hash alike, so frames can
            // be used in sets and dictionary keys.
            Assert.Equal(Decode(), Decode());
            Assert.Equal(Decode().GetHashCode(), Decode().GetHashCode());
        }

        [Fact]
        public void DecodedRepliesAndRecordsReportTheLengthOnTheWire()
        {
            var information = PRINOZO.FCP.Protocols.Piccolo.Generated.MmGetModalityInformationV2Response.ToBytes(
                PRINOZO.FCP.Protocols.Piccolo.Generated.MmErrorCodes.Success, PRINOZO.FCP.Protocols.Piccolo.Generated.SamplingTypes.PeriodicFrequency, 100.5);
            // Built from a code, a sampling type and a frequency, this response reports 4 as its
            // wire length.
            Assert.Equal(4, new PRINOZO.FCP.Protocols.Piccolo.Generated.MmGetModalityInformationV2Response(new ArraySegment<byte>(information.ToArray()), out _).Length);

            var auracast = PRINOZO.FCP.Protocols.Piccolo.Generated.RfGetAuracastStatusV1Response.ToBytes(PRINOZO.FCP.Protocols.Piccolo.Generated.AuracastStatuses.ScanStarted, "eng");
            Assert.Equal(4, new PRINOZO.FCP.Protocols.Piccolo.Generated.RfGetAuracastStatusV1Response(new ArraySegment<byte>(auracast.ToArray()), out _).Length);

            var imu = PRINOZO.FCP.Protocols.Piccolo.Generated.MmsImuShortPeriodModalityV1.ToBytes(true, false, false, 3, false, false, 2, 7, 9, 2, new byte[] { 1, 2, 3, 4 });
            // The IMU record with four frame bytes reports 16 as its wire length.
            Assert.Equal(16, new PRINOZO.FCP.Protocols.Piccolo.Generated.MmsImuShortPeriodModalityV1(new ArraySegment<byte>(imu.ToArray()), out _).Length);
        }

        [Fact]
        public void ADfuRequestWithMoreThanFourteenArgumentBytesDecodesAsItWasEncoded()
        {
            // Twenty arguments, more than the fourteen the test name refers to.
            var arguments = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            var bytes = PRINOZO.FCP.Protocols.Piccolo.Generated.InternalDfuRequestV1Command.ToBytes(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuRequestsV1.Prepare, arguments);

            var (length, request, requestParams) = PRINOZO.FCP.Protocols.Piccolo.Generated.InternalDfuRequestV1Command.FromBytes(new ArraySegment<byte>(bytes.ToArray()), out var remaining);

            // 21 is one more than the 20 argument bytes.
            Assert.Equal(21, length);
            Assert.Equal(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuRequestsV1.Prepare, request);
            Assert.Equal(arguments, requestParams.ToArray());
            // The decoder consumes the whole encoding, leaving nothing for a following command.
            Assert.Empty(remaining);
        }

        [Fact]
        public void ACommandLargerThanAPacketIsSplitWithTheFlowControlFlagOnAllButTheLastAndServicesAreNotMixed()
        {
            // LegacySsi payloads are capped at 4 bytes, so a 10-byte command needs three packets.
            var factory = new PacketFactory(new Dictionary<PiccoloServiceType, int> { [PiccoloServiceType.LegacySsi] = 4 }, 493);
            var command = new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.LegacySsi, Enumerable.Range(1, 10).Select(i => (byte)i).ToArray(), false);

            var packets = factory.CreatePackets(new[] { command }).ToList();

            // 10 bytes split as 4+4+2.
            Assert.Equal(new[] { 4, 4, 2 }, packets.Select(p => p.Header.PayloadSize));
            // Every packet but the last says more follows, so the receiver joins them before
            // answering.
            Assert.Equal(new[] { true, true, false }, packets.Select(p => p.Header.IsIncompleteMultiPacketTransmission));
            // Joining the payloads in order gives back the command bytes unchanged.
            Assert.Equal(command.CommandBytes, packets.SelectMany(p => p.Payload));
            // A single CreatePackets call may not mix services; a LegacySsi command and a
            // Programming command together throw.
            Assert.Throws<InvalidOperationException>(() => factory.CreatePackets(new IPiccoloCommand[] { command, new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, new byte[] { 1 }, false) }));
        }

        /// <summary>A public static member of an internal generated Piccolo class, called as the protocol calls it.</summary>
        private static object Generated(string type, string method, params object[] args) =>
            typeof(PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolServices).Assembly
                .GetType("PRINOZO.FCP.Protocols.Piccolo.Generated." + type, true).GetMethod(method).Invoke(null, args);

        /// <summary>The generated class's FromBytes on the bytes: the decoded fields and the bytes it leaves for the next block.</summary>
        private static (System.Runtime.CompilerServices.ITuple Fields, ArraySegment<byte> Remaining) FromBytes(string type, IEnumerable<byte> bytes)
        {
            // The null slot stands for the out parameter; reflection writes its value back into
            // args[1] after the call.
            var args = new object[] { new ArraySegment<byte>(bytes.ToArray()), null };
            var fields = (System.Runtime.CompilerServices.ITuple)Generated(type, "FromBytes", args);
            // The bytes the decoder did not consume, which a chained reply or command would read
            // next.
            return (fields, (ArraySegment<byte>)args[1]);
        }

        [Fact]
        public void RepliesAreReadAsFarAsTheirLengthSaysAndAStreamIsSupportedOnlyWhenTheDeviceOffersIt()
        {
            var timestamp = Resolved(new PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System.SystemReadExecutionTimestampCommandFactory()).CreateCommand();
            // A zero length byte followed by 0xFF 0xFF, which must be left for whatever follows.
            var noFlags = FromBytes("UiGetControlFlagsV1aResponse", new byte[] { 0, 0xFF, 0xFF });

            // the on-demand respiratory rate requests: the reply is the request id alone
            Assert.Equal((byte)7, Generated("ImuStartRespiratoryRateOnDemandRequestV1Command", "DecodeResponseFromAid", new ArraySegment<byte>(new byte[] { 7 }), null, null));
            Assert.Equal((byte)9, Generated("ImuStopRespiratoryRateOnDemandRequestV1Command", "DecodeResponseFromAid", new ArraySegment<byte>(new byte[] { 9 }), null, null));
            // an error reply of the iso statistics: its length 1 holds the return code only
            Assert.Equal(5, Convert.ToInt32(FromBytes("RfReadIsoStatsLogV1Response", new byte[] { 1, 5 }).Fields[1]));
            // length 0: no flags, and the next reply's bytes are left to it
            Assert.Equal(new object[] { false, false, false, false }, new[] { noFlags.Fields[1], noFlags.Fields[2], noFlags.Fields[3], noFlags.Fields[4] });
            Assert.Equal(new byte[] { 0xFF, 0xFF }, noFlags.Remaining.ToArray());
            // the timestamp is an unsigned count of microseconds
            Assert.Equal(TimeSpan.FromTicks(0x8000_0000L * 10), timestamp.DecodeResponse(new byte[] { 0x80, 0, 0, 0 }));
            // The stream counts as supported only when its id is in the offered set; 1 is in the
            // set on the next line but not here.
            Assert.False(PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolEnumExtensions.IsSupported(PRINOZO.FCP.Protocols.Piccolo.Generated.IssStreamIds.ImuAccelerometerAndGyroscope26Hz, new HashSet<int>()));
            Assert.True(PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolEnumExtensions.IsSupported(PRINOZO.FCP.Protocols.Piccolo.Generated.IssStreamIds.ImuAccelerometerAndGyroscope26Hz, new HashSet<int> { 1 }));
        }

        [Fact]
        public void WriteAndInjectCommandsAreReadBackAsTheirEncodersWroteThemUpToTheNextCommand()
        {
            var data = Enumerable.Range(1, 30).Select(i => (byte)i).ToArray();
            var next = new byte[] { 0xEE };
            // The command's encoding with one unrelated byte after it, so the decoder must stop
            // where its own length says.
            var i2c = FromBytes("SysWriteI2cV1Command", ((IReadOnlyList<byte>)Generated("SysWriteI2cV1Command", "ToBytes", true, default(PRINOZO.FCP.Protocols.Piccolo.Generated.I2cSubsystems), (byte)0x50, (ushort)0x1234, data)).Concat(next));
            // The same check for the I3C write, with default subsystem and device identifier.
            var i3c = FromBytes("SysWriteI3cV1Command", ((IReadOnlyList<byte>)Generated("SysWriteI3cV1Command", "ToBytes", true, default(PRINOZO.FCP.Protocols.Piccolo.Generated.I3cSubsystems), default(PRINOZO.FCP.Protocols.Piccolo.Generated.I3cDeviceIdentifiers), (ushort)0x1234, data)).Concat(next));
            var inject = FromBytes("RfInjectMessageV1Command", ((IReadOnlyList<byte>)Generated("RfInjectMessageV1Command", "ToBytes", true, (byte)3, new byte[] { 1, 2, 3, 4 })).Concat(next));

            // 30 data bytes: a length of 35, more than five bits hold
            Assert.Equal(data, (IReadOnlyList<byte>)i2c.Fields[5]);
            // Only the appended 0xEE remains, so none of the 30 data bytes were left behind or
            // over-read.
            Assert.Equal(next, i2c.Remaining.ToArray());
            Assert.Equal(data, (IReadOnlyList<byte>)i3c.Fields[5]);
            Assert.Equal(next, i3c.Remaining.ToArray());
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, (IReadOnlyList<byte>)inject.Fields[3]);
            Assert.Equal(next, inject.Remaining.ToArray());
        }

        [Fact]
        public async Task OnADisconnectTheRepliesThatArrivedAreParsedAndTheDisconnectStillReachesTheCaller()
        {
            var versionCommand = Resolved(new ReadProtocolVersionCommandFactory()).CreateCommand();
            var capabilitiesCommand = Resolved(new ReadDeviceCapabilitiesCommandFactory()).CreateCommand();
            // The disconnect carries the version reply already received on the programming
            // service, but nothing for the capabilities command.
            var partial = new DeviceStandIn { DisconnectWith = new Dictionary<PiccoloServiceType, byte[]> { [PiccoloServiceType.Programming] = new byte[] { 4, 3, 0, 7, 1 } } };
            // A disconnect with no replies at all.
            var nothing = new DeviceStandIn { DisconnectWith = new Dictionary<PiccoloServiceType, byte[]>() };

            var results = await Processor(partial).ExecuteOptionalCommandsAsync(new IPiccoloCommand[] { versionCommand, capabilitiesCommand });

            // The reply that arrived before the disconnect is still decoded.
            Assert.Equal(new Version(3, 0, 7, 1), results.GetOptionalCommandResponse(versionCommand).Value);
            // The command with no reply rethrows the disconnect when its result is read, not when
            // the batch runs.
            Assert.Throws<PiccoloClientDisconnectedException>(() => results.GetOptionalCommandResponse(capabilitiesCommand));
            // When no reply arrived at all, the batch call itself throws.
            await Assert.ThrowsAsync<PiccoloClientDisconnectedException>(() => Processor(nothing).ExecuteOptionalCommandsAsync(new IPiccoloCommand[] { versionCommand }));
        }

        [Fact]
        public async Task AReadChainedBeforeAParameterWriteGetsItsReplyAndTheWritesStatusByteIsTakenByTheWrite()
        {
            var versionCommand = Resolved(new ReadProtocolVersionCommandFactory()).CreateCommand();
            // A write to parameter 1 in group 2, whose reply is one status byte.
            var write = Resolved(new WriteParameterByIdCommandFactory()).CreateCommand(1, 2, false, 0, new byte[] { 5 });
            // the version reply, then the write's status byte: no error
            var device = new DeviceStandIn { Reply = new byte[] { 4, 3, 0, 7, 1, 0 } };

            var (version, written) = await Processor(device).ExecuteOptionalCommandsAsync(versionCommand, write);

            Assert.Equal(new Version(3, 0, 7, 1), version.Value);
            // The sixth byte, 0, went to the write; the version decoder used only its five bytes.
            Assert.True(written.HasValue);
        }

        [Fact]
        public async Task AHeaderReadTheBusyAidDoesNotAcknowledgeIsPolledAgain()
        {
            var reads = 0;
            // The first read throws the NACK the busy aid gives; the second returns a valid
            // programming header with payload size 3.
            Task<byte[]> ReadHeader() => ++reads == 1
                ? throw new PRINOZO.FCP.Programmers.WiredDeviceI2CNackException("busy", null)
                : Task.FromResult(new PacketHeader(PiccoloServiceType.Programming, 3).ToArray());

            // as the checksum-protected connection polls: no delay after a busy read is given
            var header = await PollingService.PollConnectionAsync(ReadHeader, PRINOZO.Common.ComponentFramework.Utils.DelayService.Common, PRINOZO.Common.ComponentFramework.Utils.CurrentTimeAccess.Common);

            Assert.Equal(PiccoloServiceType.Programming, header.Service);
            // Two reads: the NACK was caught and the header polled again instead of the exception
            // reaching the caller.
            Assert.Equal(2, reads);
        }

        [Fact]
        public void ARetryRequestAlternatesTheSequenceBitWithTheErrorCountAndAShortHeaderIsRejected()
        {
            var retries = new RetryRequestPacketFactory();

            // Error count 1 sets 0x10 in the second byte; count 2 below leaves it clear.
            Assert.Equal(new byte[] { 0xFF, 0x10, 0x00 }, retries.CreateRetryRequestPacket(1).ToArray());
            Assert.Equal(new byte[] { 0xFF, 0x00, 0x00 }, retries.CreateRetryRequestPacket(2).ToArray());
            // The low nibble of the second byte and the third byte give the size 0x123; the high
            // bits of 0xD1 carry the three flags checked next.
            var header = PacketHeader.Create(new byte[] { 0x01, 0xD1, 0x23 });
            Assert.True(header.TransportError && header.IsIncompleteMultiPacketTransmission && header.ErrorSequenceNumberIsOdd);
            Assert.Equal(0x123, header.PayloadSize);
            // Two bytes are too few for the three-byte header.
            Assert.Throws<ArgumentOutOfRangeException>(() => PacketHeader.Create(new byte[] { 0x01, 0x00 }));
        }

        [Fact]
        public void ACachedReadThatFailedIsReadAgainOnTheNextCall()
        {
            var reads = 0;
            // The first call throws, and every later call returns the version string.
            var cached = new PRINOZO.FCP.Protocols.Commands.CachedCommand<string>(() => ++reads == 1 ? throw new InvalidOperationException("no reply") : "7.2.1");

            Assert.Throws<InvalidOperationException>(() => cached.Command());
            Assert.Equal("7.2.1", cached.Command());
            Assert.Equal("7.2.1", cached.Command());
            // Two reads: the failure was not cached, and the success was.
            Assert.Equal(2, reads);
        }

        [Fact]
        public void AnIdentifyCommandIsMadeFromAVendorDataBlock()
        {
            // The block holds only the application id, as an unsigned 42.
            var identify = PRINOZO.FCP.Protocols.Commands.Implementations.VendorDataBlockIdentifyCommand.CreateIfSupportedFor(
                new Dictionary<string, object> { ["Application ID"] = 42u });

            Assert.Equal(42, identify.IdentifyApplicationId());
        }

        /// <summary>
        /// The hearing aid's programming service behind the project's packet transport interface: it
        /// joins the payloads of one request and answers the protocol-version (0x03) and
        /// capabilities (0x01) commands, or reports a disconnect with the replies received so far.
        /// </summary>
        private sealed class DeviceStandIn : IPacketTransport
        {
            /// <summary>
            /// Each packet the processor handed over, in order, across all calls.
            /// </summary>
            public List<Packet> Received { get; } = new List<Packet>();

            /// <summary>
            /// When set, every call throws a disconnect carrying these per-service replies, even if
            /// it is empty.
            /// </summary>
            public IReadOnlyDictionary<PiccoloServiceType, byte[]> DisconnectWith { get; set; }

            /// <summary>The whole reply to a request, where a test gives one.</summary>
            public byte[] Reply { get; set; }

            /// <summary>
            /// Subscriptions are accepted and dropped, so no notification is ever raised.
            /// </summary>
            public event EventHandler<IPiccoloEventNotification> PiccoloEventReceived { add { } remove { } }

            public event EventHandler<IMultimodalNotification> MultimodalNotificationReceived { add { } remove { } }

            public event EventHandler<PRINOZO.FCP.Protocols.Piccolo.Generated.IIssBaseStreamV1Notification> IsochronousStreamResponseReceived { add { } remove { } }

            public Task<byte[]> ProcessPacketsAsync(IEnumerable<Packet> packets, CancellationToken cancellationToken = default)
            {
                // The packets are listed once, so the recorded packets and the joined payload come
                // from the same enumeration.
                var request = packets.ToList();
                Received.AddRange(request);
                // The disconnect is checked before Reply, so it takes effect whatever reply is
                // set.
                if (DisconnectWith != null)
                {
                    throw new PiccoloClientDisconnectedException("device disconnected", DisconnectWith);
                }
                // A fixed reply is returned as given, whatever commands were sent.
                if (Reply != null)
                {
                    return Task.FromResult(Reply);
                }
                // Without a fixed reply, each payload byte is treated as a one-byte command and
                // answered in turn.
                var reply = new List<byte>();
                foreach (var commandByte in request.SelectMany(p => p.Payload))
                {
                    // 0x03 gets the version reply; any other byte gets the capabilities reply. A
                    // payload {0x03,0x01} thus gives {4,3,0,7,1,2,9,1}.
                    reply.AddRange(commandByte == 0x03 ? new byte[] { 4, 3, 0, 7, 1 } : new byte[] { 2, 0b0000_1001, 0b0000_0001 });
                }
                return Task.FromResult(reply.ToArray());
            }

            /// <summary>
            /// An empty stream: the awaited completed task makes this a valid async iterator that
            /// yields nothing.
            /// </summary>
            public async IAsyncEnumerable<IReadOnlyList<byte>> GetStreamAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
            {
                await Task.CompletedTask;
                yield break;
            }

            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// The hearing aid on the I2C bus: it takes checksummed request packets, acknowledges each
    /// packet of a request but the last with an empty reply, joins the request's payloads, and
    /// answers the protocol version (0x03), firmware version (0x05), the capability queries and
    /// event subscriptions; event notifications it raises follow the reply; a polled header with
    /// service 0 says it has nothing to send. Aids of the other tests answer more commands.
    /// </summary>
    internal class PiccoloAid : II2CDevice
    {
        /// <summary>
        /// Replies waiting to be read, each sent as a header read followed by a payload read.
        /// </summary>
        private readonly Queue<(PiccoloServiceType Service, byte[] Payload)> _replies = new Queue<(PiccoloServiceType, byte[])>();
        /// <summary>
        /// Notifications queued by Notify, held until the next complete request is answered.
        /// </summary>
        private readonly List<byte[]> _events = new List<byte[]>();
        /// <summary>
        /// Payload bytes of a multi-packet request still in progress, per service, until its last
        /// packet arrives.
        /// </summary>
        private readonly Dictionary<PiccoloServiceType, List<byte>> _requests = new Dictionary<PiccoloServiceType, List<byte>>();
        /// <summary>
        /// The payload of the reply whose header was just read; the next Read returns it.
        /// </summary>
        private byte[] _pendingPayload;
        /// <summary>
        /// The last header sent, kept so a retry request can send it again.
        /// </summary>
        private byte[] _lastHeader;
        /// <summary>
        /// Set by a retry request so the next Read sends _lastHeader again.
        /// </summary>
        private bool _resendHeader;
        /// <summary>
        /// Set by the identify write so the next Read answers with the application id.
        /// </summary>
        private bool _identifying;

        /// <summary>
        /// Each completed request (service and joined payload), in order of completion.
        /// </summary>
        public List<(PiccoloServiceType Service, byte[] Payload)> Requests { get; } = new List<(PiccoloServiceType, byte[])>();

        /// <summary>Replies whose header goes out with a broken checksum once, before the host asks again.</summary>
        public int CorruptedHeaders { get; set; }

        /// <summary>
        /// How many retry requests the host has sent.
        /// </summary>
        public int RetryRequests { get; private set; }

        public bool Write(byte address, byte[] data)
        {
            // Locking on Requests serializes Write and Read over the shared queues and flags.
            lock (Requests)
            {
                // A one-byte write can't be a packet, which needs a three-byte header and two
                // checksum bytes, so 0x05 alone is read as identify.
                if (data.Length == 1 && data[0] == 0x05)
                {
                    // the identify command, before any packet: the reply is the application id
                    _identifying = true;
                    return true;
                }
                // Parsing the header first gives the service, the payload size and the
                // more-follows flag used below.
                var header = PacketHeader.Create(data);
                // Header checksum: bytes 3 and 4, high byte first; a mismatch fails the test
                // through Assert.
                Assert.Equal(Checksum(data.Take(3)), data.Skip(3).Take(2));
                // The host asks for a resend with a NegativeAcknowledgment header, which has no
                // payload to collect.
                if (header.Service == PiccoloServiceType.NegativeAcknowledgment)
                {
                    // the host's retry request: the last header is sent again
                    RetryRequests++;
                    _resendHeader = true;
                    return true;
                }
                // The payload starts after the header and its checksum (5 bytes); Take stops at
                // whatever bytes were actually written.
                var payload = data.Skip(5).Take(header.PayloadSize).ToArray();
                if (payload.Length > 0)
                {
                    // Empty packets carry no payload checksum, so it is checked only when there is
                    // a payload.
                    Assert.Equal(Checksum(payload), data.Skip(5 + payload.Length).Take(2));
                }
                // Starts a request buffer for a service on its first packet.
                if (!_requests.TryGetValue(header.Service, out var request))
                {
                    _requests[header.Service] = request = new List<byte>();
                }
                request.AddRange(payload);
                // Non-final packets are answered with an empty reply, so the host's read gets a
                // zero-size header, while the request keeps collecting.
                if (header.IsIncompleteMultiPacketTransmission)
                {
                    _replies.Enqueue((header.Service, new byte[0]));
                    return true;
                }
                // Removing the buffer makes the next request on this service start empty.
                _requests.Remove(header.Service);
                Requests.Add((header.Service, request.ToArray()));
                _replies.Enqueue((header.Service, Answer(header.Service, request)));
                // Events go after the reply so the host reads its answer before any notification.
                _events.ForEach(e => _replies.Enqueue((PiccoloServiceType.EventNotification, e)));
                _events.Clear();
                return true;
            }
        }

        /// <summary>
        /// Read returns what the host asks for in priority order: identify answer, resent header,
        /// pending payload, next queued header, else an empty header.
        /// </summary>
        public byte[] Read(byte address, int count)
        {
            lock (Requests)
            {
                // The identify answer: the wired Piccolo application id and a zero byte.
                if (_identifying)
                {
                    _identifying = false;
                    return new byte[] { (byte)PRINOZO.FCP.Protocols.ApplicationId.PiccoloWired, 0 };
                }
                // The payload of the resent reply is still pending, so it follows the good header.
                if (_resendHeader)
                {
                    _resendHeader = false;
                    return WithChecksum(_lastHeader);
                }
                // The payload of the header read just before, with its own checksum.
                if (_pendingPayload != null)
                {
                    var payload = _pendingPayload;
                    _pendingPayload = null;
                    return WithChecksum(payload);
                }
                if (_replies.Count == 0)
                {
                    // A three-byte zero header with its checksum: service 0, nothing to send.
                    return WithChecksum(new byte[3]);
                }
                var (service, reply) = _replies.Dequeue();
                // An empty reply (a packet acknowledgment) has no payload read after its header.
                _pendingPayload = reply.Length > 0 ? reply : null;
                // The header is kept without the corruption applied below, so a resend goes out
                // intact.
                _lastHeader = new PacketHeader(service, reply.Length).ToArray();
                var sent = WithChecksum(_lastHeader);
                // Corrupts the given number of outgoing headers, one per reply, counting down.
                if (CorruptedHeaders > 0)
                {
                    CorruptedHeaders--;
                    // Byte 4 is the low checksum byte; flipping it breaks the checksum and leaves
                    // the header bytes intact.
                    sent[4] ^= 0xFF;
                }
                return sent;
            }
        }

        /// <summary>An event notification (its group, id and payload, the payload's length first) sent after the reply.</summary>
        protected void Notify(PiccoloEventGroupId group, byte id, IEnumerable<byte> payload) => _events.Add(new[] { (byte)group, id }.Concat(payload).ToArray());

        /// <summary>A capability set as the aid answers it: its length, then the bits of the supported commands.</summary>
        protected static byte[] Set(params int[] bits)
        {
            // Bitmap bytes: at least two, or enough for the highest bit, plus one for the length.
            // Set(21,22) gives 22/8+1=3 bitmap bytes; Set() gives 2, since DefaultIfEmpty supplies
            // 0.
            var set = new byte[Math.Max(2, bits.DefaultIfEmpty().Max() / 8 + 1) + 1];
            // The first byte counts the bitmap bytes after it.
            set[0] = (byte)(set.Length - 1);
            // Bit n goes into bitmap byte n/8 at position n%8; Set(21,22) therefore yields
            // {3,0,0,0x60}.
            Array.ForEach(bits, bit => set[1 + bit / 8] |= (byte)(1 << bit % 8));
            return set;
        }

        /// <summary>
        /// Sixteen capability sets: the file system's (first) with the exception log and trace reads, the device's
        /// (second) with the protocol and firmware versions, fitting compatibility and programming mode, the event
        /// notifications' (seventh) with subscribing, the system's (fourteenth) with the up time, the user interface's
        /// (fifteenth) with the V2 feature command, the logical parameters' (sixteenth) with reading a parameter by id.
        /// </summary>
        protected virtual byte[] Capabilities(int set) => set switch
        {
            0 => Set(21, 22), 1 => Set(3, 5, 6, 8), 6 => Set(5), 13 => Set(27), 14 => Set(12), 15 => Set(17), _ => Set(),
        };

        /// <summary>
        /// Virtual, so other tests' aids can answer more services or commands.
        /// </summary>
        protected virtual byte[] Answer(PiccoloServiceType service, List<byte> request)
        {
            // A supervisor request gets two empty capability sets, {2,0,0} twice.
            if (service == PiccoloServiceType.Supervisor)
            {
                return Set().Concat(Set()).ToArray();
            }
            // the commands of one request, answered in turn
            var reply = new List<byte>();
            // Each step moves by the length AnswerCommand reports, so a command that consumes the
            // rest of the request ends the loop.
            for (var at = 0; at < request.Count;)
            {
                var (length, answer) = AnswerCommand(request, at);
                reply.AddRange(answer);
                at += length;
            }
            return reply.ToArray();
        }

        /// <summary>The length of the command at <paramref name="at"/> and the aid's answer to it.</summary>
        private (int Length, byte[] Answer) AnswerCommand(List<byte> request, int at)
        {
            // The bytes from this command to the end of the request, used by commands that consume
            // everything after them.
            var rest = request.Count - at;
            switch (request[at])
            {
                case 0x03: return (1, new byte[] { 4, 3, 0, 7, 1 });
                case 0x05: return (1, new byte[] { 7, 2, 1, 3, 0x01, 0x02 });
                // fitting compatibility: six bytes
                case 0x06: return (1, new byte[] { 6, 1, 2, 3, 4, 5, 6 });
                // programming mode: granted
                case 0x08: return (3, new byte[] { 0 });
                // up time: 60 seconds
                case 0x10 when request[at + 1] == 27: return (2, new byte[] { 0, 0, 0, 60 });
                // This request is consumed to its end and gets an empty answer; PiccoloWiredTests
                // expects it while the protocol opens.
                case 0x19 when request[at + 1] == 0x05: return (rest, new byte[0]);
                // a feature request (user interface, exec feature V2): success and the request id
                case 0x12 when request[at + 1] == 0x0B: return (3 + (request[at + 2] & 0x0F), new byte[] { 0x00, 0x07 });
                // The capability query consumes the rest of the request and answers with all
                // sixteen sets in order, calling the overridable Capabilities.
                case 0x21: return (rest, Enumerable.Range(0, 16).SelectMany(Capabilities).ToArray());
                // the exception trace: none
                case 0x27: return (11, new byte[] { 0, 0, 2, 0, 0 });
                // the exception log: no records
                case 0x32: return (9, new byte[] { 0, 0, 0, 0, 1, 0 });
                // a parameter by id: the value 3
                case 0x51: return (5, new byte[] { 0, 0, 0, 0, 3 });
            }
            // Any other command fails the test with the whole request in hex, rather than getting
            // a made-up answer.
            throw new InvalidOperationException($"Unexpected request {BitConverter.ToString(request.ToArray())}");
        }

        /// <summary>
        /// The two checksum bytes, high byte first, from the library's shared generator truncated
        /// to 16 bits.
        /// </summary>
        protected static byte[] Checksum(IEnumerable<byte> bytes)
        {
            var checksum = (ushort)ChecksumGenerator.Common.GenerateChecksum(bytes);
            return new[] { (byte)(checksum >> 8), (byte)checksum };
        }

        /// <summary>
        /// Appends the checksum so each header or payload read carries its own two checksum bytes.
        /// </summary>
        private static byte[] WithChecksum(byte[] bytes) => bytes.Concat(Checksum(bytes)).ToArray();
    }

    /// <summary>
    /// Parameter access on a Piccolo hearing aid behind the HiPro programmer: the protocol made by the
    /// program's protocol factory for its application id, over the wired packet transport and the
    /// checksum-protected connection, and a command sent through it.
    /// </summary>
    [Collection("ProgrammersTests")]
    public class PiccoloWiredTests
    {
        /// <summary>The protocol as the program makes it for a wired Piccolo aid on the left side of the HiPro.</summary>
        internal static async Task<IPiccoloProtocol> OpenProtocolAsync(PRINOZO.FCP.Programmers.IProgrammerConnection programmerConnection)
        {
            // The connection is cast to the wired-device interface and the left side opened,
            // matching the slot the tests fill.
            var device = ((PRINOZO.FCP.Programmers.Connection.ICanOpenWiredDeviceConnection)programmerConnection).OpenDeviceConnection(Side.Left);
            // The protocol is made for the wired Piccolo application id and cast to
            // IPiccoloProtocol, so a different protocol type fails here.
            return (IPiccoloProtocol)await FirmwareProtocolFactory.Common.CreateProtocolAsync(device, (int)PRINOZO.FCP.Protocols.ApplicationId.PiccoloWired, null, false);
        }

        internal static async Task<PRINOZO.FCP.Programmers.IProgrammerConnection> OpenProgrammerAsync()
        {
            // Assert.Single requires exactly one programmer to be discovered with the box
            // attached.
            var programmer = Assert.Single(await new HiProProgrammerDetector().DiscoverHardwareProgrammersAsync(Logger.Common().BindCategory(nameof(PiccoloWiredTests)), null));
            return await programmer.OpenAsync(null, Logger.Common());
        }

        [Fact(Timeout = 60000)]
        public async Task TheFactoryMakesAPiccoloProtocolForItsApplicationIdAndACommandGoesThroughItToTheAid()
        {
            var aid = new PiccoloAid();
            // ProgrammingBox is static and shared by the tests in this collection; the finally
            // block sets Attached back to false.
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, aid);
            try
            {
                using var programmerConnection = await OpenProgrammerAsync();
                using var protocol = await OpenProtocolAsync(programmerConnection);
                var firmwareVersion = await protocol.Services.Programming.Device.GetFirmwareVersionV1.GetFirmwareVersionAsync();

                Assert.Equal(new Version(3, 0, 7, 1), protocol.Services.ProtocolVersion);
                // The aid's reply {7,2,1,3,0x01,0x02}: its last two bytes, high byte first, form
                // 0x0102.
                Assert.Equal(new FirmwareVersion(7, 2, 1, 3, 0x0102), firmwareVersion);
                // The protocol sends a request beginning 0x19 0x05 while it opens.
                Assert.Contains(aid.Requests, r => r.Service == PiccoloServiceType.Programming && r.Payload.Take(2).SequenceEqual(new byte[] { 0x19, 0x05 }));
                // The firmware version request goes out as the single byte 0x05 and is the last
                // request.
                Assert.Equal(new byte[] { 0x05 }, aid.Requests.Last().Payload);
            }
            finally
            {
                ProgrammingBox.Attached = false;
            }
        }

        [Fact(Timeout = 60000)]
        public async Task AFeatureCommandCarriesOneFlagsByteAsItsLengthSaysAndItsReplyIsParsed()
        {
            var aid = new PiccoloAid();
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, aid);
            try
            {
                using var programmerConnection = await OpenProgrammerAsync();
                using var protocol = await OpenProtocolAsync(programmerConnection);

                // The flags value, feature id and argument are packed into the request checked
                // below.
                var reply = await protocol.Services.Programming.Device.UserInterface.ExecFeatureV2.ExecFeatureAsync(
                    PRINOZO.FCP.Protocols.Piccolo.Generated.UiExecFeatureV2Flags.InhibitIndicator, PRINOZO.FCP.Protocols.Piccolo.Generated.FeatureIds.MuteTinnitusV1, 1);

                // length 4: one flags byte, the feature id (1083, the tinnitus mute) and its argument
                Assert.Equal(new byte[] { 0x12, 0x0B, 0x04, 0x01, 0x04, 0x3B, 0x01 }, aid.Requests.Last().Payload);
                // The aid answers 0x00 then 0x07, decoded as Success and request id 7.
                Assert.Equal(PRINOZO.FCP.Protocols.Piccolo.Generated.UiErrorCodes.Success, reply.ReturnCode);
                Assert.Equal(7, reply.RequestId);
            }
            finally
            {
                ProgrammingBox.Attached = false;
            }
        }

        /// <summary>The aid's side of the wire as reads answered in turn, whatever the host writes; none left is no answer.</summary>
        private sealed class ScriptedAid : II2CDevice
        {
            /// <summary>
            /// Byte arrays returned by the aid's Read calls, oldest first.
            /// </summary>
            public readonly Queue<byte[]> Reads = new Queue<byte[]>();

            /// <summary>
            /// Writes are accepted and ignored, including the host's retry request.
            /// </summary>
            public bool Write(byte address, byte[] data) => true;

            /// <summary>
            /// Null once the queue is empty.
            /// </summary>
            public byte[] Read(byte address, int count) => Reads.Count > 0 ? Reads.Dequeue() : null;
        }

        /// <summary>
        /// The checksum layout PiccoloAid uses: the 16-bit checksum high byte first, after the
        /// bytes.
        /// </summary>
        private static byte[] WithChecksum(params byte[] bytes)
        {
            var checksum = (ushort)ChecksumGenerator.Common.GenerateChecksum(bytes);
            return bytes.Concat(new[] { (byte)(checksum >> 8), (byte)checksum }).ToArray();
        }

        [Fact(Timeout = 60000)]
        public async Task AThreeBytePayloadWithABrokenChecksumIsAskedForAgainAndReturnedNotReadAsAHeader()
        {
            var payload = new byte[] { 0x01, 0x00, 0x03 };
            // The payload {1,0,3} could also be read as a header, which is the case this test
            // covers.
            var broken = WithChecksum(payload);
            // Corrupts the low checksum byte, as PiccoloAid does for headers.
            broken[4] ^= 0xFF;
            var aid = new ScriptedAid();
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, aid);
            try
            {
                using var programmerConnection = await OpenProgrammerAsync();
                var device = ((PRINOZO.FCP.Programmers.Connection.ICanOpenWiredDeviceConnection)programmerConnection).OpenDeviceConnection(Side.Left);
                using var connection = new ChecksumProtectedDeviceConnection(Logger.Common(), device, new RetryRequestPacketFactory());
                // the payload broken, then, after the host's retry request, the reply again: its header and its payload
                foreach (var read in new[] { broken, WithChecksum(new PacketHeader(PiccoloServiceType.Programming, 3).ToArray()), WithChecksum(payload) })
                {
                    // Queued in the order ReceiveAsync must read them: broken payload, resent
                    // header, good payload.
                    aid.Reads.Enqueue(read);
                }

                // The three-byte payload is returned and not read as a header.
                Assert.Equal(payload, await connection.ReceiveAsync(3));
                // All three reads were used, so the connection asked again rather than stopping at
                // the broken read.
                Assert.Empty(aid.Reads);
            }
            finally
            {
                ProgrammingBox.Attached = false;
            }
        }

        [Fact(Timeout = 60000)]
        public async Task AReplyHeaderWithABrokenChecksumIsAskedForAgainAndTheCommandStillCompletes()
        {
            var aid = new PiccoloAid();
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, aid);
            try
            {
                using var programmerConnection = await OpenProgrammerAsync();
                using var protocol = await OpenProtocolAsync(programmerConnection);

                // Set after the protocol is open, so only the firmware version reply's header is
                // corrupted.
                aid.CorruptedHeaders = 1;
                var firmwareVersion = await protocol.Services.Programming.Device.GetFirmwareVersionV1.GetFirmwareVersionAsync(true);

                Assert.Equal(new FirmwareVersion(7, 2, 1, 3, 0x0102), firmwareVersion);
                // Exactly one retry request: the resent header was good and the command completed.
                Assert.Equal(1, aid.RetryRequests);
            }
            finally
            {
                ProgrammingBox.Attached = false;
            }
        }
    }
}
