/*
 * Holds serial port settings whose properties can only be set through a constructor. Anything a
 * constructor leaves out keeps its property default: 8 data bits, no parity, one stop bit, an
 * 8192-byte read buffer and a 4096-byte write buffer, infinite timeouts and RTS enabled.
 */
using System.IO.Ports;
using System.Threading;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.ComPort
{
    public class ComPortConfiguration : IComPortConfiguration
    {
        private const int DefaultPortSettingsBufferSizes = 4096;

        /// <summary>
        /// BaudRate stays at zero here, and every other property keeps its default.
        /// </summary>
        public ComPortConfiguration()
        {
        }
        public ComPortConfiguration(int baudRate)
        {
            // The baud rate is checked against a lower bound of zero.
            BaudRate = baudRate.ThrowIfLessThan(nameof(baudRate), 0);
        }

        public ComPortConfiguration(int baudRate,
            int readBufferSize,
            int writeBufferSize,
            int readTimeoutMillisconds = Timeout.Infinite,
            int writeTimeoutMilliseconds = Timeout.Infinite,
            Parity parity = Parity.None,
            int dataBits = 8,
            StopBits stopBits = StopBits.One,
            bool? manuallySetRtsCtsFlowControl = true)
        {
            // Buffer sizes, timeouts and data bits are stored without any checks; only the baud
            // rate is validated.
            ReadBufferSize = readBufferSize;
            WriteBufferSize = writeBufferSize;

            BaudRate = baudRate.ThrowIfLessThan(nameof(baudRate), 0);
            ReadTimeoutInMilliseconds = readTimeoutMillisconds;
            WriteTimeoutInMilliseconds = writeTimeoutMilliseconds;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
            // A null value leaves the port's RTS line as SerialPort sets it, because the factory
            // assigns RtsEnable only when this has a value.
            EnableRequestToSendClearToSend = manuallySetRtsCtsFlowControl;
        }


        public int BaudRate { get; private set; }

        public int DataBits { get; private set; } = 8;

        public Parity Parity { get; private set; }

        public int ReadBufferSize { get; private set; } = DefaultPortSettingsBufferSizes * 2;

        public int WriteBufferSize { get; private set; } = DefaultPortSettingsBufferSizes;

        public StopBits StopBits { get; private set; } = StopBits.One;

        public int ReadTimeoutInMilliseconds { get; private set; } = Timeout.Infinite;

        public int WriteTimeoutInMilliseconds { get; private set; } = Timeout.Infinite;

        public bool? EnableRequestToSendClearToSend { get; private set; } = true;
    }
}
