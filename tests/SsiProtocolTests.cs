/*
 * Tests the wired protocol layer against an in-memory simulated hearing aid. Commands, strategies
 * and providers are first wired to each other by the dependency resolver, then filtered by the
 * device's capabilities. Later tests ask the collection for interfaces. Bytes written through
 * write strategies are read back through read strategies. The simulated bank's bounds and window
 * growth are checked. A recording executor captures the wire bytes of a fitting-session command.
 * The read and write commands of one simulated device share their dictionaries, so what one writes
 * the other sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SimulatorProtocol;
using PRINOZO.FCP.Protocols.SimulatorProtocol.Commands;
using PRINOZO.FCP.Protocols.SSI.Marconi.Wireless;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;
using Xunit;

namespace ProFit.Tests.SsiProtocol
{
    public class SsiProtocolTests
    {
        /// <summary>
        /// A logger that drops everything, passed wherever a command or the resolver needs one.
        /// </summary>
        private static readonly ICategorizedLogger Log = DiscardCategorizedLogger.Common;

        /// <summary>
        /// The program's simulated hearing aid: one memory bank shared by the simulator's read and
        /// write commands, with 2-byte words.
        /// </summary>
        private static (ArrayBackedReadDataCommand Read, ArrayBackedWriteDataCommand Write, Dictionary<MemoryIdentifier, MemoryProperties> Banks) SimulatedDevice()
        {
            var banks = new Dictionary<MemoryIdentifier, MemoryProperties> { [MemoryIdentifier.Eeprom] = new MemoryProperties(3, 2) };
            // The bank starts with nothing stored, 256 bytes long, with its stored window at
            // offset 0, so unwritten addresses read as zero.
            var memory = new Dictionary<MemoryIdentifier, SimulatedMemoryBank> { [MemoryIdentifier.Eeprom] = new SimulatedMemoryBank(new byte[0], 256, 0) };
            // Read and write get the same dictionary objects; swapping a bank in one swaps it for
            // both.
            var read = new ArrayBackedReadDataCommand { MemoryBankDictionary = memory, MemoryProperties = banks };
            var write = new ArrayBackedWriteDataCommand { MemoryBankDictionary = memory, MemoryProperties = banks };
            return (read, write, banks);
        }

        /// <summary>
        /// The command set as the SSI protocols build it: dependencies resolved across the
        /// commands, then kept by the device's capabilities.
        /// </summary>
        private static CapabilityConstrainedCommandCollection CommandSet(HashSet<Capability> capabilities, params object[] commands)
        {
            // Dependencies must be resolved before the collection is built; the collection then
            // keeps only what the capability set allows.
            DependencyResolver.Resolve(commands, logger: Log);
            return new CapabilityConstrainedCommandCollection(capabilities, Log, commands);
        }

        [Fact]
        public void ParameterBytesWrittenThroughTheWriteStrategiesAreReadBackThroughTheReadStrategy()
        {
            var device = SimulatedDevice();
            var commands = CommandSet(new HashSet<Capability> { Capability.Read, Capability.Write },
                device.Read, device.Write, new SimulatorMemoryBankPropertyProvider(device.Banks),
                new GapEliminatingReadStrategy(), new SupportedWriteStrategiesCollection(new ModifiedRangesWriteStrategy()),
                new SimulatorGetCapabilitiesCommand());

            // Four bytes at 0x10 are two whole 2-byte words, which the simulated device accepts.
            var written = new BufferSegmentCollection(new BufferSegment(0x10, new byte[] { 0x12, 0x34, 0x56, 0x78 }));
            // Each strategy returns null when it cannot handle the ranges. Survivors are ordered
            // by the transactions' own comparison, and the first is committed.
            var transaction = commands.GetComponent<ISupportedWriteStrategiesCollection>().SupportedWriteStrategies
                .Select(s => s.CreateWriteTransactionIfValid(MemoryIdentifier.Eeprom, written, new AddressRangeCollection(written), false))
                .Where(t => t != null).OrderBy(t => t).First();
            transaction.Commit();

            var read = commands.GetComponent<IReadStrategy>().Read(MemoryIdentifier.Eeprom, new AddressRangeCollection(written), false);

            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, read.Single().Data);
            // The bank converts to a byte array, so the stored bytes are checked directly and not
            // through the read strategy.
            byte[] bank = device.Write.MemoryBankDictionary[MemoryIdentifier.Eeprom];
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, bank.Skip(0x10).Take(4).ToArray());
        }

        [Fact]
        public void SimulatedDeviceRejectsPartialWordsAndOffsetsBeyondTwentyFourBits()
        {
            var device = SimulatedDevice();

            // Three bytes is not a whole number of 2-byte words.
            Assert.Throws<InvalidOperationException>(() => device.Write.Write(new byte[] { 1, 2, 3 }, MemoryIdentifier.Eeprom, 0));
            // 0x1000000 is 2^24, the first offset that does not fit in 24 bits, and is refused as
            // out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => device.Write.Write(new byte[] { 1, 2 }, MemoryIdentifier.Eeprom, 0x1000000));
            // Offset 128 fits in 24 bits and lies inside the 256-byte bank, yet this write is
            // expected to be refused as an invalid operation.
            Assert.Throws<InvalidOperationException>(() => device.Write.Write(new byte[] { 1, 2 }, MemoryIdentifier.Eeprom, 128));
        }

        [Fact]
        public void SimulatedMemoryBankGrowsItsStoredWindowAndReadsZeroOutsideIt()
        {
            // Bytes 7 and 8 are stored from offset 10 in a 16-byte bank.
            var bank = new SimulatedMemoryBank(new byte[] { 7, 8 }, 16, 10);

            // Writing below the window extends it down to index 7, filling indexes 8 and 9 with
            // zeros: {5, 0, 0, 7, 8}.
            bank[7] = 5;

            Assert.Equal(7, bank.BackingDataOffset);
            Assert.Equal(new byte[] { 5, 0, 0, 7, 8 }, bank.BackingData.ToArray());
            // Index 15 is inside the bank but past the stored window, so it reads zero; 16 equals
            // the size and throws.
            Assert.Equal(0, bank[15]);
            Assert.Throws<ArgumentOutOfRangeException>(() => bank[16]);
        }

        [Fact]
        public void MemoryModelReadsAnOffsetBufferAndFindsRangesInTouchingEntriesAndEveryBank()
        {
            // The buffer's bytes start at 0x10, yet the index given to ReadToEnd counts from the
            // first array byte, so 1 returns {2, 3, 4}.
            var buffer = new ArrayBackedRandomAccessBuffer(new byte[] { 1, 2, 3, 4 }, 0x10);
            Assert.Equal(new byte[] { 2, 3, 4 }, buffer.ReadToEnd(1));

            // The three ranges meet edge to edge, and the small range inside them must still be
            // found.
            var touching = AddressRangeCollection.CreateFromDiscreteRanges(new[] { new AddressRange(0, 2), new AddressRange(2, 2), new AddressRange(4, 2) });
            Assert.True(touching.Contains(new AddressRange(1, 1)));

            // The bank named ERAM must report itself volatile.
            Assert.True(MemoryIdentifier.ByName("ERAM").IsVolatile);
        }

        [Fact]
        public void WriteStrategyCollectionNeedsAStrategy()
        {
            // A write-strategy collection with no strategies is refused at construction.
            Assert.Throws<ArgumentException>(() => new SupportedWriteStrategiesCollection());
        }

        [Fact]
        public async Task FittingSessionIsSetWithItsWireByteOnlyForSupportedTypes()
        {
            var connection = new RecordingSlaveCommandExecutor();
            // Only None and PC are listed as supported session types.
            var command = new SetFittingSessionStatusCommand(new[] { FittingSessionType.None, FittingSessionType.PC });
            // The executor, a 2-byte status buffer and the logger are offered as components the
            // command can resolve.
            var commands = CommandSet(new HashSet<Capability> { Capability.EnableFittingSession }, command, connection, new StatusBuffer(2), Log);
            var fittingSession = commands.GetComponent<ISetFittingSessionStatusCommand>();

            await fittingSession.SetFittingSessionAsync(FittingSessionType.PC);

            // Setting PC sends exactly one slave command of 0x09 followed by 0x01.
            Assert.Equal(new byte[] { 0x09, 0x01 }, connection.Sent.Single());
            // Thrown by the call itself, before any task exists, so nothing reaches the device.
            Task notSent = null;
            // MobileBasic is not in the supported list.
            var error = Record.Exception(() => { notSent = fittingSession.SetFittingSessionAsync(FittingSessionType.MobileBasic); });
            Assert.IsType<InvalidOperationException>(error);
            Assert.Null(notSent);
            Assert.Single(connection.Sent);
        }

        [Fact]
        public void CapabilityDependentCommandsAreLeftOutWhenTheDeviceLacksTheCapability()
        {
            // The same components, but with only Read allowed, so the fitting-session command is
            // dropped and its lookup yields null.
            var commands = CommandSet(new HashSet<Capability> { Capability.Read },
                new SetFittingSessionStatusCommand(), new RecordingSlaveCommandExecutor(), new StatusBuffer(2), Log);

            Assert.Null(commands.GetComponent<ISetFittingSessionStatusCommand>());
        }

        [Fact]
        public void SimulatedDeviceStoresAndReadsEachRangeAtItsAddress()
        {
            var device = SimulatedDevice();
            // Its stored window holds {7, 8} at 0x20; replacing the device's bank also replaces it
            // for the write command.
            var bank = new SimulatedMemoryBank(new byte[] { 7, 8 }, 256, 0x20);
            device.Read.MemoryBankDictionary[MemoryIdentifier.Eeprom] = bank;
            var strategy = new SimulatorReadStrategy();
            // Only the strategy, the read command and the bank-property provider are wired; no
            // capability filtering takes part.
            DependencyResolver.Resolve(new object[] { strategy, device.Read, new SimulatorMemoryBankPropertyProvider(device.Banks) }, logger: Log);

            // A segment below the stored window is stored as the indexer stores it.
            bank.SetData(new BufferSegmentCollection(new BufferSegment(0x10, new byte[] { 1, 2 })));
            // Two ranges that are not adjacent come back as separate segments, matched below by
            // their start address.
            var read = strategy.Read(MemoryIdentifier.Eeprom, new AddressRangeCollection(new[] { new AddressRange(0x10, 2), new AddressRange(0x20, 2) }), false);

            Assert.Equal(new byte[] { 1, 2 }, read.Single(s => s.Location.ByteIndex == 0x10).Data);
            Assert.Equal(new byte[] { 7, 8 }, read.Single(s => s.Location.ByteIndex == 0x20).Data);
        }

        [Fact]
        public void WirelessStatisticsKeepTheirSixteenBitCountersThroughTheDeviceLayout()
        {
            // 300 and 301 do not fit in 8 bits, so getting them back unchanged shows the counters
            // keep at least 16 bits.
            var statistics = WirelessStatisticsParameterDefinition2.Common.QuantizeValue(
                new WirelessStatistics { PacketsReceived = 300, PacketsTransmitted = 301, BroadcastPacketsReceived = 2 }, null);

            Assert.Equal(300, statistics.PacketsReceived);
            Assert.Equal(301, statistics.PacketsTransmitted);
            Assert.Equal(2, statistics.BroadcastPacketsReceived);
        }

        /// <summary>
        /// Records the slave commands a command sends to the device.
        /// </summary>
        private sealed class RecordingSlaveCommandExecutor : ICanExecuteSlaveCommand
        {
            /// <summary>
            /// Every formatted slave command, in the order it was sent.
            /// </summary>
            public List<byte[]> Sent { get; } = new List<byte[]>();

            public int SlaveCommandBufferLength => 64;

            public void ExecuteSlaveCommand(byte[] formattedSlaveCommand, bool expectResponse = true) => Sent.Add(formattedSlaveCommand);

            /// <summary>
            /// Records synchronously and returns a completed task, so awaiting callers finish at
            /// once.
            /// </summary>
            public Task ExecuteSlaveCommandAsync(byte[] formattedSlaveCommand, bool expectResponse = true)
            {
                Sent.Add(formattedSlaveCommand);
                return Task.CompletedTask;
            }
        }
    }
}
