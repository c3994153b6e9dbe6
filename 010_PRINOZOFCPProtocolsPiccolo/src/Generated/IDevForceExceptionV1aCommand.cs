/*
 * Has the same shape as the V1 force-exception command, except that both the call and the factory
 * take a ForceExceptionTypes argument.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevForceExceptionV1aCommand : IIsSupportedCommand
    {
        Task ForceExceptionAsync(ForceExceptionTypes type);

        IPiccoloCommand<INullResponse> CreateCommand(ForceExceptionTypes type);
    }
}
