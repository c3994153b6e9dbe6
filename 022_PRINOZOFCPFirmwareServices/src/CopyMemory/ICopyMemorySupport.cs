/*
 * Answers whether a copy between two named memory blocks is supported.
 */
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.CopyMemory
{
    public interface ICopyMemorySupport : ICopyMemoryBankSupport
    {
        bool IsCopySupported(string sourceMemoryBlock, string targetMemoryBlock);
    }
}
