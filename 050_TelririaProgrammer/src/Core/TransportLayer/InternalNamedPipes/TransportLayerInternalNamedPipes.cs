/*
 * Wraps .NET named pipe streams in message mode so that whole messages can be exchanged between a
 * server and a client. BasicPipe owns the stream and runs a continuous asynchronous read loop. The
 * loop gathers chunks of up to 1024 bytes into a MemoryStream until IsMessageComplete, raises
 * DataAvailableEvent with the complete message, then starts a fresh read. ClientPipe connects
 * synchronously with a timeout and starts reading. ServerPipe starts waiting for a connection in
 * its constructor, and once a client arrives it raises OnPipeConnectedEvent and starts reading.
 * IsStopping and LockingObject are shared by Close and the callbacks, so that a locally closed
 * pipe does not also report a remote disconnection.
 */
using Telriria.Programmer.Core.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;

namespace Telriria.Programmer.Core.TransportLayer.InternalNamedPipes
{
    internal class DataAvailableEventArgs : EventArgs
    {
        public IList<byte>? Data;
    }

    internal class PipeConnectedEvent : EventArgs
    {
        public string? PipeName;
    }

    internal abstract class BasicPipe : IDisposable
    {

        /// <summary>
        /// Chunk size per read. A longer message is assembled over several reads: a 2500-byte
        /// message arrives as 1024, 1024 and 452 bytes, and IsMessageComplete becomes true only
        /// after the third.
        /// </summary>
        private static readonly int MaxLen = 1024;

        public readonly string Id;
        /// <summary>
        /// Set by the subclass through SetPipeStream and nulled by Close; BeginRead and
        /// EndReadCallback both check for null and stop reading when they find it.
        /// </summary>
        private System.IO.Pipes.PipeStream PipeStream;

        #region Events
        public event EventHandler<DataAvailableEventArgs>? DataAvailableEvent;
        public event EventHandler<EventArgs>? PipeClosedEvent;
        #endregion

        #region Fields
        private bool disposedValue;

        protected string PipeName;
        #endregion

        #region Abstract Methods
        /// <summary>
        /// Subclass hook run before the stream is closed; an exception from it is logged and does
        /// not prevent the stream from being closed.
        /// </summary>
        protected abstract void CloseStream();
        #endregion

        /// <summary>
        /// Becomes true once Close starts and is never reset, so a closed pipe cannot be reopened.
        /// </summary>
        protected bool IsStopping = false;
        protected readonly object LockingObject = new object();

        public BasicPipe() : base()
        {
            Id = Guid.NewGuid().ToString();
        }

        protected void SetPipeStream(PipeStream p) => PipeStream = p;

        public void Close()
        {
            LogManager.InternalLogger.DebugFormat("BasePipe: Closing Pipe with id {0}", Id);
            // Set before anything else so that a read callback finishing with zero bytes during
            // the close does not raise PipeClosedEvent.
            IsStopping = true;
            try
            {
                CloseStream();
            }
            catch (Exception e)
            {
                LogManager.InternalLogger.Error(e);
            }
            finally
            {
                // Runs even when CloseStream throws. Because the stream is nulled here, a second
                // Close skips this block.
                if (PipeStream != null)
                {
                    PipeStream.Close();

                    PipeStream.Dispose();

                    PipeStream = null;
                }
            }
        }

        protected void BeginRead(PipeReadContext ctx)
        {
            try
            {
                // The buffer is allocated once per context and reused by every continuation read
                // of the same message.
                if (ctx.Data == null)
                    ctx.Data = new byte[MaxLen];
                if (PipeStream == null)
                {
                    LogManager.InternalLogger.Error("BasePipe: Invalid pipe while attempting to read stream!");
                    return;
                }
                PipeStream.BeginRead(ctx.Data, 0, MaxLen, EndReadCallback, ctx);
            }
            catch (Exception e)
            {
                LogManager.InternalLogger.Error(e);
            }
        }

