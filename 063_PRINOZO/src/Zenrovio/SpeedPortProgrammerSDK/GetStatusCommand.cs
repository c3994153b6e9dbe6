using System.Globalization;

namespace Zenrovio.SpeedPortProgrammerSDK
{
    using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
    using PRINOZO.FCP.Programmers.Speedport.Exceptions;
    using PRINOZO.FCP.ProgrammerSDK.Speedport.Interop;
    using PRINOZO.FCP.ProgrammerSDK.Speedport.Misc;

    /// <summary>
    /// Each GetStatus call sends one request and rebuilds MyStatus from the reply; the object keeps
    /// no other state between calls.
    /// </summary>
    internal class GetStatusCommand
    {
        #region Private constants(Direct constants and Enumerations)

        /// <summary>
        /// represents the class name constant
        /// </summary>
        private const string m_myClassName = "GetStatusCommand";

        /// <summary>
        /// Contains the constant values used in this class
        /// </summary>
        private enum Constants
        {
            /// <summary>
            /// Command ID of GetStatusCommand
            /// </summary>
            CommandID = 3,

            /// <summary>
            /// index for CmdResult in response for GetStatus command
            /// </summary>
            CmdResult_StartIndex = 2,

            /// <summary>
            /// Size of the payload of response GetStatus command
            /// </summary>
            OutputResponse_PayloadSize = 3,

            /// <summary>
            /// LoginHandle start index in the response for GetStatus command
            /// </summary>
            LoginHandle_StartIndex = 0
        }


        #endregion

        #region Private member declarations

        /// <summary>
        /// represents the status obtained from getstatus command
        /// </summary>
        private Status m_status;
            
        #endregion

        #region Private Properties
        /// <summary>
        /// Property to access the class name (mostly used for logging purpose)
        /// </summary>
        private static string ClassName => m_myClassName;

        #endregion

        #region public properties
        /// <summary>
        /// Property to access the Status object
        /// </summary>
        public Status MyStatus
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public GetStatusCommand()
        {
            // Gives MyStatus a non-null default until the first GetStatus call replaces it.
            this.MyStatus = new Status(0, 0, 0u);
        }

        #endregion
            
        #region Public Member Methods

        /// <summary>
        /// This method gets the status
        /// </summary>
        /// <param name="Programmer">represents the programmer to send the command to</param>
        /// <returns>Status</returns>
        public Status GetStatus(USBProgrammer Programmer)
        {
            //clear out the exisiting values 
            this.MyStatus = null;

            // MyStatus was set to null just above, so if PerformCommand throws, the status from an
            // earlier call is not left in place.
            Logger.Instance.Log(ClassName, "GetStatus", "ENTER");

            // perform the command
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(Programmer, (ushort)GetStatusCommand.Constants.CommandID);

            Logger.Instance.Log(ClassName, "GetStatus", "Performed a Get Status command");

            // process the response
            ProcessResponse(response);

            // On success the returned object is the same one held in MyStatus, so a caller sees
            // later changes made through either reference.
            Logger.Instance.Log(ClassName, "GetStatus", "EXIT");

            // return the status
            return this.MyStatus;
        }

        #endregion

        #region Private  Member Methods

        /// <summary>
        /// This method does the response processing. it transfers the response data to an instance of Status class
        /// </summary>
        /// <param name="response">represents the response</param>
        private void ProcessResponse (CommandResponseInfo response)
        {
            // create a new Status object and set it to default values
            MyStatus = new Status(0, 0, 0u);

            // check for validity and copy data
            if (response.PayloadSize >= (int)GetStatusCommand.Constants.OutputResponse_PayloadSize)
            {
                // The payload holds the login handle in bytes 0 and 1 and the logged-in flag in
                // byte 2, so three bytes is the least that can be read without going past the
                // buffer.
                MyStatus.LoggedInFlag = response.Payload[(int)GetStatusCommand.Constants.CmdResult_StartIndex];
                // The handle is read as 16 bits and widened to uint; bytes 0 and 1 are split into
                // the handle by the shared buffer helper, so any byte order comes from that
                // helper.
                MyStatus.LoginHandle = (uint)(CommandRequestInfo.GetUInt16FromByteBuffer(response.Payload, (int)GetStatusCommand.Constants.LoginHandle_StartIndex));
            }
            else
            {
                // could be a logic problem in the speedport firmware
                this.MyStatus = null;
                // The real payload size is logged before throwing so a short reply from the
                // firmware can be told apart from other failures.
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                // MyStatus stays null after this throw, so a caller that catches the exception and
                // then reads MyStatus gets null, not the defaults.
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }
        }
        #endregion
    }
}
