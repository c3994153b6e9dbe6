/*
 * Keeps decryptable buffer segments by appending each non-null segment exactly as it is given,
 * with no merging or trimming.
 */
using System;
using PRINOZO.Common.Parameters.MemoryModel;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule
{
    [PublicAPI]
    public class DecryptableBufferSegmentCollection : BufferSegmentCollection
    {
        public override void Add(IBufferSegment segment, bool overwriteOverlappingData = true)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(nameof(segment));
            }

            // The overwrite flag is not read, so overlapping or repeated segments stay as separate
            // entries.
            Segments.Add(segment);
        }
    }
}