        /// <summary>
        /// Called when a read completes. Each successful call either schedules another read for the
        /// same message or delivers it and starts a new context, which keeps the loop going.
        /// </summary>
        private void EndReadCallback(IAsyncResult result)
        {
            int readLen = 0;
            try
            {
                if (PipeStream == null)
                    return;
                // Any exception here ends the read loop without raising PipeClosedEvent.
                readLen = PipeStream.EndRead(result);
            }
            catch (Exception e)
            {
                LogManager.InternalLogger.ErrorFormat("BasePipe: Pipe {0} thrown an unexpected exception: {1}", Id, e);
                return;
            }
            LogManager.InternalLogger.DebugFormat("BasePipe: Pipe {0} finished reading {1} bytes", Id, readLen);
            // Pipe finished
            if (readLen <= 0)
            {
                LogManager.InternalLogger.DebugFormat("BasePipe: Pipe {0} invalid number of read bytes. Closing stream.", Id);
                // Checked again under LockingObject, the same lock ServerPipe's connection
                // callback uses, so a concurrent Close leads to neither the event nor a second
                // Close.
                if (!IsStopping)
                {
                    LogManager.InternalLogger.DebugFormat("BasePipe: Null read length on pipe {0} while not stopping. Remote client pipe closed", Id);
                    lock (LockingObject)
                    {
                        if (!IsStopping)
                        {
                            OnDisconnected();
                            Close();
                        }
                    }
                }
                return;
            }
            // The same context object passed to PipeStream.BeginRead, carrying the buffer and the
            // partial message.
            PipeReadContext ctx = (PipeReadContext)result.AsyncState;
            try
            {
                ctx.MemoryStream.Write(ctx.Data, 0, readLen);

                // In message mode a partial message leaves IsMessageComplete false, so the next
                // read appends to the same MemoryStream.
                if (!PipeStream.IsMessageComplete)
                {

                    LogManager.InternalLogger.DebugFormat("BasePipe: Pipe {0} read bytes {1} is not enough. Scheduling another read op", Id, readLen);
                    BeginRead(ctx);
                    return;
                }
            }
            catch (Exception e)
            {
                LogManager.InternalLogger.Error(e);
                return;
            }
            LogManager.InternalLogger.DebugFormat("BasePipe: Pipe {0} read bytes {1} finished. Calling handler.", Id, readLen);
            // ToArray copies the assembled bytes. The handler then runs synchronously on this
            // callback before the next read is posted, so a slow handler delays all further reads.
            var data = ctx.MemoryStream.ToArray();
            ctx.MemoryStream = null;
            OnReadDataEvent(data);
            // Keep reading
            BeginRead(new PipeReadContext() { MemoryStream = new MemoryStream() });
        }

        public async Task SendData(byte[] bytes)
        {
            LogManager.InternalLogger.DebugFormat("BasePipe: SendData: Writing {0} bytes to named pipe {1}", bytes.Length, Id);
            try
            {
                // The whole array is written in one call, and in message mode one write forms one
                // message for the peer. Exceptions, including those after Close has nulled the
                // stream, are logged and not rethrown.
                await PipeStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                LogManager.InternalLogger.DebugFormat("BasePipe: SendData: Writing {0} bytes to named pipe {1} completed!", bytes.Length, Id);
            }
            catch (Exception ex)
            {
                LogManager.InternalLogger.DebugFormat("BasePipe: SendData: exception when writing to named pipe {0}: {1}", Id, ex);
            }
        }

        private void OnDisconnected()
        {
            if (PipeClosedEvent != null)
            {
                PipeClosedEvent.Invoke(this, new EventArgs());
            }
        }

        private void OnReadDataEvent(IList<byte> data)
        {
            if (DataAvailableEvent != null)
            {
                DataAvailableEvent.Invoke(this, new DataAvailableEventArgs() { Data = data });
            } else
            {
                LogManager.InternalLogger.DebugFormat("BasePipe: No on read data event set on pipe {0}!", Id);
            }
        }


        /// <summary>
        /// Standard dispose pattern; only explicit disposal closes the pipe, and disposedValue
        /// makes repeated calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Close();
                }

