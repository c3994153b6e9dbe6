/*
 * Sends the enable-bootloader-upgrade request, command 0x1C, to the programmer together with the
 * current login handle and reduces the reply to a success flag. EnableBootloaderUpgrade performs
 * the request through CommandRequestInfo and hands the reply to ProcessResponse, which reads one
 * result byte from the payload. The method is an instance method, so callers must create an object
 * first.
 */
using System.Globalization;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interop;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    internal class EnableBootloaderUpgradeCommand
	{

		#region Constants
		
		/// <summary>
		/// The payload must hold at least three bytes because the result is read at payload index
		/// 2. That is byte 4 of the raw reply once the two header bytes are stripped.
		/// </summary>
		private enum Constants
		{
			CommandID							=0x1C,
			CmdResult_StartIndex				=0x02,
			OutputResponse_PayloadSize			=0x03
		}

		#endregion

        #region CLASS FIELDS

        #endregion // End of FIELDS
		
        #region METHODS

        private static string ClassName
        {
            get
            {
                return myClassName;
            }
        }
        private const string myClassName = "EnableBootloaderUpgradeCommand";

		#region Constructor / Destructor

		#endregion
		
		/// <summary>
		/// Helper function to perform the actual read.
		/// </summary>
        /// <param name="programmer">Programmer SDK reference.</param>
		public bool EnableBootloaderUpgrade(USBProgrammer programmer)
		{
            Logger.Instance.Log(ClassName, "EnableBootloaderUpgrade", "ENTER");

			// Send the request to enable the bootloader upgrade to the device.
			CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle());

            Logger.Instance.Log(ClassName, "EnableBootloaderUpgrade", "Performed a EnableBootloaderUpgradeCommand command");
            bool returnResult = ProcessResponse(response);

            Logger.Instance.Log(ClassName, "EnableBootloaderUpgrade", "EXIT");

            return returnResult;
		}

		/// <summary>
		/// Process the data response from the programmer.
		/// </summary>
		/// <param name="response">Programmer response data.</param>
		private static bool ProcessResponse(CommandResponseInfo response)
		{
			// Get enable setting.
            byte cmdResult = 0xFF;

			if (response.PayloadSize >= (int)Constants.OutputResponse_PayloadSize)
			{
                cmdResult = response.Payload[(int)Constants.CmdResult_StartIndex];                
			}
			else
			{
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                // A short payload is treated as malformed and thrown, not reported as false.
                // Callers therefore see false only for a well-formed reply with a nonzero result.
                throw new Programmers.Speedport.Exceptions.InvalidDataException("Invalid data from the USB speed port programmer");
			}

            // Only a result byte of 0 counts as enabled. Any other value, for example 0x01,
            // returns false without an exception.
            if (cmdResult == 0x00)
                return true;
            else
            {
                return false;
            }
        }

        #endregion // METHODS
    }
}
