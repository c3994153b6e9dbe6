/*
 * Copies lengthInBytes bytes from one bank and word address to another; addresses count words,
 * while the length counts bytes.
 */
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface ICopyMemoryCommand : ICopyMemoryBankSupport
    {
        void CopyMemory(MemoryIdentifier sourceMemory, int sourceWordAddress, MemoryIdentifier targetMemory, int targetWordAddress, int lengthInBytes);
    }
}
