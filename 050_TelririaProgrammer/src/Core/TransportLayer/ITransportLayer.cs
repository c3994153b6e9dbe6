using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Core.StatisticsCollector;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Telriria.Programmer.Core.TransportLayer
{
    /// <summary>
    /// Base for transport layers; it holds the stats collector that implementations feed with
    /// session information.
    /// </summary>
    abstract class ITransportLayer : IDisposable
    {
        protected StatsCollector StatisticsCollector;

        public TelririaProgrammerCapabilities Capabilities { get; set; }

        public ITransportLayer(StatsCollector sc)
        {
            this.StatisticsCollector = sc;
        }

        #region Connection Attributes

        virtual public TransportLayerType Type { get; protected set; }

        abstract public bool IsConnected { get; set; }
        abstract public bool Initialized { get; set; }
        #endregion

        #region Connection Events
        /// <summary>
        /// Virtual with no raiser here; WebRTCTransportLayer does not raise it.
        /// </summary>
        public virtual event EventHandler<TLPeerConnectionEvent> OnConnectionEvent;
        abstract public event EventHandler<TLDataEvent> OnReceiveDataEvent;
        /// <summary>
        /// Virtual so implementations can override it, as WebRTCTransportLayer does to forward
        /// signaling messages.
        /// </summary>
        public virtual event EventHandler<JsonElement> OnReceiveMessageEvent;
        /// <summary>
        /// Raised by implementations when an established connection ends, whether local or remote.
        /// </summary>
        abstract public event EventHandler OnDisconnectionEvent;
        #endregion

        #region Functions
        /// <summary>
        /// Initializes all internal communication and structures needed by the Transport Layer.
        /// </summary>
        abstract public void InitializeTransportLayer();

        /// <summary>
        /// Performs a new connection to a peer, searching for it with given peerID.
        /// </summary>
        /// <param name="PeerID">The searched peer's ID.</param>
        /// <param name="cancellationToken">An external cancellation token.</param>
        /// <returns>The Task's outcome is None.</returns>
        abstract public Task ConnectWithPeerID(string PeerID, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Closes an already established connection, putting the WTL in a debootstrapped state.
        /// </summary>
        public abstract Task Disconnect();

        /// <summary>
        /// Sends a text JSON message towards the remote peer.
        /// </summary>
        /// <param name="message">The original message.</param>
        /// <returns>The Task's outcome is the success or insuccess of the message.</returns>
        public virtual Task<bool> SendMessage(JsonElement message) => Task.FromResult(false);


        /// <summary>
        /// Sends binary data as-is towards the remote peer, still keeping some message markers.
        /// </summary>
        /// <param name="DataToSend">The original data.</param>
        /// <returns>The Task's outcome is the success or insuccess of the data-send.</returns>
        abstract public Task<bool> SendData(byte[] DataToSend);

        /// <summary>
        /// Releases any internal resource used, included the locking ones.
        /// </summary>
        abstract public void Dispose();
        #endregion
    }
}
