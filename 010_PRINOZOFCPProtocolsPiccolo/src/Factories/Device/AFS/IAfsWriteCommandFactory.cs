/*
 * Declares an obsolete factory contract for a command that writes bytes into a file at a byte
 * offset. Its result is typed INullResponse rather than a data type.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.WriteV1 instead.")]
    public interface IAfsWriteCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// data is an IEnumerable&lt;byte&gt;, so callers can pass a list, an array or a LINQ query
        /// without converting it first.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand( int          fileId
                                                    , FileType     fileType
                                                    , bool         readActivePartition
                                                    , int          byteOffset
                                                    , IEnumerable<byte>      data );
    }
}
