// Stand-in for the session side of the OpenTok video-call SDK (outside code, not served as a package), the members the
// remote programming part (023) calls. The video-call service is a host: this plain stand-in joins the sessions of one
// session id made in this process (the service's relay), carries their signals between their connections and tells each
// of the others' connections and disconnections. It sends no audio or video: published and subscribed streams are only
// recorded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OpenTok
{
    /// <summary>The thread the SDK raises its events on.</summary>
    public interface IDispatcher : IDisposable
    {
        void DispatchEvent(object sender, EventHandler handler);

        void DispatchEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs;
    }

    /// <summary>The SDK's context: the dispatcher its sessions raise their events through; disposing it disposes that.</summary>
    public class Context : IDisposable
    {
        public Context(IDispatcher dispatcher)
        {
            Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        public IDispatcher Dispatcher { get; }

        public void Dispose()
        {
            Dispatcher.Dispose();
        }
    }

    /// <summary>One client's connection to a session.</summary>
    public class Connection
    {
        internal Connection(string id, string data)
        {
            Id = id;
            Data = data;
        }

        public string Id { get; }

        public string Data { get; }

        public override bool Equals(object obj) => obj is Connection other && other.Id == Id;

        public override int GetHashCode() => Id.GetHashCode();

        public override string ToString() => Id;
    }

    /// <summary>A stream a connection publishes to the session.</summary>
    public class Stream
    {
        internal Stream(string id, Connection connection)
        {
            Id = id;
            Connection = connection;
        }

        public string Id { get; }

        public Connection Connection { get; }

        public bool HasAudio { get; internal set; }

        public bool HasVideo { get; internal set; }
    }

    /// <summary>The local audio and video a session publishes.</summary>
    public partial class Publisher
    {
    }

    /// <summary>A remote stream a session subscribes to.</summary>
    public partial class Subscriber
    {
    }

    public partial class Session : IDisposable
    {
        /// <summary>The sessions of each session id that are connected in this process.</summary>
        private static readonly Dictionary<string, List<Session>> Relay = new Dictionary<string, List<Session>>();

        private readonly Context _context;
        private readonly List<Publisher> _publishers = new List<Publisher>();
        private readonly List<Subscriber> _subscribers = new List<Subscriber>();

        private Session(Context context, string apiKey, string sessionId)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            ApiKey = apiKey;
            Id = sessionId ?? throw new ArgumentNullException(nameof(sessionId));
        }

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler<ConnectionEventArgs> ConnectionCreated;
        public event EventHandler<ConnectionEventArgs> ConnectionDropped;
        public event EventHandler<StreamEventArgs> StreamReceived;
        public event EventHandler<StreamEventArgs> StreamDropped;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<SignalEventArgs> Signal;
        public event EventHandler<StreamEventArgs> StreamHasCaptionsChanged;
        public event EventHandler<StreamEventArgs> StreamHasAudioChanged;
        public event EventHandler<StreamEventArgs> StreamHasVideoChanged;
        public event EventHandler<StreamEventArgs> StreamDimensionsChanged;
        public event EventHandler ReconnectionStart;
        public event EventHandler ReconnectionSuccess;
        public event EventHandler<ArchiveStartedEventArgs> ArchiveStarted;
        public event EventHandler<ArchiveStoppedEventArgs> ArchiveStopped;
        public event EventHandler<MuteForcedEventArgs> MuteForced;

        public string ApiKey { get; }

        public string Id { get; }

        /// <summary>This client's connection while connected, else null.</summary>
        public Connection Connection { get; private set; }

        /// <summary>
        /// Joins the session: this session is told of its own connection and of every connection already there, the
        /// others of this one.
        /// </summary>
        public void Connect(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new OpenTokException("A connection token is required to connect to a session.");
            }

            if (Connection != null)
            {
                throw new OpenTokException("The session is already connected.");
            }

            List<Session> others;
            lock (Relay)
            {
                if (!Relay.TryGetValue(Id, out var members))
                {
                    Relay[Id] = members = new List<Session>();
                }

                others = members.ToList();
                Connection = new Connection(Guid.NewGuid().ToString(), token);
                members.Add(this);
            }

            _context.Dispatcher.DispatchEvent(this, Connected);
            foreach (var other in others)
            {
                _context.Dispatcher.DispatchEvent(this, ConnectionCreated, new ConnectionEventArgs(other.Connection));
                other._context.Dispatcher.DispatchEvent(other, other.ConnectionCreated, new ConnectionEventArgs(Connection));
            }
        }

        /// <summary>Leaves the session: the others are told the connection dropped, this session that it is disconnected.</summary>
        public void Disconnect()
        {
            var connection = Connection;
            if (connection == null)
            {
                return;
            }

            var others = Leave();
            foreach (var other in others)
            {
                other._context.Dispatcher.DispatchEvent(other, other.ConnectionDropped, new ConnectionEventArgs(connection));
            }

            _context.Dispatcher.DispatchEvent(this, Disconnected);
        }

        /// <summary>Sends a signal to the given connection, or to every connection of the session when none is given.</summary>
        public void SendSignal(string type, string signal, Connection connection)
        {
            var sender = Connection ?? throw new OpenTokException("The session is not connected.");
            List<Session> receivers;
            lock (Relay)
            {
                receivers = Relay[Id].Where(member => connection == null || member.Connection.Equals(connection)).ToList();
            }

            foreach (var receiver in receivers)
            {
                receiver._context.Dispatcher.DispatchEvent(receiver, receiver.Signal, new SignalEventArgs(type, signal, sender));
            }
        }

        public void Publish(Publisher publisher)
        {
            ThrowIfNotConnected();
            _publishers.Add(publisher ?? throw new ArgumentNullException(nameof(publisher)));
        }

        public void Unpublish(Publisher publisher)
        {
            if (!_publishers.Remove(publisher))
            {
                throw new OpenTokException("The publisher is not published to this session.");
            }
        }

        public void Subscribe(Subscriber subscriber)
        {
            ThrowIfNotConnected();
            _subscribers.Add(subscriber ?? throw new ArgumentNullException(nameof(subscriber)));
        }

        public void Unsubscribe(Subscriber subscriber)
        {
            if (!_subscribers.Remove(subscriber))
            {
                throw new OpenTokException("The subscriber is not subscribed to this session.");
            }
        }

        public void Dispose()
        {
            Leave();
        }

        private List<Session> Leave()
        {
            lock (Relay)
            {
                Connection = null;
                if (!Relay.TryGetValue(Id, out var members) || !members.Remove(this))
                {
                    return new List<Session>();
                }

                if (members.Count == 0)
                {
                    Relay.Remove(Id);
                }

                return members.ToList();
            }
        }

        private void ThrowIfNotConnected()
        {
            if (Connection == null)
            {
                throw new OpenTokException("The session is not connected.");
            }
        }

        public class Builder
        {
            private readonly Context _context;
            private readonly string _apiKey;
            private readonly string _sessionId;

            public Builder(Context context, string apiKey, string sessionId)
            {
                _context = context;
                _apiKey = apiKey;
                _sessionId = sessionId;
            }

            public Session Build() => new Session(_context, _apiKey, _sessionId);
        }

        public class ConnectionEventArgs : EventArgs
        {
            public ConnectionEventArgs(Connection connection)
            {
                Connection = connection;
            }

            public Connection Connection { get; }
        }

        public class SignalEventArgs : EventArgs
        {
            public SignalEventArgs(string type, string data, Connection connection)
            {
                Type = type;
                Data = data;
                Connection = connection;
            }

            public string Type { get; }

            public string Data { get; }

            public Connection Connection { get; }
        }

        public class StreamEventArgs : EventArgs
        {
            public StreamEventArgs(Stream stream)
            {
                Stream = stream;
            }

            public Stream Stream { get; }
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(ErrorCode errorCode)
            {
                ErrorCode = errorCode;
            }

            public ErrorCode ErrorCode { get; }
        }

        public class ArchiveStartedEventArgs : EventArgs
        {
        }

        public class ArchiveStoppedEventArgs : EventArgs
        {
        }

        public class MuteForcedEventArgs : EventArgs
        {
        }
    }
}
