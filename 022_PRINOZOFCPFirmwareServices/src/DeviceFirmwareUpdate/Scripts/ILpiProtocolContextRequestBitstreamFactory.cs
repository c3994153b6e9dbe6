/*
 * Turns a list of protocol context requests and their data into uncompressed write bitstream
 * bytes, with a context property provider supplying the context properties.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    public interface ILpiProtocolContextRequestBitstreamFactory
    {
        byte[] GetUncompressedWriteBitstreamBytesFromRequestAndData(IList<ProtocolContextRequest> contextRequests,
                                                                    byte[] data,
                                                                    IContextPropertyProvider contextPropertyProvider);
    }
}
