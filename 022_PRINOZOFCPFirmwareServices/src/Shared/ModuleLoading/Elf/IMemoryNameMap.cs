using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Elf
{
    /// <summary>
    /// Maps the memory names of an ELF file's program headers to the device's memory banks.
    /// </summary>
    public interface IMemoryNameMap
    {
        MemoryIdentifier GetMemoryIdentifierFor(string memoryName);
    }
}
