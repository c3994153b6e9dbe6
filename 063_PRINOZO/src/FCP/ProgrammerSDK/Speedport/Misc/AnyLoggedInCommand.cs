using PRINOZO.FCP.Programmers.Speedport.Exceptions;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interop;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using System.Globalization;
using InvalidDataException = PRINOZO.FCP.Programmers.Speedport.Exceptions.InvalidDataException;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Sends command 7 and reads the logged-in flag from the third payload byte of the reply.
    /// </summary>
    class AnyLoggedInCommand
    {

        private const string myClassName = "AnyLoggedInCommand";

		static string ClassName
		{
			get
			{
				return myClassName;
			}
		}

        Status m_status;
        Status MyStatus
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public AnyLoggedInCommand()
        {
            MyStatus = new Status(0, 0, 0);
        }

        /// <summary>
        /// Performs the Any Logged In command
        /// </summary>
        /// <param name="Programmer">Programmer object to be used</param>
        /// <returns>Status of the command</returns>
        public Status AnyLoggedIn(USBProgrammer Programmer)
        {

            // Cleared first, so that a throw from PerformCommand or ProcessResponse leaves
            // MyStatus null rather than holding a stale result.
            MyStatus = null;
			Logger.Instance.Log(ClassName, myClassName, "ENTER");

            // Send the Any Logged In command, which only contains the command ID
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(Programmer, (ushort)Constants.CommandID);

			Logger.Instance.Log(ClassName, myClassName, "Performed a Get Status command");

            // Validate and process the programmer response
            ProcessResponse(response);

			Logger.Instance.Log(ClassName, myClassName, "EXIT");

            // PerformCommand returns null when no bytes come back, so ProcessResponse would fault
            // on response.PayloadSize before reaching this line.
            return MyStatus;

        }

        /// <summary>
        /// Processes the Any Logged In response data
        /// </summary>
        /// <param name="response">Response data from the Any Logged In command</param>
        private void ProcessResponse(CommandResponseInfo response)
        {
            // A fresh Status holds the flag, so earlier calls never leak a value into this one.
            MyStatus = new Status(0, 0, 0);

            // Validate the reported data length
            if ((response.PayloadSize >= (ushort)Constants.OutputResponse_PayloadSize))
            {
                MyStatus.LoggedInFlag = response.Payload[(int)Constants.CmdResult_StartIndex];

            }
            else
            {
                // Nulled before throwing, so the object never keeps a half-built status.
                MyStatus = null;

				Logger.Instance.Log(ClassName, "ProcessResponse",
					"Invalid response data (payload size)-> " 
					+ response.PayloadSize.ToString(CultureInfo.InvariantCulture));

                // Invalid data from the programmer
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }
        }

        /// <summary>
        /// LoginHandle_StartIndex is not read anywhere in this class.
        /// </summary>
        private enum Constants
        {
            CommandID = 7,
            CmdResult_StartIndex = 2,
            OutputResponse_PayloadSize = 3,
            LoginHandle_StartIndex = 0
        }
    }
}
