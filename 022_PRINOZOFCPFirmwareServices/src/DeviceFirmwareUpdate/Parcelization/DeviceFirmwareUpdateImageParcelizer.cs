/*
 * Joins an ordered list of content parcelizers into one stream of firmware update parcels,
 * numbered from a first sequence number, where each parcelizer takes the block of numbers right
 * after the previous one's. Parcels are generated one whole parcelizer at a time into a queue and
 * handed out one per GetNextParcelAsync call. Every generated parcel is fed to the checksum
 * tracker, including ones skipped over. SetNextSequenceNumberAsync changes position by rewinding
 * to the first parcel, resetting the checksum and generating again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    public class DeviceFirmwareUpdateImageParcelizer : IDeviceFirmwareUpdateImageParcelizer, IHasParcelCount
    {
        /// <summary>
        /// Sequence number of the next parcel to be generated, which runs ahead of
        /// NextSequenceNumber, the next one to be handed out.
        /// </summary>
        private int _internalNextSequenceNumber;
        private readonly int _firstSequenceNumber;
        private IReadOnlyDictionary<int, IContentParcelizer> _imageParcelComponentsByFirstSequenceNumber;
        private readonly ICrc32ChecksumTracker _allParcelDataAnd16BitCrcChecksumTracker;
        private readonly Queue<IDeviceFirmwareUpdateParcel> _currentAssetParcels;

        public DeviceFirmwareUpdateImageParcelizer(
            IReadOnlyList<IContentParcelizer> dataContentParcelizers,
            int firstSequenceNumber,
            ICrc32ChecksumTracker packageChecksumTracker)
        {
            dataContentParcelizers.ThrowIfNull(nameof(dataContentParcelizers));
            _firstSequenceNumber = firstSequenceNumber.ThrowIfOutOfBounds(nameof(firstSequenceNumber), 0, 0xFFFFFF);
            _allParcelDataAnd16BitCrcChecksumTracker = packageChecksumTracker.ThrowIfNull(nameof(packageChecksumTracker));
            var imageParcelComponentsByFirstSequenceNumber = new Dictionary<int, IContentParcelizer>(
                dataContentParcelizers.Count);

            // TotalParcelCount ends as firstSequenceNumber plus the parcel counts, so it is one
            // past the last sequence number rather than a count: first 10 with parcelizers of 3
            // and 5 parcels gives keys 10 and 13 and a total of 18.
            NextSequenceNumber = TotalParcelCount = _internalNextSequenceNumber = firstSequenceNumber;
            _currentAssetParcels = new Queue<IDeviceFirmwareUpdateParcel>(
                TotalParcelCount);

            var nextFirstSequenceNumber = firstSequenceNumber;
            foreach (var dataContentParcelizer in dataContentParcelizers)
            {
                // Add throws on a duplicate key, so a parcelizer reporting zero parcels makes the
                // constructor fail unless it is the last one.
                imageParcelComponentsByFirstSequenceNumber.Add(
                    nextFirstSequenceNumber,
                    dataContentParcelizer);

                nextFirstSequenceNumber += dataContentParcelizer.TotalParcelCount;
                TotalParcelCount = nextFirstSequenceNumber;
            }

            _imageParcelComponentsByFirstSequenceNumber = imageParcelComponentsByFirstSequenceNumber;
        }

        public int NextSequenceNumber { get; private set; }

        public int TotalParcelCount { get; }

        public bool AllParcelsGenerated => NextSequenceNumber >= TotalParcelCount;

        public IContentParcelizer CurrentAsset { get; private set; }

        public async Task SetNextSequenceNumberAsync(
            int nextExpectedSequenceNumber,
            CancellationToken cancellationToken = default)
        {
            // TotalParcelCount itself is accepted, which leaves no parcels to hand out.
            if (nextExpectedSequenceNumber > TotalParcelCount)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(nextExpectedSequenceNumber),
                    $"{nextExpectedSequenceNumber} extends beyond the last parcelizer parcel.");
            }

            if (nextExpectedSequenceNumber < _firstSequenceNumber)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(nextExpectedSequenceNumber),
                    $"{nextExpectedSequenceNumber} is before the first sequence number {_firstSequenceNumber} of the data parcelizer.");
            }

            // Any change, forward or backward, rewinds and regenerates from the first parcel
            // rather than moving on from the current position.
            if (NextSequenceNumber != nextExpectedSequenceNumber)
            {
                NextSequenceNumber = nextExpectedSequenceNumber;

                await GenerateParcelsUpToCurrentSequenceNumberAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        public Task<IDeviceFirmwareUpdateParcel> GetNextParcelAsync(CancellationToken cancellationToken = default)
        {
            return CreateNextParcelAsync(cancellationToken);
        }

        private Task GenerateParcelsUpToCurrentSequenceNumberAsync(CancellationToken cancellationToken)
        {
            // Reset only when parcels have been generated since the last rewind, so a tracker not
            // yet fed keeps its state.
            if (_internalNextSequenceNumber > _firstSequenceNumber)
            {
                _allParcelDataAnd16BitCrcChecksumTracker.ResetChecksum();
            }

            _currentAssetParcels.Clear();
            _internalNextSequenceNumber = _firstSequenceNumber;

            return GenerateParcelsIfRequiredAsync(cancellationToken);
        }

        private async Task<IDeviceFirmwareUpdateParcel> CreateNextParcelAsync(CancellationToken cancellationToken)
        {
            if (AllParcelsGenerated)
            {
                throw new InvalidOperationException(
                    $"{NextSequenceNumber} extends beyond the last End NVM Data control parcel.");
            }

            // Fills the queue once the position reaches the next parcelizer's block; Queue.Dequeue
            // throws if the queue is still empty.
            await GenerateParcelsIfRequiredAsync(cancellationToken)
                .ConfigureAwait(false);

            NextSequenceNumber++;

            return _currentAssetParcels.Dequeue();
        }

        private async Task GenerateDataBlockParcelsForCurrentAssetAsync(CancellationToken cancellationToken)
        {
            var currentAssetParcels = await CurrentAsset.GetAllParcelsForContentAsync(
                _internalNextSequenceNumber,
                cancellationToken)
                .ConfigureAwait(false);

            // Advances by the number of parcels actually returned, and
            // GenerateParcelsIfRequiredAsync needs this to land exactly on the next parcelizer's
            // first sequence number.
            _internalNextSequenceNumber += currentAssetParcels.Count;

            foreach (var currentAssetParcel in currentAssetParcels)
            {
                _allParcelDataAnd16BitCrcChecksumTracker.AppendParcelAndUpdateChecksum(
                    currentAssetParcel.ParcelDataAndChecksum);

                // Parcels before the requested position are only checksummed, so after a rewind
                // the checksum still covers them while the queue starts at NextSequenceNumber.
                if (currentAssetParcel.Header.SequenceNumber >= NextSequenceNumber)
                {
                    _currentAssetParcels.Enqueue(
                        currentAssetParcel);
                }
            }
        }

        private async Task GenerateParcelsIfRequiredAsync(CancellationToken cancellationToken)
        {
            if (_imageParcelComponentsByFirstSequenceNumber.Count > 0)
            {
                // The largest key is the first sequence number of the last parcelizer; once the
                // internal counter passes it, nothing more is generated and the queue is only
                // drained.
                var lastDataParcelizerSequenceNumber = _imageParcelComponentsByFirstSequenceNumber.Keys.Max();

                // Generates whole parcelizers until the one containing NextSequenceNumber is done:
                // with keys 10 and 13 and NextSequenceNumber 14, it generates 10 to 12, then 13 to
                // 17, and stops at 18.
                while (_internalNextSequenceNumber <=
                       Math.Min(lastDataParcelizerSequenceNumber, NextSequenceNumber))
                {
                    if (!_imageParcelComponentsByFirstSequenceNumber.TryGetValue(
                        _internalNextSequenceNumber,
                        out var currentContentParcelizer))
                    {
                        throw new InvalidOperationException(
                            $"The sequence number {_internalNextSequenceNumber} does not bound a NVM data block.");
                    }

                    CurrentAsset = currentContentParcelizer;
                    await GenerateDataBlockParcelsForCurrentAssetAsync(
                        cancellationToken)
                        .ConfigureAwait(false);
                }
            }
        }
    }
}
