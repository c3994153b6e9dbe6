// Stand-in for the programmer core's native WebRTC engine (peer connection, data channel, ICE),
// a native library that can't be had here. It is a plain stand-in: it initializes and keeps what
// it is given, but opens no peer connection, so a remote session through it ends with the
// transport's "Failed to create Peer Connection!" and no data is sent.
using System;

namespace TelririaProgrammerCoreNative
{
    public enum LoggingLevel
    {
        None,
        Error,
        Warn,
        Info,
        Verbose,
        Debug,
        Trace,
        eInfo = Info,
        eVerbose = Verbose
    }

    public enum IceState
    {
        New,
        Checking,
        Connected,
        Completed,
        Failed,
        Disconnected,
        Closed
    }

    public class IceServer
    {
        public string urls;
        public string username;
        public string credential;
    }

    public class IceCandidate
    {
        public string id;
        public int label;
        public string candidate;
    }

    public sealed class TelririaProgrammerCore : IDisposable
    {
        private IceServer[] _iceServers = Array.Empty<IceServer>();
        private Action<LoggingLevel, string> _log;

        public string GetVersion() => "stand-in";

        public bool Initialize(LoggingLevel level) => true;

        public void SetIceServers(IceServer[] servers) => _iceServers = servers ?? Array.Empty<IceServer>();

        public bool CreatePeerConnection()
        {
            _log?.Invoke(LoggingLevel.Error, $"No WebRTC engine here: no peer connection over {_iceServers.Length} ICE server(s).");
            return false;
        }

        public bool CreateOffer() => false;

        public bool SetRemoteDescription(string answer) => false;

        public bool SetRemoteIceCandidate(IceCandidate candidate) => false;

        public bool SendData(byte[] data) => false;

        public void RequestStatistics()
        {
        }

        public void Shutdown()
        {
        }

        public void Dispose()
        {
        }

        public void SetOnLocalOfferReadyDelegate(Action<string> handler) { }
        public void SetOnLocalCandidatesGeneratedDelegate(Action<IceCandidate> handler) { }
        public void SetOnDataChannelStateChangeDelegate(Action<bool> handler) { }
        public void SetOnDataChannelMessageDelegate(Action<byte[]> handler) { }
        public void SetOnPeerConnectionStateChangeDelegate(Action<IceState> handler) { }
        public void SetOnStatisticsAvailableDelegate(Action<string> handler) { }
        public void SetLoggingCallbackDelegate(Action<LoggingLevel, string> handler) => _log = handler;

        /// <summary>Announces the peer on the local network; there is no network service here.</summary>
        public static bool AdvertisePeer(string device, string peerId, int port) => false;
    }
}
