/*
 * Splits a segment collection by type. DecryptableBufferSegment items go to the decryption module,
 * and all other segments are returned as a new collection for direct writing. Together the two
 * results cover every segment exactly once. The first result is a lazy filter over the source
 * collection.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule
{
    internal static class BufferSegmentCollectionExtensions
    {
        public static IEnumerable<DecryptableBufferSegment> SegmentsForDecryptionModule(this BufferSegmentCollection bufferSegments)
        {
            return bufferSegments.OfType<DecryptableBufferSegment>();
        }

        public static BufferSegmentCollection SegmentsDirectToDevice(this BufferSegmentCollection bufferSegments)
        {
            return new BufferSegmentCollection(bufferSegments.Where(segment => !(segment is DecryptableBufferSegment)));
        }
    }
}
