using System.Diagnostics.CodeAnalysis;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>WriteEEPROMCommand</c> takes care of executing WriteEEPROM command and 
    ///  parsing response
    /// </summary>
    class WriteEepromCommand
    {
        #region Properties
        private const string myClassName = "WriteEEPROMCommand";
        private static string ClassName => myClassName;
        #endregion
        #region Constants
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        private enum Constants
        {
            // This is the command ID
            CommandID = 0x10,
            OutputResponse_PayloadSize = 9,
            OutputResponse_BytesWrittenStartIndex = 7,
        }
        #endregion
        #region Constructors
        private WriteEepromCommand() 
        {
        }
        #endregion


        #region WriteEEPROM external function

        /// <summary>
        /// <c> WriteEEPROM </c> method takes care of required preparation for execution requested command.
        /// This command is used to reprogram firmware EEPROM content. It returns yes or no based on success
        /// or failure
        /// </summary>

        public static bool WriteEEPROM(Interop.USBProgrammer programmer, ushort memoryBlock, byte[] data)
        {
            Logger.Instance.Log(ClassName, "WriteEEPROM", "ENTER");

            // The request is memory block, a zero byte, the data length as a ushort, then the
            // data; a null array throws on Length first.
            var response = CommandRequestInfo.PerformCommand(programmer,(ushort)Constants.CommandID, programmer.GetLoginHandle(), memoryBlock, (byte) 0, (ushort)data.Length, data);

            Logger.Instance.Log(ClassName, "WriteEEPROM", "Performed a Write EEPROM command");

            // Success means the adapter reports writing exactly data.Length bytes; data over 65535
            // bytes wraps in the ushort cast.
            var result = ProcessResponse(response, (ushort)data.Length);

            Logger.Instance.Log(ClassName, "WriteEEPROM", "EXIT");
            return result;

        }
        #endregion
        #region Private Functions

        private static bool ProcessResponse(CommandResponseInfo response, ushort originalNumberOfBytesToWrite)
        {

            bool result = false;

            // A reply shorter than nine bytes gives false rather than throwing.
            if (response.PayloadSize >= (byte)Constants.OutputResponse_PayloadSize)
            {
                // The bytes-written count is read from payload indexes 7 and 8.
                ushort byteswritten = 
                    CommandRequestInfo.GetUInt16FromByteBuffer(response.Payload, (int)Constants.OutputResponse_BytesWrittenStartIndex);

                if (byteswritten.Equals(originalNumberOfBytesToWrite))
                    result = true;
            }
            
            return result;

        }
        #endregion
    }
}
