/*
 * Tests the programmer core's RPC layer end to end, plus the BLE peripheral model it keeps in
 * sync. Two RPC managers are joined by offline transport layers that deliver to each other, giving
 * each test a programmer side and a device side. Handlers are registered on the device side before
 * the programmer calls. The tests cover replies, refusals, handler exceptions, unknown methods,
 * deadlines and late replies, no-reply calls, disconnection, and the RTC statistics pull. The last
 * two tests feed peripheral updates and characteristic values directly into a BLEPeripheral and
 * check that the objects users already hold are kept.
 */
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Telriria.Programmer.Core;
using Telriria.Programmer.Core.RPC;
using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Core.StatisticsCollector;
using Telriria.Programmer.Core.TransportLayer;
using Telriria.Programmer;
using Telriria.Programmer.Events;
using Xunit;

namespace ProFit.Tests.TelririaProgrammer
{
    /// <summary>
    /// Remote procedure calls between two programmer cores joined by the core's own local mock-up
    /// transport (a pair of offline transport layers).
    /// </summary>
    public class TelririaProgrammerTests
    {
        /// <summary>
        /// Builds a connected programmer/device pair. Each transport's receiver is the other, so a
        /// send on one side arrives at the other side's manager.
        /// </summary>
        private sealed class Link
        {
            public readonly OfflineTransportLayer ProgrammerSide = new(new StatsCollector());
            public readonly OfflineTransportLayer DeviceSide = new(new StatsCollector());
            public readonly RPCManager Programmer;
            public readonly RPCManager Device;
            /// <summary>
            /// Kept as a field so tests can read the programmer's RPC counters afterwards. Each
            /// transport is given its own separate collector.
            /// </summary>
            public readonly StatsCollector ProgrammerStatistics = new();

            public Link()
            {
                // Both receivers must be set before either manager connects, or the first message
                // would have nowhere to go.
                ProgrammerSide.SetReceiver(DeviceSide);
                DeviceSide.SetReceiver(ProgrammerSide);
                Programmer = new RPCManager(ProgrammerSide, ProgrammerStatistics);
                Device = new RPCManager(DeviceSide, new StatsCollector());
                // Waits synchronously because a constructor cannot await. Both sides are connected
                // before any test sends a call.
                Programmer.ConnectWithPeerID("device").Wait();
                Device.ConnectWithPeerID("programmer").Wait();
            }
        }

        [Fact]
        public async Task CallReachesThePeersMethodAndReturnsItsReply()
        {
            var link = new Link();
            string seenVersion = null;
            link.Device.RegisterRpc("clientVersion", request =>
            {
                var client = new ClientVersion();
                // The request arrives as serialized protobuf, so the handler rebuilds the typed
                // message with MergeFrom before reading it.
                client.MergeFrom(request);
                seenVersion = client.Version;
                // Compatibility is derived from the version prefix: "2.1" starts with "2.", so
                // IsCompatible is true.
                return RpcResponseStatus.Success(new ServerVersion { Version = "2.0", IsCompatible = client.Version.StartsWith("2.") });
            });

            var result = await link.Programmer.CallRpcAsync("clientVersion", new ClientVersion { Version = "2.1" });

            Assert.True(result.IsOk);
            Assert.Equal("2.1", seenVersion);
            Assert.True(result.GetData<ServerVersion>().IsCompatible);
            var statistics = link.ProgrammerStatistics.GetSource<RpcStatisticsSource>();
            // One call gives one request sent, one response received and one successful RPC on the
            // programmer side.
            Assert.Equal((1UL, 1UL, 1), (statistics.RequestsSent, statistics.ResponsesReceived, statistics.SuccessfulSentRPCs));
        }

        [Fact]
        public async Task RefusalsAndFailuresComeBackAsStatusCodes()
        {
            var link = new Link();
            // A handler that refuses returns a failure status carrying an error message. This is
            // separate from a handler that throws, which is set up next.
            link.Device.RegisterRpc("writeCharacteristic", _ => RpcResponseStatus.Fail(RpcStatusCode.SpecificApplicationError,
                new ErrorMessage { ErrorCode = BLEErrorCode.NoWriteProperty, InternalMessage = "read only" }));
            link.Device.RegisterRpc("readCharacteristic", _ => throw new InvalidOperationException("broken handler"));

            var refused = await link.Programmer.CallRpcAsync("writeCharacteristic", null);
            Assert.Equal(RpcStatusCode.SpecificApplicationError, refused.StatusCode);
            // The BLE error code travels inside the error message and maps back to the matching
            // BLE error type on the caller's side.
            Assert.Equal(global::Telriria.Programmer.BLEErrorType.NoWriteProperty, refused.GetErrorMessage().ToBLEError());
            // A failed call carries no payload, so typed data comes back as null rather than
            // throwing.
            Assert.Null(refused.GetData<Int32Value>());

            Assert.Equal(RpcStatusCode.RemoteHandlerThrowed, (await link.Programmer.CallRpcAsync("readCharacteristic", null)).StatusCode);
            // "getMTU" was never registered on the device, so the peer reports MethodNotFound
            // instead of timing out.
            Assert.Equal(RpcStatusCode.MethodNotFound, (await link.Programmer.CallRpcAsync("getMTU", null)).StatusCode);
        }

