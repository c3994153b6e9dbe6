/*
 * Groups the log records read from one AFS file with that file's id and version; the list
 * reference is stored as given, without copying.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS
{
    public class AfsLogRecords
    {
        public int AfsFileId { get; }
        public Version Version { get; }
        public IReadOnlyList<AfsLogRecord> LogRecords { get; }

        public AfsLogRecords(int afsFileId, Version version, IReadOnlyList<AfsLogRecord> logRecords)
        {
            AfsFileId = afsFileId;
            Version = version;
            LogRecords = logRecords;
        }
    }
}
