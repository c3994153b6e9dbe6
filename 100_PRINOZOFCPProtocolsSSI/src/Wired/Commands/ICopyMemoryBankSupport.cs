using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    /// <summary>
    /// Tells whether one memory bank can be copied to another.
    /// </summary>
    public interface ICopyMemoryBankSupport
    {
        bool IsCopySupported(MemoryIdentifier sourceMemoryBank, MemoryIdentifier targetMemoryBank);
    }
}
