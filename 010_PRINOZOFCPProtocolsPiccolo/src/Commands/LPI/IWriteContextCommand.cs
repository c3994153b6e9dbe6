/*
 * Declares an asynchronous command that writes a raw byte array as the data of the context picked
 * by an integer index.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetContextV1 instead.")]
    public interface IWriteContextCommand :
        IHasCommandCode,
        IHasCapabilityBit
    {
        Task WriteContextAsync(int contextIndex, byte[] data);
    }
}
