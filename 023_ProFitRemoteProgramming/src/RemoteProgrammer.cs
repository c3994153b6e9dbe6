using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.Remote.Device;
using PRINOZO.FCP.Programmers.BLE.Remote.Programmer;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace ProFit.RemoteProgramming
{
    /// <summary>
    /// Class Remote Programmer
    /// </summary>
    /// <remarks>This is a simple wrapper so that components can hold on to a reference to the connection in order to
    /// close it without needing a dependency on the cloud remote session connection manager
    /// Unit tests can't be done
    /// </remarks>
    internal class RemoteProgrammer : Programmer, IDisposable
    {
        private readonly IRemoteProgrammingSession _remoteProgrammingSession;
        private IRemoteProgrammerConnection _remoteProgrammerConnection;
        private bool _disposed;

        /// <summary>
        /// Constructor that takes a remote programming session
        /// </summary>
        /// <param name="remoteProgrammingSession">Remote Programming Session</param>
        public RemoteProgrammer(IRemoteProgrammingSession remoteProgrammingSession)
        {
            _remoteProgrammingSession = remoteProgrammingSession.ThrowIfNull(nameof(remoteProgrammingSession));
        }

        /// <inheritdoc />
        public override ProgrammerType ProgrammerType => ProgrammerType.Remote;

        /// <inheritdoc />
        public override ProgrammerCommunicationMethods CommunicationType => ProgrammerCommunicationMethods.Cloud;

        /// <inheritdoc />
        public override string Serial => "RemoteProgrammer";

        /// <inheritdoc />
        public override IProgrammerConnection Open(ICommonDataPath commonDataPath, Logger logger)
        {
            // After Dispose the connection reference is null, so opening must be refused instead
            // of silently creating a new connection.
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(RemoteProgrammer), "Remote programmer is disposed.");
            }

            // The connection is created lazily once and reused, so repeated Open calls return the
            // same instance.
            if (_remoteProgrammerConnection == null)
            {
                // Only the bound logger is passed; the other constructor arguments are left null.
                _remoteProgrammerConnection = new RemoteProgrammerConnection(logger.BindCategory(this), null, null, null);
            }

            // An existing but closed connection is reopened on the same session rather than
            // replaced.
            if (!_remoteProgrammerConnection.IsOpen)
            {
                _remoteProgrammerConnection.Open(_remoteProgrammingSession);
            }

            return _remoteProgrammerConnection;
        }

        /// <inheritdoc />
        public override Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, Logger logger, CancellationToken cancellationToken = default)
        {
            // Opening is synchronous, so the async variant completes before returning and ignores
            // the cancellation token.
            return Task.FromResult(Open(commonDataPath, logger));
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup connection events.
        /// </summary>
        /// <param name="disposing">Indicates whether called from the Dispose method or the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Disposing the programmer also disposes the connection it handed out, which
                // closes it for every holder of that reference.
                _remoteProgrammerConnection?.Dispose();
                _remoteProgrammerConnection = null;
            }

            _disposed = true;
        }
    }
}
