/*
 * Drives the native protocol against SimulatedChip, a debug port at I2C address 0x60 registered on
 * the left side of the static ProgrammingBox. WithChipAsync attaches the chip, discovers the
 * single HiPro programmer and opens it. It then opens a wired connection to the left side, runs
 * the test body and detaches the box again. The chip keeps memory banks and status flags that the
 * protocol's commands change. xUnit runs the tests of one collection one after another, which the
 * shared static box needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.HiPro;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.DeviceNative.Ezairo;
using WiredProgrammerBox;
using Xunit;

namespace ProFit.Tests.Ezairo
{
    /// <summary>
    /// Parameter access on a chip reached through its debug port: the HiPro programmer found and opened as the
    /// program does, the native protocol made on its wired connection, memory written and read.
    /// </summary>
    [Collection("ProgrammersTests")]
    public class EzairoProtocolTests
    {
        /// <summary>
        /// The chip's debug port at I2C address 0x60: status flags as EzairoStatus reads them,
        /// memory banks by ID, and a memory lock that the jump ROM unlock routine opens.
        /// </summary>
        private sealed class SimulatedChip : II2CDevice
        {
            /// <summary>
            /// Memory banks by ID, each 1024 bytes, created the first time one is touched.
            /// </summary>
            private readonly Dictionary<int, byte[]> _banks = new Dictionary<int, byte[]>();
            /// <summary>
            /// The DSP starts out running; command 0x50 stops it and 0x47 restarts it.
            /// </summary>
            private bool _running = true;
            private bool _breakpointEnabled;
            private bool _breakpointHit;
            /// <summary>
            /// Bytes queued by a read command for the next Read. Any other write clears them, so
            /// Read then returns the status instead.
            /// </summary>
            private byte[] _pendingRead;

            /// <summary>
            /// When false, the unlock command never opens memory.
            /// </summary>
            public bool Unlockable { get; set; } = true;

            public bool MemoryAccessAllowed { get; private set; }

            public bool Write(byte address, byte[] data)
            {
                if (address != 0x60)
                {
                    return false;
                }

                // Every write clears a pending read, including one whose command the switch
                // ignores.
                _pendingRead = null;
                switch (data[0])
                {
                    case 0x50: _running = false; break;
                    case 0x47: _running = true; break;
                    // A second byte of 1 enables the breakpoint and any other value disables it;
                    // either way a previous hit is cleared.
                    case 0x4B: _breakpointEnabled = data[1] == 1; _breakpointHit = false; break;
                    case 0x4A:
                        // Memory opens unless the second byte is 0x09 or the chip can't be
                        // unlocked. A later 0x4A that fails either test closes it again.
                        MemoryAccessAllowed = data[1] != 0x09 && Unlockable;
                        // The unlock routine stops at an enabled breakpoint.
                        _breakpointHit = _breakpointEnabled;
                        break;
                    // Queues the bank's bytes from the offset to the bank's end; Read hands out
                    // only as many as asked.
                    case 0x52: _pendingRead = Bank(data[1]).Skip(Offset(data)).ToArray(); break;
                    // Copies the payload after the four header bytes into the bank at the offset.
                    case 0x57: Array.Copy(data, 4, Bank(data[1]), Offset(data), data.Length - 4); break;
                }

                return true;
            }

            public byte[] Read(byte address, int count)
            {
                if (address != 0x60)
                {
                    return null;
                }

                // Status bits are 1 running, 2 breakpoint enabled, 4 breakpoint hit and 8 memory
                // access allowed. A stopped chip with open memory and no breakpoint reads 8.
                var status = (byte)((_running ? 1 : 0) | (_breakpointEnabled ? 2 : 0) | (_breakpointHit ? 4 : 0) | (MemoryAccessAllowed ? 8 : 0));
                // Without a pending read, the answer is the status byte followed by a zero, cut to
                // the count asked.
                return (_pendingRead ?? new byte[] { status, 0 }).Take(count).ToArray();
            }

            private byte[] Bank(byte flags)
            {
                // Bits 2 and 3 of the flags byte select one of four banks.
                var id = (flags >> 2) & 0x3;
                return _banks.TryGetValue(id, out var bank) ? bank : _banks[id] = new byte[0x400];
            }

            /// <summary>
            /// Bytes 2 and 3 form a big-endian word address, scaled by the low two flag bits plus
            /// one. Address 0x0010 with flag bits 2 gives a byte offset of 16 × 3 = 48.
            /// </summary>
            private static int Offset(byte[] command) => ((command[2] << 8) | command[3]) * (((command[1] & 0x3) + 1));
        }

        private static async Task WithChipAsync(SimulatedChip chip, Func<PRINOZO.FCP.Programmers.Connection.IWiredDeviceConnection, Task> use)
        {
            // The programming box is static, so the attached chip is seen by all code until the
            // finally block detaches the box.
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, chip);
            try
            {
                // Exactly one HiPro programmer must be found.
                var programmer = Assert.Single(await new HiProProgrammerDetector().DiscoverHardwareProgrammersAsync(Logger.Common().BindCategory(nameof(EzairoProtocolTests)), null));
                using var programmerConnection = await programmer.OpenAsync(null, Logger.Common());
                // Opens the wired connection to the left side, where the chip was registered.
                using var device = ((PRINOZO.FCP.Programmers.Connection.ICanOpenWiredDeviceConnection)programmerConnection).OpenDeviceConnection(Side.Left);
                await use(device);
            }
            finally
            {
                ProgrammingBox.Attached = false;
            }
        }

        /// <summary>
        /// The test is bounded at 30 seconds.
        /// </summary>
        [Fact(Timeout = 30000)]
        public Task MemoryWrittenThroughTheNativeProtocolIsReadBack()
        {
            var chip = new SimulatedChip();
            return WithChipAsync(chip, async device =>
            {
                using var protocol = device.CreateNativeEzairoProtocol();
                Assert.NotNull(protocol);

                await protocol.GetComponent<IWriteDataCommand>().WriteAsync(new byte[] { 0x12, 0x34, 0x56 }, MemoryIdentifier.Yram, 0x10);
                var read = await protocol.GetComponent<IReadDataCommand>().ReadAsync(MemoryIdentifier.Yram, 0x10, 3);

                Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, read);
                // The protocol ran the unlock routine with a second byte other than 0x09.
                Assert.True(chip.MemoryAccessAllowed);
                // The protocol reports the DSP stopped after its memory access.
                Assert.False(protocol.GetComponent<PRINOZO.FCP.Protocols.Commands.IDspRunningStatusToggle>().IsDspRunning);
            });
        }

        [Fact(Timeout = 30000)]
        public Task AChipThatStaysLockedFailsTheAccessAndWordAddressesStayWithinSixteenBits()
        {
            return WithChipAsync(new SimulatedChip { Unlockable = false }, async device =>
            {
                using var protocol = device.CreateNativeEzairoProtocol();
                var read = protocol.GetComponent<IReadDataCommand>();

                // The unlock never opens memory, so the protocol's access check fails with
                // InvalidDataException.
                await Assert.ThrowsAsync<InvalidDataException>(() => read.ReadAsync(MemoryIdentifier.Xram, 0, 3));
                // 0x10000 needs more than the sixteen address bits the read command carries.
                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => read.ReadAsync(MemoryIdentifier.Xram, 0x10000, 3));
            });
        }

        [Fact(Timeout = 30000)]
        public async Task NoProtocolIsMadeWhenNoChipAnswersOnTheDebugPort()
        {
            // With null registered for the left side, nothing answers at address 0x60.
            await WithChipAsync(null, device =>
            {
                Assert.Null(device.CreateNativeEzairoProtocol());
                return Task.CompletedTask;
            });
        }

        [Fact(Timeout = 30000)]
        public Task TheSsiProtocolForAnApplicationIdIsFoundInTheProtocolsAssemblyFileBesideTheProgram()
        {
            return WithChipAsync(new SimulatedChip(), device =>
            {
                var factory = new SsiFirmwareProtocolFactory();
                var log = Logger.Common().BindCategory(nameof(EzairoProtocolTests));

                // Application ID 224 gives the Turing SSI protocol; ID 1 has no protocol and
                // throws.
                Assert.IsType<PRINOZO.FCP.Protocols.SSI.Turing.Wired.TuringSsiProtocol>(factory.CreateFirmwareSpecificProtocolFor(224, device, log));
                Assert.Throws<PRINOZO.FCP.Protocols.Exceptions.ApplicationIdMissingProtocolException>(() => factory.CreateFirmwareSpecificProtocolFor(1, device, log));
                return Task.CompletedTask;
            });
        }
    }
}