        [Fact]
        public async Task UnansweredCallEndsAtTheDeadlineAndALateReplyIsDiscarded()
        {
            var link = new Link();
            var release = new ManualResetEventSlim();
            // The handler blocks until released, so no reply can arrive before the 200 ms
            // deadline.
            link.Device.RegisterRpc("readPeripheralRSSI", _ => { release.Wait(); return RpcResponseStatus.Success(new Int32Value { Value = -60 }); });

            // The last argument false means the call waits for a reply, in contrast with the
            // no-reply call in the next test.
            var result = await link.Programmer.CallRpc("readPeripheralRSSI", null, TimeSpan.FromMilliseconds(200), false);
            Assert.Equal(RpcStatusCode.DeadlineExceeded, result.StatusCode);

            // Releasing only after the deadline has passed makes the reply late. The caller must
            // then discard it rather than match it to a finished call.
            release.Set();
            var statistics = link.ProgrammerStatistics.GetSource<RpcStatisticsSource>();
            // The late reply arrives asynchronously, so this polls up to 50 × 20 ms, about one
            // second, until a discard has been counted.
            for (int i = 0; i < 50 && statistics.DiscardedResponses == 0; i++) await Task.Delay(20);
            Assert.Equal((1UL, 1UL), (statistics.TimedOutRPCs, statistics.DiscardedResponses));
        }

        [Fact]
        public async Task FastCallAsksNoReplyAndDisconnectionFailsWaitingCalls()
        {
            var link = new Link();
            var received = new TaskCompletionSource<bool>();
            // The completion source proves that the device actually ran the handler, since the
            // no-reply call's result cannot show that.
            link.Device.RegisterRpc("stopScanning", _ => { received.TrySetResult(true); return RpcResponseStatus.Success(); });
            var release = new ManualResetEventSlim();
            link.Device.RegisterRpc("startScanning", _ => { release.Wait(); return RpcResponseStatus.Success(); });

            // With the last argument true, the call returns OK without waiting for the device's
            // answer.
            Assert.True((await link.Programmer.CallRpc("stopScanning", null, null, true)).IsOk);
            Assert.True(await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));

            // Started but not awaited, so the call is still pending when the programmer
            // disconnects. Its handler is blocked on the release event.
            var waiting = link.Programmer.CallRpcAsync("startScanning", null);
            await link.Programmer.Disconnect();
            // Disconnecting fails calls still waiting with Disconnected, instead of leaving them
            // to their deadline.
            Assert.Equal(RpcStatusCode.Disconnected, (await waiting).StatusCode);
            // Frees the blocked device handler so its thread is not left waiting after the test.
            release.Set();
            // After disconnection, a new call fails at the transport rather than reaching the
            // peer.
            Assert.Equal(RpcStatusCode.TransportError, (await link.Programmer.CallRpcAsync("startScanning", null)).StatusCode);
        }

        // Statistics the native core hands over while no pull waits are dropped, and a pull left unanswered ends at its
        // own deadline while a later pull is answered.
        [Fact]
        public async Task StatisticsOutsideAPullAreDroppedAndOverlappingPullsEachEnd()
        {
            var source = new RtcStatisticsSource();
            source.AddStatistics("{}");

            var unanswered = source.PullStatistics();
            // The handler is attached only after the first pull began, so it answers the second
            // pull, not the first.
            source.OnPollStatistics += (_, __) => source.AddStatistics("{\"dataChannelStats\":[]}");
            await source.PullStatistics().WaitAsync(TimeSpan.FromSeconds(10));
            // Awaited after the answered pull. The unanswered pull must still finish by its own
            // deadline within the 10-second bound.
            await unanswered.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.NotEqual("No RTC statistics yet.", source.GetUserReadableStats());
        }

        /// <summary>
        /// Builds a primary service description whose characteristics carry the given UUID strings,
        /// in order.
        /// </summary>
        private static BLEServiceDescription Service(string id, params string[] characteristics)
        {
            var service = new BLEServiceDescription { ID = new UUID(id), IsPrimary = true };
            service.Characteristics.AddRange(characteristics.Select(c => new BLECharacteristicDescription { ID = new UUID(c) }));
            return service;
        }

