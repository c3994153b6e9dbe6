/*
 * Declares an obsolete factory contract whose one method builds a Piccolo command typed to return
 * DeviceFileAttributes for the file picked by id, file type and active-partition flag.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetAttributesV1 instead.")]
    public interface IAfsGetAttributesCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<DeviceFileAttributes> CreateCommand( int     fileId
                                                           , FileType fileType
                                                           , bool     readActivePartition );
    }
}
