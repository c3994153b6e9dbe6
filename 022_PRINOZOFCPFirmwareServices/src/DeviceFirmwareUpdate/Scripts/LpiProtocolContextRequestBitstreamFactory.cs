/*
 * Encodes the context requests and their data into an uncompressed Piccolo write bitstream and
 * returns its bytes. A new PiccoloWriteBitStream is made for each call, so no bitstream state is
 * shared between calls, and no bit counts are used.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    internal class LpiProtocolContextRequestBitstreamFactory : ILpiProtocolContextRequestBitstreamFactory
    {
        public byte[] GetUncompressedWriteBitstreamBytesFromRequestAndData(IList<ProtocolContextRequest> contextRequests, byte[] data, IContextPropertyProvider contextPropertyProvider)
        {
            var  writeBitStream = new PiccoloWriteBitStream();
            writeBitStream.EncodeAndAppendContexts(contextRequests, data, contextPropertyProvider);

            return writeBitStream.Stream.AsArray();
        }
    }
}
