/*
 * Builds one serial port configuration at a time. ConfigureNewPort starts a fresh config with
 * parity, data bits, stop bits, buffer sizes and timeouts already set. Each setter first checks
 * its argument and then changes that same config. ReturnConfig hands it out. The intended order is
 * ConfigureNewPort, then setters, then ReturnConfig. ConfigureNewPort never sets BaudRate, so it
 * stays 0 unless SetBaudRate is called.
 */
using System;
using System.IO.Ports;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config
{
    public class SerialPortConfigBuilder : ISerialPortConfigBuilder
    {
        /// <summary>
        /// This is the config under construction. It is null until ConfigureNewPort or any setter
        /// runs, and each later call changes this same object.
        /// </summary>
        private SerialPortConfig _lastConfig;

        public const int DefaultReadBufferSize = 4096;
        public const int DefaultWriteBufferSize = 2048;
        /// <summary>
        /// In System.IO.Ports, -1 means an infinite timeout. ConfigureNewPort uses it for both read
        /// and write.
        /// </summary>
        public const int DefaultReadTimeout = -1;
        
        public void ConfigureNewPort(string portName)
        {
            // Replaces any earlier config. A reference already returned by ReturnConfig keeps the
            // old object.
            _lastConfig = new SerialPortConfig(portName);

            _lastConfig.Parity = Parity.None;
            _lastConfig.ReadBufferSize = 8192;
            _lastConfig.WriteBufferSize = DefaultWriteBufferSize;
            _lastConfig.StopBits = StopBits.One;
            _lastConfig.DataBits = 8;
            _lastConfig.ReadTimeout = _lastConfig.WriteTimeout = DefaultReadTimeout;
        }

        public ISerialPortConfig ReturnConfig()
        {
            // Returns the live object, not a copy, so setters called afterwards still change what
            // the caller holds. It is null if nothing has been configured yet.
            return _lastConfig;
        }

        public void SetBaudRate(int baudRate)
        {
            if (baudRate <= 0)
            {
                throw new ArgumentOutOfRangeException("baudRate");
            }

            CheckLastConfigExists();
            _lastConfig.BaudRate = baudRate;
        }

        public void SetDataBits(int dataBits)
        {
            // Only 7 or 8 is accepted. For example, 5 or 9 throws.
            if (dataBits < 7 || dataBits > 8)
            {
                throw new ArgumentOutOfRangeException("dataBits");
            }

            CheckLastConfigExists();
            _lastConfig.DataBits = dataBits;
        }

        public void SetParity(Parity parity)
        {
            // Enum.IsDefined rejects values cast from integers outside the enum, such as
            // (Parity)99.
            if (!Enum.IsDefined(typeof(Parity), parity))
            {
                throw new ArgumentOutOfRangeException("parity");
            }

            CheckLastConfigExists();
            _lastConfig.Parity = parity;
        }

        public void SetReadBufferSize(int byteLen)
        {
            if (byteLen < 0)
            {
                throw new ArgumentOutOfRangeException("byteLen");
            }

            CheckLastConfigExists();
            _lastConfig.ReadBufferSize = byteLen;
        }

        public void SetStopBit(StopBits stopBits)
        {
            if (!Enum.IsDefined(typeof(StopBits), stopBits))
            {
                throw new ArgumentOutOfRangeException("stopBits");
            }

            CheckLastConfigExists();
            _lastConfig.StopBits = stopBits;
        }

        public void SetWriteBufferSize(int byteLen)
        {
            if (byteLen < 0)
            {
                throw new ArgumentOutOfRangeException("byteLen");
            }

            CheckLastConfigExists();
            _lastConfig.WriteBufferSize = byteLen;
        }

        private void CheckLastConfigExists()
        {
            // Lets setters work without ConfigureNewPort. In that case none of its defaults are
            // applied, and every unset property keeps its type default.
            if (_lastConfig == null)
            {
                _lastConfig = new SerialPortConfig();
            }
        }

        public void SetPortName(string portName)
        {
            // An empty name is rejected as well, even though the exception thrown is
            // ArgumentNullException.
            if (string.IsNullOrEmpty(portName))
            {
                throw new ArgumentNullException("portName");
            }

            CheckLastConfigExists();
            _lastConfig.PortName = portName;
        }

        public void SetWriteTimeout(int msTimeout)
        {
            // There is no range check here, so any int, including negatives, is stored as given.
            CheckLastConfigExists();
            _lastConfig.WriteTimeout = msTimeout;
        }

        public void SetReadTimeout(int msTimeout)
        {
            CheckLastConfigExists();
            _lastConfig.ReadTimeout = msTimeout;
        }
        
        public void SetEnableRTS(bool enableRTS) 
        {
            CheckLastConfigExists();
            _lastConfig.UseRTSCTS = enableRTS;
        }

    }
}
