using System;
using System.Globalization;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Wraps command 0x02, which reads the hardware and firmware version of the programmer. It
    /// sends no login handle, so it can run before a login.
    /// </summary>
    internal class GetVersionCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "GetVersionCommand";
        /// <summary>
        /// The object which stores version info for the GetVerion command
        /// </summary>
        private Misc.Version m_version;

        #region Constructor

        /// <summary>
        /// Creates a new instance of GetVersionCommand
        /// </summary>
        public GetVersionCommand()
        {
            // Starts with an empty Version, so MyVersion is never null before the first GetVersion
            // call.
            this.MyVersion = new Misc.Version();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Performs the get version command
        /// </summary>
        /// <param name="Programmer">The USB speed port programmer</param>
        /// <returns>A version object</returns>
        public Version GetVersion(Interop.USBProgrammer Programmer)
        {
            // Each call sends the command again and replaces MyVersion. The object returned is the
            // one built from this response.
            Logger.Instance.Log(ClassName, "GetVersion", "ENTER");
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(Programmer, (ushort)Constants.CommandID);
            Logger.Instance.Log(ClassName, "GetVersion", "Performed a get version command");
            this.ProcessResponse(response);
            Logger.Instance.Log(ClassName, "GetVersion", "EXIT");
            return this.MyVersion;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Parses out the version data
        /// </summary>
        /// <param name="response">The command response object</param>
        private void ProcessResponse(CommandResponseInfo response)
        {
            // The response must hold all six version bytes. If it is shorter, an
            // InvalidDataException is thrown and MyVersion keeps its earlier value.
            if (response.PayloadSize >= (ushort)Constants.OutputResponse_PayloadSize)
            {
                this.BuildVersion(response.Payload);
                Logger.Instance.Log(ClassName, "ProcessResponse", " Version -> " + this.MyVersion.ToString());
            }
            else
            {
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                throw new Programmers.Speedport.Exceptions.InvalidDataException("Invalid data from the USB speed port programmer");
            }
        }

        /// <summary>
        /// Takes the cmd result from the USB Programmer and puts it into a version structure.
        /// </summary>
        /// <param name="data">Version data from a FC5 Programmer</param>
        private void BuildVersion(byte[] data)
        {
            // This checks the array length itself, which can differ from the reported PayloadSize,
            // so that the six reads below cannot go past the end.
            if (data.Length >= 6)
            {
                // The bytes are read in order from Version_StartIndex. For example, payload 01 02
                // 03 04 00 05 gives hardware 0x01/0x02, firmware 3.4 and build 0x00/0x05.
                Version version = new Version
                {
                    HardwareVersionMsb = data[(int)Constants.Version_StartIndex + 0],
                    HardwareVersionLsb = data[(int)Constants.Version_StartIndex + 1],
                    FirmwareVersionMajor = data[(int)Constants.Version_StartIndex + 2],
                    FirmwareVersionMinor = data[(int)Constants.Version_StartIndex + 3],
                    FirmwareBuildMsb = data[(int)Constants.Version_StartIndex + 4],
                    FirmwareBuildLsb = data[(int)Constants.Version_StartIndex + 5],
                };
                // MyVersion is replaced only after all six bytes have been read, so a failure
                // never leaves it partly filled.
                this.MyVersion = version;
            }
            else
            {
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)");
                throw new Programmers.Speedport.Exceptions.InvalidDataException("Invalid data from the USB speed port programmer");
            }
        }

        #endregion Private Methods

        #region Enumerations

        /// <summary>
        /// Constants used by the get version command
        /// </summary>
        private enum Constants
        {
            /// <summary>
            /// Command ID for the get version command
            /// </summary>
            CommandID = 0x02,

            /// <summary>
            /// Starting index of the data that contains the version info.
            /// </summary>
            Version_StartIndex = 0x00,

            /// <summary>
            /// Size of the output response
            /// </summary>
            OutputResponse_PayloadSize = 0x06
        }

        #endregion Enumerations

        #region Properties

        /// <summary>
        /// Gets the name of this class
        /// </summary>
        private static string ClassName
        {
            get
            {
                return myClassName;
            }
        }

        /// <summary>
        /// Gets or sets the version command response
        /// </summary>
        private Version MyVersion
        {
            get
            {
                return this.m_version;
            }
            set
            {
                this.m_version = value;
            }
        }

        #endregion Properties
    }
}
