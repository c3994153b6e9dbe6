using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    /// <summary>
    /// Writes memory and checks the written data against the device's checksum. Offsets are in words.
    /// </summary>
    public interface IWriteAndVerifyDataCommand : ICanEstimateCommandExecutionOverhead
    {
        void Write(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset);
        Task WriteAsync(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset);
    }
}
