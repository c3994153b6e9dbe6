/*
 * Wraps an OpenTok session. It connects and disconnects, sends signals, and publishes and
 * subscribes to streams. Its events report the session, connections, signals, errors, streams and
 * their audio or video state.
 */
using OpenTok;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudVonageSession : IDisposable
    {
        event EventHandler Connected;
        event EventHandler Disconnected;

        event EventHandler<Session.ConnectionEventArgs> ConnectionCreated;
        event EventHandler<Session.ConnectionEventArgs> ConnectionDropped;

        event EventHandler<Session.SignalEventArgs> Signal;

        event EventHandler<Session.ErrorEventArgs> Error;

        event EventHandler<Session.StreamEventArgs> StreamReceived;
        event EventHandler<Session.StreamEventArgs> StreamDropped;

        event EventHandler<Session.StreamEventArgs> StreamHasAudioChanged;
        event EventHandler<Session.StreamEventArgs> StreamHasVideoChanged;

        /// <summary>
        /// Reconnection reports only its start and its success; no failure event is declared.
        /// </summary>
        event EventHandler ReconnectionStart;
        event EventHandler ReconnectionSuccess;

        Connection Connection { get; }

        void Connect();
        Task DisconnectAsync();

        void SendSignal(string type, string data, Connection connection = null);

        void Publish(Publisher publisher);
        void Unpublish(Publisher publisher);

        void Subscribe(Subscriber subscriber);
        void Unsubscribe(Subscriber subscriber);
    }
}
