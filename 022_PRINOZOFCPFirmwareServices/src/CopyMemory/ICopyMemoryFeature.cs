/*
 * Adds the actual copy between two named memory blocks to the inherited copy-support queries.
 */
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.CopyMemory
{
    public interface ICopyMemoryFeature : ICopyMemorySupport, ICopyMemoryBankSupport
    {
        void CopyMemory(string sourceMemoryBlock, string targetMemoryBlock);
    }
}
