/*
 * An internal command that reads fitting compatibility as a raw byte array, either awaited or
 * built as a command.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalDevGetFittingCompatibilityV1Command : IIsSupportedCommand
    {
        Task<byte[]> GetFittingCompatibilityAsync();

        IPiccoloCommand<byte[]> CreateCommand();
    }
}
