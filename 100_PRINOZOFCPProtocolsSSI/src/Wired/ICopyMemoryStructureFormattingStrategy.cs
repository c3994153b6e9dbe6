/*
 * Builds the byte structure for copying length bytes from a source memory address to a target
 * memory address, which matches the byte array ExecuteMemoryCopy takes, and reports whether a bank
 * pair is supported.
 */
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    public interface ICopyMemoryStructureFormattingStrategy
    {
        byte[] CreateCopyMemoryStructure(MemoryIdentifier sourceMemory, int sourceAddress, MemoryIdentifier targetMemory, int targetAddress, int length);
        bool IsCopySupported(MemoryIdentifier sourceMemoryBank, MemoryIdentifier targetMemoryBank);
    }
}
