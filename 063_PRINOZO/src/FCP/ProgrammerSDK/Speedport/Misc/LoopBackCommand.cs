using System;
using System.Globalization;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;
using InvalidDataException = PRINOZO.FCP.Programmers.Speedport.Exceptions.InvalidDataException;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Class to hold manage the LoopBack command 
    /// </summary>
    internal class LoopBackCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "LoopBackCommand";

        #region enum LoopBackCommand_Constants
        /// <summary>
        /// Constants for the LoopBack command
        /// </summary>
        private enum Constants
        {
            /// <summary>
            /// Identifier for the LoopBack Command 
            /// </summary>
            CommandID = 0x01,
            /// <summary>
            /// Identifier for the start index of the payload within the response data
            /// </summary>
            OutputResponse_StartIndex = 0x02
        }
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

        #endregion

        #region Constructor

        /// <summary>
        /// Private constructor because this is a static class
        /// </summary>
        private LoopBackCommand()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Performs the Loop Back command.
        /// </summary>
        /// <param name="programmer">USBProgrammer object</param>
        /// <param name="payloadSize">USB Data Size</param>
        /// <param name="payload">USB Data </param>
        /// <returns>The data echoed back by the programmer</returns>
        public static byte[] LoopBack(Interop.USBProgrammer programmer, ushort payloadSize, byte[] payload)
        {
            byte[] payloadSizeCheck;
            Logger.Instance.Log(ClassName, "LoopBack", "ENTER");
            // Sent without a login handle, so a loopback test can run before a login.
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, (uint)payloadSize, payload);
            Logger.Instance.Log(ClassName, "LoopBack", "Performed a loopback command");

            payloadSizeCheck = LoopBackCommand.ProcessResponse(response, payloadSize);
            Logger.Instance.Log(ClassName, "LoopBack", "EXIT");
            return payloadSizeCheck;
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Parses the response data of the LoopBack command
        /// </summary>
        /// <param name="response">LoopBack Response Data</param>
        /// <param name="payloadLength">Size of the USB Data</param>
        /// <returns>The data echoed back by the programmer</returns>
        private static byte[] ProcessResponse(CommandResponseInfo response, ushort payloadLength)
        {
            // The result array always has the requested length. A zero length gives an empty
            // array.
            byte[] payloadSize = new byte[payloadLength];
            // The reported size is compared with the requested length plus the start index, so a
            // shorter echo throws InvalidDataException.
            if (response.PayloadSize >= payloadLength + (int)Constants.OutputResponse_StartIndex)
            {
                // The echo is copied from index 2 of the payload.
                Array.Copy(response.Payload, (int)Constants.OutputResponse_StartIndex, payloadSize, 0, payloadLength);
            }
            else
            {
                Logger.Instance.Log(ClassName, "LoopBack", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }
            return payloadSize;
        }
        #endregion
    }
}
