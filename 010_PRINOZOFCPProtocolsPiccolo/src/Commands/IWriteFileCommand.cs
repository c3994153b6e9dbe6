/*
 * Command contract that writes data into a file starting at byteOffset; no file id is passed and
 * no result is returned.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.WriteFileV1 instead.")]
    public interface IWriteFileCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task WriteFileAsync(int byteOffset, IReadOnlyList<byte> data);
    }
}
