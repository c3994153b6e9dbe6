/*
 * Declares filtering QSpy output by object type and object id, either awaited directly or built as
 * an INullResponse command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugFilterQSpyObjectV1Command : IIsSupportedCommand
    {
        Task FilterQSpyObjectAsync(QSpyFilterObjectTypes type, QSpyObjectIds id);

        IPiccoloCommand<INullResponse> CreateCommand(QSpyFilterObjectTypes type, QSpyObjectIds id);
    }
}
