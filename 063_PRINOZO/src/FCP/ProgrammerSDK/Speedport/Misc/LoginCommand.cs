using System;
using System.Globalization;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;
using InvalidDataException = PRINOZO.FCP.Programmers.Speedport.Exceptions.InvalidDataException;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Class to represent the Login command
    /// </summary>
    internal class LoginCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "LoginCommand";

        #region Enumerations
        /// <summary>
        /// Enum for Login constants
        /// </summary>
        private enum Constants
        {
            /// <summary>
            /// Constant for the Login Command ID
            /// </summary>
            CommandID = 0x04,

            /// <summary>
            /// Constant showing the Start Index for the LoginHandle
            /// </summary>
            LoginHandle_StartIndex = 0x00,

            /// <summary>
            /// Constant showing the size of the Login Handle
            /// </summary>
            LoginHandle_Size = 0x02,

            /// <summary>
            /// Constant hiowing the expected size of the OutPutResponse data
            /// </summary>
            OutputResponse_PayloadSize = 0x02
        }
        #endregion

        #region Private Data Members
        /// <summary>
        /// Holds the Login Handle
        /// </summary>
        private uint m_loginHandle;
        #endregion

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
        /// Gets or sets the login handle
        /// </summary>
        private uint MyLoginHandle
        {
            get
            {
                return this.m_loginHandle;
            }
            set
            {
                this.m_loginHandle = value;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of LoginCommand
        /// </summary>
        public LoginCommand()
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Public interface to the Login command signature.
        /// </summary>
        /// <param name="Programmer">Current USBProgrammer</param>
        /// <returns>The login handle</returns>
        public uint Login(Interop.USBProgrammer Programmer)
        {
            Logger.Instance.Log(ClassName, "Login", "ENTER");
            // Sent without a login handle, because this command is what obtains one.
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(Programmer, (ushort)Constants.CommandID);
            Logger.Instance.Log(ClassName, "Login", "Performed a login command");
            this.ProcessResponse(response);
            Logger.Instance.Log(ClassName, "Login", "EXIT");
            return this.MyLoginHandle;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Parses the response from the Login Command, extracting a Login Handle from the returned Resultant Byte Data. 
        /// </summary>
        /// <param name="response">The response from the Login command</param>
        private void ProcessResponse(CommandResponseInfo response)
        {
            // Reset first, so a failed parse throws with the stored handle at 0 rather than an old
            // value.
            this.MyLoginHandle = 0;

            if (response.PayloadSize >= (ushort)Constants.OutputResponse_PayloadSize)
            {
                // Only 16 bits are read, so the stored uint handle is always 65535 or less.
                this.MyLoginHandle = CommandRequestInfo.GetUInt16FromByteBuffer(response.Payload, (int)Constants.LoginHandle_StartIndex);
                Logger.Instance.Log(ClassName, "Login", "Login handle -> " + this.MyLoginHandle.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                Logger.Instance.Log(ClassName, "Login", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }
        }
        #endregion
    }
}
