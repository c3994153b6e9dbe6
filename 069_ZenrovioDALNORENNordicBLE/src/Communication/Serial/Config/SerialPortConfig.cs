/*
 * Holds the settings for opening a serial port as plain mutable properties with no validation, so
 * ranges and defaults depend on whoever fills it in, such as the builder.
 */
using System.IO.Ports;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config
{
    public class SerialPortConfig : ISerialPortConfig
    {
        /// <summary>
        /// Chains to the empty constructor and then stores the name; every other property keeps its
        /// type default until it is set.
        /// </summary>
        public SerialPortConfig(string portName) : this() 
        {
            PortName = portName;
        }

        public SerialPortConfig() {
            
        }

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public int DataBits { get; set; }
        public int ReadBufferSize { get; set; }
        public int WriteBufferSize { get; set; }
        public StopBits StopBits { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public bool UseRTSCTS { get; set; }
    }
}
