/*
 * Copy command for the simulator that reports every pair of banks as copyable and accepts each
 * copy request without moving any data.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    public class SimulatorCopyMemoryCommand : ICopyMemoryCommand
    {
        /// <summary>
        /// No argument is checked, so any addresses or lengths return without error.
        /// </summary>
        public void CopyMemory(MemoryIdentifier sourceMemory, int sourceWordAddress, MemoryIdentifier targetMemory, int targetWordAddress,
            int lengthInBytes)
        {
        }

        public bool IsCopySupported(MemoryIdentifier sourceMemoryBank, MemoryIdentifier targetMemoryBank)
        {
            return true;
        }
    }
}
