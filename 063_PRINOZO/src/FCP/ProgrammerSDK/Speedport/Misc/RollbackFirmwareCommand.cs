using System.Diagnostics.CodeAnalysis;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>RollbackFirmware</c> takes care of executing rollback command and parsing response
    /// </summary>
    class RollbackFirmwareCommand
    {
        #region Properties
        private const string myClassName = "RollbackFirmwareCommand";
        private static string ClassName => myClassName;
        #endregion

        #region Constants
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        private enum Constants
        {

            // This is the command ID
            CommandID = 0x18,
            OutputResponse_PayloadSize = 4,
            OutputResponse_BlocksWrittenStartIndex = 2,

        }
        #endregion

        #region Constructors
        public RollbackFirmwareCommand() { }
        #endregion


        #region RollbackFirmware command external function

        /// <summary>
        /// <c> Rollback </c> method takes care of required preparation for execution requested command
        /// Rollback firmware which is previous version of firmware. Note that only firmware image already
        /// programmed back to the same SmartHome base can be written, otherwise USB adapter will return error
        /// </summary>
        public bool Rollback(Interop.USBProgrammer programmer, ushort numberOfMemoryBlocks)
        {
            Logger.Instance.Log(ClassName, "Rollback", "ENTER");

            // The block count goes out as the request argument and is compared again in
            // ProcessResponse, so the adapter must report exactly this count for a true result.
            var response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID,
                programmer.GetLoginHandle(), numberOfMemoryBlocks);

            // This log text says logout although the command sent is the rollback command; search
            // logs by this text as it stands.
            Logger.Instance.Log(ClassName, "Rollback", "Performed a logout command");

            var result = ProcessResponse(response, numberOfMemoryBlocks);

            Logger.Instance.Log(ClassName, "Rollback", "EXIT");
            return result;
        }
        #endregion

        #region Private Functions

        private static bool ProcessResponse(CommandResponseInfo response, ushort originalNumberOfMemoryBlocks)
        {

            bool result = false;

            // A payload shorter than four bytes yields false rather than an exception, so a
            // truncated reply looks like a failed rollback.
            if (response.PayloadSize >= (byte)Constants.OutputResponse_PayloadSize)
            {
                // Bytes at indexes 2 and 3 hold the count of blocks rolled back.
                ushort memoryblocks = CommandRequestInfo.GetUInt16FromByteBuffer(response.Payload, (int)(Constants.OutputResponse_BlocksWrittenStartIndex));
                if (memoryblocks.Equals(originalNumberOfMemoryBlocks))
                    result = true;
            }
            return result;

        }
        #endregion
    }
}
