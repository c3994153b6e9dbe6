using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential
{
    /// <summary>
    /// Highly memory efficient representation of Identical bytes, based on offsets, comparing device firmware and a firmware
    /// image file.
    /// </summary>
    public record IdenticalFirmwareImageBytesAndLength
    { // Cannot change backing field singular since it is being exposed in ctor as IReadOnlyList.
        /// <summary>
        /// The list is stored as passed, not copied, so a caller that keeps and mutates the
        /// underlying list changes what this record reports.
        /// </summary>
        private readonly IReadOnlyList<FirmwareImageIdenticalSequentialBytes> _identicalBytesCollection;
        private readonly int _bitstreamLengthInBytes;

        public IdenticalFirmwareImageBytesAndLength(IReadOnlyList<FirmwareImageIdenticalSequentialBytes> IdenticalBytesCollection,
            int BitstreamLengthInBytes)
        {
            _identicalBytesCollection = IdenticalBytesCollection;
            _bitstreamLengthInBytes = BitstreamLengthInBytes;
        }

        /// <summary>
        /// Explicit init accessors let with-expressions replace either value while the backing
        /// fields stay readonly.
        /// </summary>
        public IReadOnlyList<FirmwareImageIdenticalSequentialBytes> IdenticalBytesCollection
        {
            get => _identicalBytesCollection;
            init => _identicalBytesCollection = value;
        }

        public int BitstreamLengthInBytes
        {
            get => _bitstreamLengthInBytes;
            init => _bitstreamLengthInBytes = value;
        }

        /// <summary>
        /// Written out by hand because explicit properties replace positional ones, so this keeps
        /// the same tuple-style deconstruction order: collection, then length.
        /// </summary>
        public void Deconstruct(out IReadOnlyList<FirmwareImageIdenticalSequentialBytes> IdenticalBytesCollection,
            out int BitstreamLengthInBytes)
        {
            IdenticalBytesCollection = this.IdenticalBytesCollection;
            BitstreamLengthInBytes = this.BitstreamLengthInBytes;
        }
    }
}
