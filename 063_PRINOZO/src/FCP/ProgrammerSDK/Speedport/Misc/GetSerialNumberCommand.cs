using System;
using System.Text;
using System.Globalization;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interop;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// The payload holds a length at offset 2 followed by that many ASCII bytes starting at offset
    /// 3.
    /// </summary>
    internal class GetSerialNumberCommand
	{

		#region Constants
		
		private enum Constants
		{
			CommandID							= 0x15,
			OutputResponse_StartIndex			= 0x3,
			/// <summary>
			/// Only three bytes are required, so a payload that holds just the length byte still
			/// passes and an empty serial number is read.
			/// </summary>
			OutputResponse_PayloadSize			= 3
		}

		#endregion

        #region CLASS FIELDS

        string m_SerialNumber;

        #endregion // End of FIELDS
		
        #region METHODS

        private static string ClassName
        {
            get
            {
                return myClassName;
            }
        }
        private const string myClassName = "GetSerialNumberCommand";

		#region Properties

		private string SerialNumber
		{
			get {return m_SerialNumber;}
			set	{m_SerialNumber = value;}
		}

		#endregion

		#region Constructor / Destructor

		#endregion
		
		/// <summary>
		/// Helper function to perform the actual read.
		/// Will set the Property SerialNumber with value from the programmer.
		/// </summary>
        /// <param name="programmer">Programmer SDK reference.</param>
        /// <returns>Serial number</returns>
		public string GetSerialNumber(USBProgrammer programmer)
		{
            Logger.Instance.Log(ClassName, "GetSerialNumber", "ENTER");

			// Send the request for the serial number to the device.
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID);

            Logger.Instance.Log(ClassName, "GetSerialNumber", "Performed a Get Serial Number command");
            ProcessResponse(response);

            Logger.Instance.Log(ClassName, "GetSerialNumber", "EXIT");

			return SerialNumber;
		}

		/// <summary>
		/// Process the data response from the programmer.
		/// </summary>
		/// <param name="response">Programmer response data.</param>
		private void ProcessResponse(CommandResponseInfo response)
		{
			//If the payload is large enough, read the serial number from it
            if (response.PayloadSize >= (int)Constants.OutputResponse_PayloadSize)
            {
                //Do not grab the first 3 bytes they are the command result code and size
				SerialNumber = System.Text.Encoding.ASCII.GetString(response.Payload, (int)Constants.OutputResponse_StartIndex, response.Payload[2]).Trim(new char[] {'\0'});

                Logger.Instance.Log(ClassName, "ProcessResponse", "Data read -> " + SerialNumber);
			}
			else
			{
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                throw new Programmers.Speedport.Exceptions.InvalidDataException("Invalid data from the USB speed port programmer");
			}
        }

        #endregion // METHODS
    }
}
