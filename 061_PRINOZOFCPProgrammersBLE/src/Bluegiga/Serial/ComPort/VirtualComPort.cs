/*
 * Wraps one SerialPort behind IVirtualComPort, adding logging and a disposed flag. Open refuses to
 * run after Dispose and does nothing if the port is already open. Otherwise it opens the port and
 * empties both buffers and the base stream, so bytes left over from before the open are neither
 * read nor sent. Close and Dispose log an IOException and swallow it, so tearing down a port whose
 * device has gone away does not throw.
 */
using System;
using System.IO;
using System.IO.Ports;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.ComPort
{
    public sealed class VirtualComPort : IVirtualComPort
    {
        public VirtualComPort(SerialPort serialPort, ICategorizedLogger logger = null)
        {
            _serialPort = serialPort.ThrowIfNull(nameof(serialPort));

            // Without a logger, this falls back to the shared common logger under this class's
            // category.
            _logger = logger ?? Logger.Common().BindCategory(nameof(VirtualComPort));

            PortLabel = serialPort.PortName;
        }

        public string PortLabel { get; }

        public bool IsOpen => _serialPort.IsOpen;

        public Stream PortStream => _serialPort?.BaseStream;

        public IComPortConfiguration Configuration { get; }

        private void DisposeInternal()
        {
            // This flag makes Dispose run only once. It is set even when disposal threw an
            // IOException, so a failed disposal is not retried.
            if (!_disposed)
            {
                try
                {
                    _serialPort?.Dispose();
                }
                catch (IOException ioEx)
                {
                    _logger.Debug($"Caught IOException attempting to dispose COM port {PortLabel}", ioEx);
                    //NO-OP
                }

                _disposed = true;
            }
        }

        public void Open()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException($"Port {PortLabel} is disposed.");
            }

            if (!_serialPort.IsOpen)
            {
                _logger.Info($"Attempting to open COM port {PortLabel}");

                try
                {
                    _serialPort.Open();

                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();

                    _serialPort.BaseStream.Flush();
                }
                catch (Exception ex)
                {
                    _logger.Error($"Caught {ex.Message} attempting to open COM port {PortLabel}", ex);;
                    // The failure is logged and rethrown unchanged. The wrapper is not marked
                    // disposed, so the caller may still retry Open or dispose it.
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlike Open, Close does not check the disposed flag. Only IOException is swallowed;
        /// other exceptions propagate.
        /// </summary>
        public void Close()
        {
            try
            {
                _logger.Info($"Closing COM port {PortLabel}");

                _serialPort.Close();
            }
            catch (IOException ioEx)
            {
                _logger.Debug($"Caught IOException attempting to close COM port {PortLabel}", ioEx);
                //let it go...
            }
        }

        public void Dispose()
        {
            DisposeInternal();
        }

        private readonly SerialPort _serialPort;

        private readonly ICategorizedLogger _logger;

        private bool _disposed;
    }
}
