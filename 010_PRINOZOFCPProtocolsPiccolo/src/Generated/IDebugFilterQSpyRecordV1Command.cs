/*
 * Declares enabling or disabling one QSpy record id, either awaited directly or built as an
 * INullResponse command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugFilterQSpyRecordV1Command : IIsSupportedCommand
    {
        Task FilterQSpyRecordAsync(bool enable, QSpyRecordIds id);

        IPiccoloCommand<INullResponse> CreateCommand(bool enable, QSpyRecordIds id);
    }
}
