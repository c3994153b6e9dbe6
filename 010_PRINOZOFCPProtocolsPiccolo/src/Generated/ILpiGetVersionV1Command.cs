/*
 * Declares a version query; the awaited form takes an optional forceRead flag, defaulting to
 * false, that the command factory lacks.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetVersionV1Command : IIsSupportedCommand
    {
        Task<ILpiGetVersionV1Response> GetVersionAsync(bool forceRead = false);

        IPiccoloCommand<ILpiGetVersionV1Response> CreateCommand();
    }
}
