/*
 * Declares an obsolete factory contract for a command that reads a byte range from a file and
 * returns the bytes as a read-only list.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadV1 instead.")]
    public interface IAfsReadCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// byteOffset and byteCount are both int and sit next to each other, so passing them in the
        /// wrong order still compiles.
        /// </summary>
        IPiccoloCommand<IReadOnlyList<byte>> CreateCommand(int       fileId
                                                         , FileType  fileType
                                                         , bool      readActivePartition
                                                         , int       byteOffset
                                                         , int       byteCount);
    }
}
