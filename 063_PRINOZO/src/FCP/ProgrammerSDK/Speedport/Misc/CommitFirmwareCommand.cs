using System;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interop;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
	/// <summary>
	/// This command is used to commit the new firmware loaded into Flash.
	/// During this command, the USB programmer will backup the current Flash image to a secure location prior to
	/// committing the new firmware.This is required so that the previous firmware can be restored should the new firmware be found to be invalid.
	/// </summary>
	internal class CommitFirmwareCommand
	{
		#region Constants

		/// <summary>
		/// The response must carry at least 4 payload bytes; the count of blocks written is a
		/// 16-bit value at payload offset 2.
		/// </summary>
		private enum Constants
		{
			CommandID = 0x17,
			OutputResponse_PayloadSize = 4,
			OutputResponse_BlocksWrittenStartIndex = 2
		}

		#endregion
		
        #region CLASS FIELDS

        #endregion // End of FIELDS
		
        #region METHODS

		/// <summary>
		/// Private constructor, so the class is used only through its static Commit method.
		/// </summary>
		private CommitFirmwareCommand()
		{
		}

        private static string ClassName
        {
            get
            {
                return myClassName;
            }
        }
        private const string myClassName = "CommitFirmwareCommand";

        /// <summary>
        /// Helper function to perform the actual commit.
        /// </summary>
        /// <param name="programmer">Programmer SDK reference.</param>
        /// <param name="numberOfMemoryBlocks">Total number of memory blocks to write.</param>
        /// <returns>Writing result</returns>
        public static bool Commit(USBProgrammer programmer, ushort numberOfMemoryBlocks)
        {
            Logger.Instance.Log(ClassName, "Commit", "ENTER");

            // The login handle is passed along with the block count, so a login must already exist
            // before the commit is sent.
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), numberOfMemoryBlocks);

            // This message is logged after the commit command, not a logout.
            Logger.Instance.Log(ClassName, "Commit", "Performed a logout command");
            bool returnResult = ProcessResponse(response, numberOfMemoryBlocks);

            Logger.Instance.Log(ClassName, "Commit", "EXIT");

            return returnResult;
        }

        /// <summary>
        /// Process the data response from the programmer.
        /// </summary>
        /// <param name="response">Programmer response data.</param>
        /// <param name="originalNumberOfMemoryBlocks">Original number of memory blocks to write</param>
        private static bool ProcessResponse(CommandResponseInfo response, ushort originalNumberOfMemoryBlocks)
        {
            bool result = false;

            if (response.PayloadSize >= (int)Constants.OutputResponse_PayloadSize)
            {
                ushort numberOfMemoryBlocksWritten = CommandRequestInfo.GetUInt16FromByteBuffer(response.Payload, (int)Constants.OutputResponse_BlocksWrittenStartIndex);

                if (numberOfMemoryBlocksWritten.Equals(originalNumberOfMemoryBlocks))
                {
                    result = true;
                }
            }

            return result;
        }

        #endregion // METHODS
	}
}
