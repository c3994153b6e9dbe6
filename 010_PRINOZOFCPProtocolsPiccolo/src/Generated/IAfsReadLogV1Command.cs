/*
 * Reads numRecords records from the log picked by LogFileIds, starting at a signed index. It
 * returns them as AfsLogRecords, not as a typed response.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadLogV1Command : IIsSupportedCommand
    {
        Task<PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS.AfsLogRecords> ReadLogAsync(LogFileIds fileId, short index, ushort numRecords);
        IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS.AfsLogRecords> CreateCommand(LogFileIds fileId, short index, ushort numRecords);
    }
}
