/*
 * Declares a factory for a parameterless close-file command whose response type is INullResponse,
 * so it carries no payload.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CloseFileV1 instead.")]
    public interface ICloseFileCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
