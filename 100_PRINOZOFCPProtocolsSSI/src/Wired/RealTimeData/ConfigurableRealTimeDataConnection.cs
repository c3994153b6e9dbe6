/*
 * Hands out real-time data reads through an injected delegate and reports its own disposal to its
 * creator through a callback. Every ReadRealTimeData call runs the delegate anew, and the creator
 * can use the dispose callback to track how many connections are still open.
 */
using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData
{
    public class ConfigurableRealTimeDataConnection : IRealTimeDataConnection
    {

        private readonly Func<byte[]> _readCommand;
        private readonly Action _onDispose;
        private bool _disposed;

        public ConfigurableRealTimeDataConnection(Func<byte[]> readCommand, Action onDispose)
        {
            _readCommand = readCommand;
            _onDispose = onDispose;
        }

        public byte[] ReadRealTimeData()
        {
            return _readCommand();
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Runs only on the first Dispose call, so the owner's reference is released once.
            if (_disposed)
                return;
            _disposed = true;
            _onDispose();
        }
        #endregion
    }
}
