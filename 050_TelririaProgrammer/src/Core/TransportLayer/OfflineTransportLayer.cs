/*
 * An in-memory transport: two instances are linked with SetReceiver, and SendData raises the
 * receiver's OnReceiveDataEvent directly. Links are one-way, so two-way traffic needs SetReceiver
 * on both instances. Connecting only sets IsConnected and the capabilities, and DropPackets and
 * ThrottlePackets change how packets are delivered.
 */
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Core.StatisticsCollector;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Telriria.Programmer.Core.TransportLayer
{
    internal class OfflineTransportLayer : ITransportLayer
    {
        /// <summary>
        /// When null, SendData silently discards packets while still returning true.
        /// </summary>
        public OfflineTransportLayer otherLayer = null;

        public override TransportLayerType Type { get => TransportLayerType.LocalMockupTransport; }
        public override bool IsConnected { get; set; } = false; // Are we connected to someone.
        public override bool Initialized { get; set; } = false;

        public override event EventHandler<TLDataEvent>? OnReceiveDataEvent;
        public override event EventHandler<JsonElement>? OnReceiveMessageEvent;
        public override event EventHandler? OnDisconnectionEvent;
        public override event EventHandler<TLPeerConnectionEvent>? OnConnectionEvent;

        public bool DropPackets { get; set; } = false; // debugging process.
        public TimeSpan ThrottlePackets { get; set; } = TimeSpan.Zero; // debugging process.

        public OfflineTransportLayer(StatsCollector sc) : base(sc)
        {
        }

        public override async Task ConnectWithPeerID(string PeerID, CancellationToken ct = default)
        {
            LogManager.InternalLogger.Debug("ConnectWithPeerID - [PeerId:" + PeerID + "]");
            // No peer lookup takes place; PeerID is only logged.
            IsConnected = true;

            Capabilities = new TelririaProgrammerCapabilities()
            {
                AreFastRPCsEnabled = true
            };
        }

        public override Task Disconnect()
        {
            LogManager.InternalLogger.Debug(" Disconnecting Transport Layer.");
            IsConnected = false;
            return Task.Delay(10);
        }

        public override void InitializeTransportLayer()
        {
            LogManager.InternalLogger.Debug("Initialization of Transport Layer.");
        }

        public override Task<bool> SendData(byte[] DataToSend)
        {
            LogManager.InternalLogger.Debug("Sending " + DataToSend.Length + " bytes to the other linked transport layer if any.");

            if (otherLayer != null)
            {
                if (!DropPackets)
                {

                    if (ThrottlePackets != TimeSpan.Zero)
                    {
                        Task t = new Task(async () =>
                        {
                            await Task.Delay(ThrottlePackets);
                            // Runs after the delay on a background task; the raising layer passes
                            // itself as sender. Raising another instance's event works because the
                            // call is made inside the class that declares it.
                            otherLayer.OnReceiveDataEvent(this, new TLDataEvent() { Data = DataToSend });
                        });
                        t.Start();
                        return Task.FromResult(true);
                    }
                    // Synchronous: the receiver's handlers run on the sender's thread before
                    // SendData returns.
                    otherLayer.OnReceiveDataEvent(this, new TLDataEvent() { Data = DataToSend });
                }
                else
                {
                    LogManager.InternalLogger.Debug("Dropped a packet with " + DataToSend.Length + " bytes!");
                }
            }

            return Task.FromResult(true);
        }

        public void SetReceiver(OfflineTransportLayer receiver)
        {
            otherLayer = receiver;
        }

        /// <summary>
        /// Delivers the JsonElement straight to the receiver's OnReceiveMessageEvent, bypassing
        /// DropPackets and ThrottlePackets.
        /// </summary>
        public override Task<bool> SendMessage(JsonElement message)
        {
            otherLayer.OnReceiveMessageEvent(this, message);
            return Task.FromResult(true);
        }

        public override void Dispose()
        {
        }
    }
}
