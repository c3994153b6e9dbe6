using System.Globalization;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interop;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
	/// <summary>
	/// Reads the largest message size the programmer accepts; the value is a 16-bit number at
	/// payload offset 0 and is widened to uint.
	/// </summary>
	internal class GetMaxMsgSizeCommand
	{

		#region Constants
		
		public enum Constants
		{
			CommandID							=0x06,
			MaxMessageSize_StartIndex			=0,
			MaxMessageSize_Size					=2,
			/// <summary>
			/// Two bytes are exactly the width of the 16-bit size, so the start index plus the size
			/// equals the minimum payload length.
			/// </summary>
			OutputResponse_PayloadSize			=2
		}

		#endregion

        #region CLASS FIELDS

        uint m_maxMsgSize;

        #endregion // End of FIELDS
        
        #region METHODS

        private static string ClassName
        {
            get
            {
                return myClassName;
            }
        }
        private const string myClassName = "GetMaxMsgSizeCommand";

		#region Properties

		private uint MaxMessageSize
		{
			get {return m_maxMsgSize;}
			set	{m_maxMsgSize = value;}
		}

		#endregion

		#region Constructor / Destructor

		public GetMaxMsgSizeCommand()
		{
		}

		#endregion


		/// <summary>
		/// Helper function to perform the actual read.
		/// It will set the property MaxMessageSize with the value from the programmer.
		/// </summary>
        /// <param name="Programmer">Programmer SDK reference.</param>
        /// <returns>Programmer supported message size</returns>
		public uint GetMaxMsgSize(USBProgrammer Programmer)
		{
            Logger.Instance.Log(ClassName, "GetMaxMsgSize", "ENTER");

			// Send the request for the maximum message size to the device.
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(Programmer, (ushort)Constants.CommandID);

            Logger.Instance.Log(ClassName, "GetMaxMsgSize", "Performed a get max message size");
            this.ProcessResponse(response);

            Logger.Instance.Log(ClassName, "GetMaxMsgSize", "EXIT");

			return MaxMessageSize;
		}

		
		/// <summary>
		/// Process the data response from the programmer.
		/// </summary>
		/// <param name="response">Programmer response data.</param>
		private void ProcessResponse(CommandResponseInfo response)
		{
			// A short payload throws instead of returning a size, so callers never receive a stale
			// or zero value for a failed read.
			if (response.PayloadSize >= (int)Constants.OutputResponse_PayloadSize)
			{
                MaxMessageSize = CommandRequestInfo.GetUInt16FromByteBuffer(response.Payload, (int)Constants.MaxMessageSize_StartIndex);
                Logger.Instance.Log(ClassName, "ProcessResponse", "Max Message Size -> " + MaxMessageSize.ToString(CultureInfo.InvariantCulture));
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
