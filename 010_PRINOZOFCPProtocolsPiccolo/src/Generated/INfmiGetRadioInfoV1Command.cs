/*
 * A command that reads NFMI radio information; the awaited call and CreateCommand share the
 * INfmiGetRadioInfoV1Response result type.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetRadioInfoV1Command : IIsSupportedCommand
    {
        Task<INfmiGetRadioInfoV1Response> GetRadioInfoAsync();
        IPiccoloCommand<INfmiGetRadioInfoV1Response> CreateCommand();
    }
}
