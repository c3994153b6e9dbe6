/*
 * Describes a serial port's settings as a read-only ISerialPortConfig, plus a builder that sets
 * them one value at a time before ReturnConfig hands back the result. Parity and StopBits are the
 * System.IO.Ports types.
 */
using System.IO.Ports;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config
{
    public interface ISerialPortConfig
    {
        public string PortName { get; }

        public int BaudRate { get; }
        public Parity Parity { get; }
        public int DataBits { get; }

        public int ReadBufferSize { get; }
        public int WriteBufferSize { get; }

        public StopBits StopBits { get; }

        public int ReadTimeout { get; }
        public int WriteTimeout { get; }

        public bool UseRTSCTS { get; }
    }

    public interface ISerialPortConfigBuilder
    {
        void ConfigureNewPort(string portName);

        void SetBaudRate(int baudRate);
        void SetParity(Parity parity);
        void SetStopBit(StopBits stopBits);
        void SetDataBits(int dataBits);

        void SetReadBufferSize(int byteLen);
        void SetWriteBufferSize(int byteLen);

        void SetPortName(string portName);
        /// <summary>
        /// Timeouts are given in milliseconds as int, matching the int ReadTimeout and WriteTimeout
        /// on the config.
        /// </summary>
        void SetWriteTimeout(int msTimeout);
        void SetReadTimeout(int msTimeout);
        void SetEnableRTS(bool enableRTS);

        ISerialPortConfig ReturnConfig();
    }
}