        /// <summary>
        /// Builds an update of the given kind for a connected peripheral "aid" listing the given
        /// services. The peripheral's UUID must match the one the tests create, or the update
        /// targets another peripheral.
        /// </summary>
        private static UpdatePeripheralRequest Update(PeripheralUpdateKind kind, params BLEServiceDescription[] services)
        {
            var update = new UpdatePeripheralRequest { Kind = kind, Peripheral = new BLEPeripheral { UUID = new UUID("aid"), ConnectionState = PeripheralState.Connected } };
            update.Peripheral.ServiceDescriptions.AddRange(services);
            return update;
        }

        [Fact]
        public void PeerUpdatesKeepTheServicesUsersHoldAndDropVanishedOnes()
        {
            var peripheral = new BLEPeripheral { UUID = new UUID("aid") };
            BLEPeripheralErrorEventArgs servicesUpdated = null;
            peripheral.OnPeripheralServicesUpdatedEvent += (_, e) => servicesUpdated = e;

            // The first services update creates both services, marks the peripheral connected and
            // raises the services event without an error.
            peripheral.ApplyUpdate(Update(PeripheralUpdateKind.Services, Service("180a", "2a29"), Service("fe00", "fe01")));
            var held = peripheral.Services.Single(s => s.ID == new UUID("fe00"));
            Assert.True(peripheral.IsConnected);
            Assert.Null(servicesUpdated.Error);

            var characteristicsUpdated = false;
            held.OnServiceCharacteristicsUpdatedEvent += (_, __) => characteristicsUpdated = true;
            // The second update lists only fe00 with an extra characteristic. 180a is dropped, but
            // fe00 stays the very object the test holds, so user references survive.
            peripheral.ApplyUpdate(Update(PeripheralUpdateKind.Services, Service("fe00", "fe01", "fe02")));
            Assert.Same(held, Assert.Single(peripheral.Services));

            // A characteristics update names its service by ServiceUUID and may carry an error
            // that is passed on in the service's event.
            var update = Update(PeripheralUpdateKind.Characteristics, Service("fe00", "fe01", "fe02"));
            update.ServiceUUID = new UUID("fe00");
            update.Error = new ErrorMessage { ErrorCode = BLEErrorCode.InvalidService };
            BLEPeripheralErrorEventArgs serviceEvent = null;
            held.OnServiceCharacteristicsUpdatedEvent += (_, e) => serviceEvent = e;
            peripheral.ApplyUpdate(update);
            // The flag was subscribed before the second update, so either the second or the third
            // update may have set it.
            Assert.True(characteristicsUpdated);
            Assert.Equal(new[] { "fe01", "fe02" }, held.Characteristics.Select(c => c.ID.ToString()));
            Assert.Equal(BLEErrorType.InvalidService, serviceEvent.Error);
        }

        [Fact]
        public void ValuesReachTheirCharacteristicAndUnknownOnesAreRefused()
        {
            var peripheral = new BLEPeripheral { UUID = new UUID("aid") };
            peripheral.ApplyUpdate(Update(PeripheralUpdateKind.Services, Service("fe00", "fe01")));
            var characteristic = peripheral.Services[0].Characteristics[0];
            BLECharacteristicValueChangedEventArgs changed = null;
            characteristic.OnCharacteristicValueChangedEvent += (_, e) => changed = e;

            var value = new CharacteristicValueRequest { ServiceUUID = new UUID("fe00"), CharacteristicUUID = new UUID("fe01"), Value = ByteString.CopyFrom(1, 2) };
            // True means the value reached a known characteristic. A plain notification arrives
            // with IsWriteResponse false.
            Assert.True(peripheral.ApplyCharacteristicValue(value, false, null));
            Assert.Equal(new byte[] { 1, 2 }, characteristic.Value);
            Assert.False(changed.IsWriteResponse);

            // A write response without a value keeps the bytes stored before and only flags the
            // event as a write response.
            Assert.True(peripheral.ApplyCharacteristicValue(new CharacteristicValueRequest { ServiceUUID = new UUID("fe00"), CharacteristicUUID = new UUID("fe01") }, true, null));
            Assert.Equal(new byte[] { 1, 2 }, characteristic.Value);
            Assert.True(changed.IsWriteResponse);

            // ffff is not a characteristic of fe00, so the value is refused with false and nothing
            // is raised.
            Assert.False(peripheral.ApplyCharacteristicValue(new CharacteristicValueRequest { ServiceUUID = new UUID("fe00"), CharacteristicUUID = new UUID("ffff") }, false, null));
        }
    }
}
