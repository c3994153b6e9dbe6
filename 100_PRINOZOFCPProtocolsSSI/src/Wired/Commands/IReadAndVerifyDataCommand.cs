using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    /// <summary>
    /// Reads memory and checks the data against the device's checksum. Offsets are in words, lengths in bytes.
    /// </summary>
    public interface IReadAndVerifyDataCommand : ICanEstimateCommandExecutionOverhead
    {
        byte[] Read(MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes);
        Task<byte[]> ReadAsync(MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes);
    }
}
