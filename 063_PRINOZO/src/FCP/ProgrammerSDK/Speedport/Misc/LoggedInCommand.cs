using System;
using System.Globalization;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;
using InvalidDataException = PRINOZO.FCP.Programmers.Speedport.Exceptions.InvalidDataException;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Class to house the Logged In Command
    /// </summary>
    internal class LoggedInCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "LoggedInCommand";

        #region Enumerations
        /// <summary>
        /// Contained Command constants:
        /// CommandID
        /// CmdResult_StartIndex
        /// OutputResponse_PayloadSize
        /// LoginHandle_StartIndex
        /// </summary>
        private enum Constants
        {
            /// <summary>
            /// Command 0x03 returns the login handle in bytes 0 and 1 and the logged-in flag in
            /// byte 2.
            /// </summary>
            CommandID = 0x03,
            CmdResult_StartIndex = 0x02,
            OutputResponse_PayloadSize = 3,
            LoginHandle_StartIndex = 0x00
        }
        #endregion

        #region Private Data Members
        /// <summary>
        /// Object to store the Login Handle
        /// </summary>
        private Status m_status;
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
        /// Gets or sets the status command response
        /// </summary>
        private Status MyStatus
        {
            get
            {
                return this.m_status;
            }
            set
            {
                this.m_status = value;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of LoggedInCommand
        /// </summary>
        public LoggedInCommand()
        {
            // Starts with a zero Status so MyStatus is not null before the first call.
            this.MyStatus = new Status((byte)0, (byte)0, 0);
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// public interface to the Logged In command signature
        /// </summary>
        /// <param name="programmer">USBProgrammer Object used to store the Login Handle</param>
        /// <returns>A status object</returns>
        public Status LoggedIn(Interop.USBProgrammer programmer)
        {
            // Cleared before the command, so if PerformCommand throws, any earlier Status is not
            // kept.
            this.MyStatus = null;
            Logger.Instance.Log(ClassName, myClassName, "ENTER");
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle());
            Logger.Instance.Log(ClassName, myClassName, "Performed a Get Status command");

            this.ProcessResponse(response);
            Logger.Instance.Log(ClassName, myClassName, "EXIT");
            return this.MyStatus;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Parses the response data retrieving the Login Handle and the Log State. 
        /// </summary>
        /// <param name="response">the response object from the login command</param>
        private void ProcessResponse(CommandResponseInfo response)
        {
            // A fresh Status for each response, so values from earlier calls never carry over.
            MyStatus = new Status((byte)0, (byte)0, 0);

            if (response.PayloadSize >= (ushort)Constants.OutputResponse_PayloadSize)
            {
                // The 16-bit handle at index 0 is decoded by GetUInt16FromByteBuffer. Its byte
                // order is defined there.
                this.MyStatus.LoginHandle = CommandRequestInfo.GetUInt16FromByteBuffer(response.Payload, (int)Constants.LoginHandle_StartIndex);
                this.MyStatus.LoggedInFlag = response.Payload[(int)Constants.CmdResult_StartIndex];
            }
            else
            {
                // Set to null before throwing, so a failed parse leaves no Status behind.
                this.MyStatus = null;
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }
        }
        #endregion
    }
}
