/*
 * Implements ITransportLayer over a BasicPipe, using the PeerID as the pipe name. In the server
 * role, ConnectWithPeerID creates a ServerPipe and marks the layer connected immediately. In the
 * client role it connects with a five-second timeout and raises the connection event itself. Pipe
 * data is forwarded to OnReceiveDataEvent, and pipe closure to OnDisconnectionEvent. SetServerRole
 * must be called before ConnectWithPeerID, because the role is read only there.
 */
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Core.StatisticsCollector;
using Telriria.Programmer.Core.TransportLayer.InternalNamedPipes;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Telriria.Programmer.Core.TransportLayer
{
    internal class NamedPipeTransportLayer : ITransportLayer
    {
        BasicPipe? Pipe = null;

        /// <summary>
        /// Reports LocalMockupTransport, which makes TransportLayerUtilities.GetRPCDeadlineTimeout
        /// choose the local deadline.
        /// </summary>
        public override TransportLayerType Type { get => TransportLayerType.LocalMockupTransport; }
        public override bool IsConnected { get; set; } = false; // Are we connected to someone.
        public override bool Initialized { get; set; } = false;

        public override event EventHandler<TLDataEvent>? OnReceiveDataEvent;
        public override event EventHandler<TLPeerConnectionEvent>? OnConnectionEvent;
        public override event EventHandler? OnDisconnectionEvent;

        /// <summary>
        /// When true, SendData logs each packet and discards it while still returning true.
        /// </summary>
        public bool DropPackets { get; set; } = false; // debugging process.
        /// <summary>
        /// When non-zero, each packet is sent on a background task after this delay, and SendData
        /// returns before the write happens.
        /// </summary>
        public TimeSpan ThrottlePackets { get; set; } = TimeSpan.Zero; // debugging process.

        private bool IsServer = false;

        public NamedPipeTransportLayer(StatsCollector sc) : base(sc)
        {
        }

        public void SetServerRole(bool isServer)
        {
            IsServer = isServer;
        }




        private void OnClientConnected(object sender, PipeConnectedEvent e)
        {
            LogManager.InternalLogger.DebugFormat($"NamedPipeTransportLayer: New client connected to server pipe with ID {Pipe.Id}.");
            IsConnected = true;
            OnConnectionEvent?.Invoke(this, new TLPeerConnectionEvent() { PeerId = e.PipeName });
        }

        /// <summary>
        /// Also called directly by Disconnect with null arguments, so both paths raise
        /// OnDisconnectionEvent the same way.
        /// </summary>
        private void OnDisconnection(object sender, EventArgs c)
        {
            LogManager.InternalLogger.DebugFormat($"NamedPipeTransportLayer: Disconnection event received from pipe with id {Pipe?.Id ?? "no pipe id (closed)"}.");
            IsConnected = false;
            OnDisconnectionEvent?.Invoke(this, null);
        }

        private void OnDataAvailable(object sender, DataAvailableEventArgs e)
        {
            LogManager.InternalLogger.DebugFormat("NamedPipeTransportLayer: New data available on pipe {1} with length of {0} bytes", e.Data.Count, Pipe.Id);

            // Converts the pipe's IList into a new byte array for TLDataEvent.
            OnReceiveDataEvent.Invoke(this, new TLDataEvent { Data = e.Data.ToArray() });
        }

        public override async Task ConnectWithPeerID(string PeerID, CancellationToken ct = default)
        {
            LogManager.InternalLogger.DebugFormat("NamedPipeTransportLayer: Connecting with PeerID (on pipe) {0}", PeerID);

            if (IsServer)
            {
                Pipe = new ServerPipe(PeerID);
                (Pipe as ServerPipe).OnPipeConnectedEvent += OnClientConnected;
                // Set before any client arrives; OnClientConnected sets it again and raises the
                // connection event once the pipe's wait completes.
                IsConnected = true;
            }
            else
            {
                Pipe = new ClientPipe(".", PeerID);

                ClientPipe clientPipe = Pipe as ClientPipe;
                // Blocks the calling thread for up to five seconds even though the method is
                // async.
                IsConnected = clientPipe.Connect(timeout: 5000);

                if (!IsConnected)
                {
                    LogManager.InternalLogger.ErrorFormat("NamedPipeTransportLayer: Client connection failed! Remote pipe not opened.");
                } else
                {
                    // on server connected the OnClientConnect event is not invoked.
                    OnClientConnected(this, new PipeConnectedEvent() { PipeName = PeerID });
                }
            }

            // Subscribed in both roles, including after a failed client connection.
            Pipe.DataAvailableEvent += OnDataAvailable;
            Pipe.PipeClosedEvent += OnDisconnection;

            Capabilities = new TelririaProgrammerCapabilities()
            {
                AreFastRPCsEnabled = true
            };

            // Only the client path can reach this with IsConnected false; by then Pipe and
            // Capabilities are already assigned.
            if (!IsConnected)
                throw new TelririaProgrammerException("Unable to connect remote pipe.");
        }

        public override Task Disconnect()
        {
            LogManager.InternalLogger.DebugFormat("NamedPipeTransportLayer: Disconnecting Named Pipe Transport Layer.");

            // Close sets the pipe's IsStopping flag, so the pipe does not raise PipeClosedEvent
            // itself, and the single disconnection event comes from the call below.
            IsConnected = false;

            if (Pipe != null)
                Pipe.Close();
            Pipe = null;

            OnDisconnection(this, null);
            
            return Task.Delay(10);
        }

        public override void InitializeTransportLayer()
        {
            LogManager.InternalLogger.DebugFormat($"NamedPipeTransportLayer: Named Pipe Transport Layer initialization.");
        }

        public override async Task<bool> SendData(byte[] DataToSend)
        {
            LogManager.InternalLogger.DebugFormat($"NamedPipeTransportLayer: Sending {DataToSend.Length} bytes to on pipe with Id {Pipe.Id}");

            if (!DropPackets)
            {
                if (ThrottlePackets != TimeSpan.Zero)
                {
                    // The pipe is copied to a local so the delayed send uses the pipe that was
                    // current when SendData was called, even if Disconnect later nulls the field.
                    BasicPipe? pipe = Pipe;
                    // The Task wraps an async lambda, so it represents only the start of that
                    // lambda; nothing awaits the delayed send, and its completion is never
                    // observed.
                    Task t = new Task(async () =>
                    {
                        await Task.Delay(ThrottlePackets).ConfigureAwait(false);

                        await pipe.SendData(DataToSend).ConfigureAwait(false);

                    });
                    t.Start();
                    return true;
                }

                await Pipe.SendData(DataToSend).ConfigureAwait(false);
            }
            else
            {
                LogManager.InternalLogger.DebugFormat($"NamedPipeTransportLayer: Dropped a packet of {DataToSend.Length} bytes");
            }

            return true;
        }

        /// <summary>
        /// Does nothing; the pipe is released only by Disconnect.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