                disposedValue = true;
            }
        }


        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }


    }

    internal class ClientPipe : BasicPipe
    {
        private System.IO.Pipes.NamedPipeClientStream NamedClientPipe;

        public ClientPipe(string serverName, string pipeName)
        {
            PipeName = pipeName;
            // "." as the server name addresses the local machine; PipeOptions.Asynchronous is
            // needed for the BeginRead-based loop.
            NamedClientPipe = new NamedPipeClientStream(serverName,
                                                       pipeName,
                                                       PipeDirection.InOut,
                                                       PipeOptions.Asynchronous);
            SetPipeStream(NamedClientPipe);
        }

        /// <summary>
        /// Returns false instead of throwing, including when Connect times out after the given
        /// number of milliseconds.
        /// </summary>
        public bool Connect(int timeout = 5000)
        {
            try
            {
                LogManager.InternalLogger.DebugFormat("BasePipe: Pipe with Id {0} is trying to connect to the remote Server Pipe with id {1}", Id, PipeName);

                NamedClientPipe.Connect(timeout);
                // ReadMode can only be set once the pipe is connected, so it follows Connect.
                // Message mode makes IsMessageComplete meaningful for the read loop.
                NamedClientPipe.ReadMode = PipeTransmissionMode.Message;
                if (!NamedClientPipe.IsConnected)
                {
                    LogManager.InternalLogger.DebugFormat("BasePipe: Pipe {0}: unable to connect to server!", Id);
                    return false;
                }
                BeginRead(new PipeReadContext() { MemoryStream = new MemoryStream() });
                return true;
            }
            catch (Exception e)
            {
                LogManager.InternalLogger.DebugFormat("BasePipe: Unexpected exception while connecting to pipe with Id {1}: {0}", e, PipeName);
            }
            return false;
        }


        /// <summary>
        /// Nothing extra to do for a client; Close closes and disposes the stream itself.
        /// </summary>
        protected override void CloseStream()
        {
        }
    }

    internal class ServerPipe : BasicPipe
    {
        private System.IO.Pipes.NamedPipeServerStream NamedServerPipe;

        public EventHandler<PipeConnectedEvent> OnPipeConnectedEvent;

        public ServerPipe(string pipeName) : base()
        {
            PipeName = pipeName;
            // MaxAllowedServerInstances lets several server instances with the same name coexist;
            // each ServerPipe serves one client.
            NamedServerPipe = new NamedPipeServerStream(pipeName,
                                                        PipeDirection.InOut,
                                                        NamedPipeServerStream.MaxAllowedServerInstances,
                                                        PipeTransmissionMode.Message,
                                                        PipeOptions.Asynchronous
                        );

            SetPipeStream(NamedServerPipe);

            // Listening starts as soon as the object is constructed, with no separate start call.
            NamedServerPipe.BeginWaitForConnection(WaitForConnectionCallBack, null);
        }

        /// <summary>
        /// When Close has already begun, the callback skips EndWaitForConnection and does not start
        /// reading.
        /// </summary>
        private void WaitForConnectionCallBack(IAsyncResult result)
        {
            if (!IsStopping)
            {
                lock (LockingObject)
                {
                    if (!IsStopping)
                    {
                        try
                        {
                            NamedServerPipe.EndWaitForConnection(result);
                        }
                        catch (Exception e)
                        {
                            LogManager.InternalLogger.Error(e);
                            return;
                        }
                        OnConnected();
                        BeginRead(new PipeReadContext() { MemoryStream = new MemoryStream() });
                    }
                }
            }
        }

        private void OnConnected()
        {
            if (OnPipeConnectedEvent != null)
            {
                OnPipeConnectedEvent.Invoke(this, new PipeConnectedEvent() { PipeName = PipeName });
            }
        }

        protected override void CloseStream()
        {
            // Disconnect is only valid on a connected server pipe, hence the check.
            if (NamedServerPipe.IsConnected)
            {
                NamedServerPipe.Disconnect();
            }
        }
    }
}
