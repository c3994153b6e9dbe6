/*
 * Command contract that reads length bytes from byteOffset of a file and returns them as an array.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadFileV1 instead.")]
    public interface IReadFileCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<byte[]> ReadFileAsync(int byteOffset, int length);
    }
}
