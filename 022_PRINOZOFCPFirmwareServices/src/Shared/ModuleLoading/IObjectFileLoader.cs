using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading
{
    /// <summary>
    /// Loads a firmware object file (CFX, ELF, ...) into memory segments.
    /// </summary>
    public interface IObjectFileLoader
    {
        IObjectFile LoadObjectFile(string filePath);
    }
}
