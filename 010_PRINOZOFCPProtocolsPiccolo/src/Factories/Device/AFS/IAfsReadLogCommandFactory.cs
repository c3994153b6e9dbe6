/*
 * Declares an obsolete factory contract for a command returning AfsLogRecords from a file. Records
 * are addressed by record index and record count rather than bytes, and no partition flag is
 * taken.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadLogV1 instead.")]
    public interface IAfsReadLogCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<AfsLogRecords> CreateCommand( int      fileId
                                                    , FileType fileType
                                                    , int      recordIndex
                                                    , int      numberOfRecords);
    }
}
