/*
 * Reads the data area of a digital receiver through LamarrDigitalReceiverIdentification on a
 * simulated aid. ReceiverDevice serves all six device interfaces the reader takes. Its RIC status
 * says whether a receiver is detected, and its memory read serves byte ranges of one array as the
 * RIC NVM. The area is a 17-byte header followed by records, each a two-byte type, a two-byte
 * length and the value. The common codec factory turns these records into the fields asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;
using PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification.Implementation;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Xunit;

namespace ProFit.Tests.FirmwareServices
{
    public class DigitalReceiverIdentificationTests
    {
        /// <summary>
        /// Test stand-in of a hearing aid with a digital receiver: answers the RIC status, ENS subscription and system
        /// memory commands; the receiver data area sits in the RIC NVM only.
        /// </summary>
        private sealed class ReceiverDevice : IRicGetStatusV1Command, IEnsSubscribeV1Command, IPiccoloEventNotificationServiceNotifier,
            ISysReadMemoryV1Command, ISysWriteMemoryV1Command, IRicSetControlFlagsV1aCommand
        {
            /// <summary>
            /// Reported in the RIC status; false makes the read fail.
            /// </summary>
            private readonly bool _receiverDetected;
            private readonly byte[] _ricNvm;

            public ReceiverDevice(bool receiverDetected, byte[] ricNvm)
            {
                _receiverDetected = receiverDetected;
                _ricNvm = ricNvm;
            }

            /// <summary>
            /// Event groups the reader subscribed to, in call order; whether a call subscribed or
            /// unsubscribed is not kept.
            /// </summary>
            public List<SubscribeEventGroupIds> Subscriptions { get; } = new();
            public bool IsSupported => true;
            /// <summary>
            /// Handlers are discarded, so the device never raises a notification.
            /// </summary>
            public event EventHandler<IPiccoloEventNotification> PiccoloEventReceived { add { } remove { } }

            /// <summary>
            /// A new status is built on each call; only the receiver-detected flag varies.
            /// </summary>
            public Task<IRicGetStatusV1Response> GetStatusAsync() => Task.FromResult<IRicGetStatusV1Response>(
                new RicGetStatusV1Response(new ArraySegment<byte>(RicGetStatusV1Response.ToBytes(true, false, _receiverDetected, false, false).ToArray()), out _));

            public Task SubscribeAsync(bool subscribe, SubscribeEventGroupIds groupId, IReadOnlyList<byte> bitmap)
            {
                Subscriptions.Add(groupId);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Returns up to length bytes from address. A range past the end gives fewer bytes, and
            /// any memory space other than the RIC NVM throws.
            /// </summary>
            public Task<byte[]> ReadMemoryAsync(MemoryTargetIdsV1 spaceId, ushort length, uint address) =>
                spaceId == MemoryTargetIdsV1.RicNvm
                    ? Task.FromResult(_ricNvm.Skip((int)address).Take(length).ToArray())
                    : throw new InvalidOperationException($"No receiver data in {spaceId}.");

            public Task WriteMemoryAsync(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data) => throw new NotSupportedException();
            /// <summary>
            /// Flag changes are accepted and ignored.
            /// </summary>
            public Task SetControlFlagsAsync(bool setBitsToOne, RicSetControlFlagsV1aControlFlags controlFlags) => Task.CompletedTask;
            IPiccoloCommand<IRicGetStatusV1Response> IRicGetStatusV1Command.CreateCommand() => throw new NotSupportedException();
            public IPiccoloCommand<INullResponse> CreateCommand(bool subscribe, SubscribeEventGroupIds groupId, IReadOnlyList<byte> bitmap) => throw new NotSupportedException();
            public IPiccoloCommand<byte[]> CreateCommand(MemoryTargetIdsV1 spaceId, ushort length, uint address) => throw new NotSupportedException();
            public IEnumerable<IPiccoloCommand<INullResponse>> CreateCommands(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data) => throw new NotSupportedException();
            public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, RicSetControlFlagsV1aControlFlags controlFlags) => throw new NotSupportedException();
        }

        /// <summary>
        /// Gives a device connection whose every member returns null.
        /// </summary>
        public class WiredConnection : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
        }

        // Header (keyword 0x64A9, version 1.0, data length 27, data start 17, then memory size, page size, type, write
        // time) and two type-length-value records: Side = 1 (left) and Manufacturer = 42.
        private static readonly byte[] ReceiverDataArea =
        {
            0x64, 0xA9, 1, 0, 0, 0, 0, 27, 0, 17, 0, 1, 0, 0, 32, 0, 0,
            0, 8, 0, 1, 1,
            0, 9, 0, 1, 42,
        };

        /// <summary>
        /// One device serves all six interfaces, with a connection that does nothing and the common
        /// TLV codec factory.
        /// </summary>
        private static LamarrDigitalReceiverIdentification Create(ReceiverDevice device) =>
            new LamarrDigitalReceiverIdentification(device, device, device, device, device, device,
                deviceConnection: DispatchProxy.Create<IDeviceConnection, WiredConnection>(),
                tlvCodecFactory: ReceiverDataTypeLengthValueCodecFactory.Common);

        [Fact]
        public async Task ReadsTheReceiverDataAreaOfAnInsertedReceiver()
        {
            // The 17 header bytes plus two five-byte records give the data length of 27 in the
            // header. The records are type 8 with value 1 and type 9 with value 42.
            var device = new ReceiverDevice(receiverDetected: true, ReceiverDataArea);
            using var identification = Create(device);

            // Only the Side and Manufacturer records are asked for.
            var data = await identification.ReadDigitalReceiverInformationAsync(true, CancellationToken.None, null,
                ReceiverDataAreaType.Side, ReceiverDataAreaType.Manufacturer);

            // The side value 1 reads as left.
            Assert.Equal(Side.Left, data.ReceiverSide);
            Assert.Equal(42, data.Manufacturer);
            // The reader subscribed to the RIC event group.
            Assert.Contains(SubscribeEventGroupIds.RIC, device.Subscriptions);
        }

        // Connecting aids: a receiver with no power level field of its own (gain 50 and output 114, level 7) and an eight-digit
        // manufacturing number (12345678, read as lot 34 and serial 5678 of "0012345678").
        [Fact]
        public async Task ReadsTheLevelAndManufacturingDataOfAReceiverWithoutAPowerLevelField()
        {
            // Keeps the 17-byte header and appends three records: type 1 with 50, type 2 with 114,
            // and type 10 with the four bytes 00 BC 61 4E, which read big-endian as 12345678.
            var dataArea = ReceiverDataArea.Take(17).Concat(new byte[] { 0, 1, 0, 1, 50, 0, 2, 0, 1, 114, 0, 10, 0, 4, 0x00, 0xBC, 0x61, 0x4E }).ToArray();
            // Byte 7 is the low byte of the header's data length; 17 + 5 + 5 + 8 gives 35, which
            // fits in it.
            dataArea[7] = (byte)dataArea.Length;
            using var identification = Create(new ReceiverDevice(receiverDetected: true, dataArea));

            var data = await identification.ReadDigitalReceiverInformationAsync(true, CancellationToken.None, null, ReceiverDataAreaType.ManufacturingData);

            Assert.Equal((7, 34, "5678"), (data.PowerLevel, data.LotNumber, data.SerialNumber));
        }

        [Fact]
        public async Task RefusesToReadWhenNoReceiverIsDetected()
        {
            // The RIC status reports no receiver, and the read fails with
            // InvalidOperationException even though the data area is intact.
            using var identification = Create(new ReceiverDevice(receiverDetected: false, ReceiverDataArea));

            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                identification.ReadDigitalReceiverInformationAsync(true, CancellationToken.None, null, ReceiverDataAreaType.Side));
        }
    }
}
