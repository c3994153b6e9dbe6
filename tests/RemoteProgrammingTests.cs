/*
 * Runs a remote fitting session end to end and checks one rule of the device connection manager.
 * In the first test, CloudVonageSessionConnectionManager opens an OpenTok session and PatientSide
 * joins it by the same id. PatientSide answers the device-information request with one left
 * hearing aid and records every characteristic write it is signalled. The test waits for the
 * remote device to be initialised, writes bytes through the left connection and finds them in
 * PatientSide.Written. The second test gives RemoteDeviceConnectionManager a RemoteLink proxy,
 * closes and resets the manager, and checks that the link ends up disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OpenTok;
using PRINOZO.Common.ComponentFramework.Data;
using Logger = PRINOZO.Common.Logging.Logger;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Data;
using Xunit;

namespace ProFit.Tests.RemoteProgramming
{
    /// <summary>
    /// Remote fitting: a remote programming session. The audiologist's program (023's session connection manager) and the
    /// patient's side join one video-call session through the cloud stand-in; the program finds the patient's hearing
    /// aid through the remote programmer and writes a fitting change to it.
    /// </summary>
    public class RemoteProgrammingTests
    {
        /// <summary>
        /// Service and characteristic ids that PatientSide advertises in its device-information
        /// reply; the test's write targets the same pair.
        /// </summary>
        private static readonly Uuid HearingAidService = Uuid.ParseFromHexString("896c9518-d4ea-11e1-af45-58b035fea743");
        private static readonly Uuid ControlPoint = Uuid.ParseFromHexString("43a7fe35-b058-4baf-e111-ead4b6976c89");

        [Fact]
        public async Task AFittingChangeWrittenByTheProgramReachesThePatientsHearingAidThroughTheSession()
        {
            // A new id per run, so the two sides meet only each other.
            var sessionId = "session-" + Guid.NewGuid();
            using var manager = new CloudVonageSessionConnectionManager(new CloudPresetsManager());
            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the thread
            // that raises the event, and TrySetResult lets the event fire again without throwing.
            var initialized = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Subscribed before connecting, so the event cannot fire before anyone listens.
            manager.RemoteDeviceConnectionManager.RemoteDeviceInitialized += (_, _) => initialized.TrySetResult(true);
            // ApiKey "key" and the session id match what PatientSide builds its session with.
            manager.CreateRemoteSession(new RemoteSessionAccessKeys { ApiKey = "key", SessionId = sessionId, ConnectionToken = "audiologist" });
            manager.ConnectToRemoteSession();

            // Declared after the manager, so it is disposed first when the test ends.
            using var patient = new PatientSide(sessionId);
            // WaitAsync throws TimeoutException after 20 seconds if the event never fires, failing
            // the test instead of hanging it.
            await initialized.Task.WaitAsync(TimeSpan.FromSeconds(20));

            var left = manager.RemoteDeviceConnectionManager.RemoteDevicesInformation.RemoteDeviceConnections.Left;
            // The bytes travel to PatientSide as a base64 payload and are stored under the
            // characteristic's uuid text.
            await left.WriteToCharacteristicAsync(HearingAidService, ControlPoint, new byte[] { 0x21, 0x05, 0x80 }, true);

            Assert.True(manager.IsRemoteClientConnected);
            // PatientSide reports only a left aid, so Right stays null.
            Assert.Null(manager.RemoteDeviceConnectionManager.RemoteDevicesInformation.RemoteDeviceConnections.Right);
            Assert.Equal(new byte[] { 0x21, 0x05, 0x80 }, patient.Written[ControlPoint.ToString()]);
        }

        /// <summary>The link to the patient's hearing aid as the remote device model holds it.</summary>
        public class RemoteLink : System.Reflection.DispatchProxy
        {
            public EventHandler Restored;
            public bool Disposed;

            /// <summary>
            /// Handles the members the manager is expected to use. ConnectionRestored handlers are
            /// kept in Restored so the test can raise the event, Dispose sets the flag, and
            /// IsConnectedAsync reports a connected link. Any other call returns a default value
            /// type, or null for reference and void results.
            /// </summary>
            protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "add_ConnectionRestored": Restored += (EventHandler)args[0]; return null;
                    case "remove_ConnectionRestored": Restored -= (EventHandler)args[0]; return null;
                    case "Dispose": Disposed = true; return null;
                    case "IsConnectedAsync": return Task.FromResult(true);
                    default: return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
                }
            }
        }

        [Fact]
        public async Task ALinkKeptForReconnectionIsReleasedWhenTheRemoteFittingIsReset()
        {
            var manager = new ProFit.Framework.Communications.Connection.RemoteDeviceConnectionManager(() => true);
            var connection = System.Reflection.DispatchProxy.Create<ProFit.Framework.Communications.Connection.IProFitDeviceConnection, RemoteLink>();
            // DispatchProxy.Create returns a RemoteLink instance, so this cast reaches the fields
            // the proxy records into.
            var link = (RemoteLink)(object)connection;
            await manager.UpdateConnectionAsync(connection);
            manager.CloseConnection();

            manager.ResetDeviceConnectionManager();
            // Invokes whatever ConnectionRestored handlers remain after the reset; ?. covers the
            // case where all were removed.
            link.Restored?.Invoke(connection, EventArgs.Empty);

            Assert.True(link.Disposed);
        }

        /// <summary>
        /// The patient's side of the session (the patient's app and its hearing aid, a host): it reports one hearing aid
        /// on the left, keeps what is written to its characteristics and answers each request.
        /// </summary>
        private sealed class PatientSide : IDisposable
        {
            private readonly ThreadPoolOpenTokDispatcher _dispatcher = new ThreadPoolOpenTokDispatcher(Logger.Common().BindCategory("PatientSide"));
            private readonly Session _session;

            public PatientSide(string sessionId)
            {
                _session = new Session.Builder(new Context(_dispatcher), "key", sessionId).Build();
                // Subscribed before Connect, so no request signalled right after joining is
                // missed.
                _session.Signal += OnSignal;
                _session.Connect("patient");
            }

            public ConcurrentDictionary<string, byte[]> Written { get; } = new ConcurrentDictionary<string, byte[]>();

            private void OnSignal(object sender, Session.SignalEventArgs signal)
            {
                // Skips signals that came from this side's own connection, so it never answers its
                // own replies.
                if (signal.Connection.Equals(_session.Connection))
                {
                    return;
                }

                var request = MessageType.Parse(signal.Type);
                string reply;
                if (request.ChildType == "GetConnectedDeviceInformation")
                {
                    // Holds only a Left entry, with an MTU of 185 and one service with one
                    // characteristic.
                    reply = "{\"Left\":{\"MaximumTransmissionUnit\":185,\"Services\":{\"" + HearingAidService + "\":[\"" + ControlPoint + "\"]}}}";
                }
                else
                {
                    // Any other request is taken as a write: JSON with the characteristic Uuid and
                    // a base64 Payload. A repeat write to the same uuid replaces the stored bytes.
                    var message = JObject.Parse(signal.Data);
                    var uuid = (string)message["Uuid"];
                    Written[uuid] = Convert.FromBase64String((string)message["Payload"]);
                    reply = "{\"Uuid\":\"" + uuid + "\"}";
                }

                // The reply goes back to the requesting connection only, as a BleResponse with the
                // same child type. A request for both sides is answered as Remote, and any other
                // side is kept.
                _session.SendSignal(new MessageType(ParentType.BleResponse, request.Side == MessageSide.Both ? MessageSide.Remote : request.Side, request.ChildType).ToString(), reply, signal.Connection);
            }

            public void Dispose()
            {
                // The session is disconnected and disposed before the dispatcher it was built
                // with.
                _session.Disconnect();
                _session.Dispose();
                _dispatcher.Dispose();
            }
        }
    }
}
