namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
    using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    /// <summary>
    /// A parcelizer that works on application packages, and that manages variable bookmarks in the ((Dfu))VariableMax protocol
    /// </summary>
    public class BookmarkAwareVariableLengthApplicationPackageParcelizer : ApplicationPackageImageParcelizer
    {
        /// <summary>
        /// Kept separately from the base class's factory so the data and bookmark parcels built
        /// here use the validated instance.
        /// </summary>
        private readonly IDeviceFirmwareUpdateParcelFactory _parcelFactory;
        /// <summary>
        /// Overwritten in the constructor; this initializer only applies until then.
        /// </summary>
        private readonly ParcelDataByteLength _maxLengthAtConstruction = ParcelDataByteLength.TwoFiftySix;

        private int _firstSequenceNumber;
        /// <summary>
        /// Sequence numbers below this value are ones the device has already received, so no forced
        /// bookmark is added for them.
        /// </summary>
        private readonly int _nextExpectedSequenceNumberByDeviceAtConstructionTime;
        /// <summary>
        /// Keyed by the sequence number of the bookmark control parcel; each hit inserts a control
        /// parcel at that number instead of data.
        /// </summary>
        private readonly IReadOnlyDictionary<int, ParcelDataByteLength> _bookmarksAtConstructionTime;
        /// <summary>
        /// Only the starting point of the loop; bookmarks can change the length part way through
        /// the content.
        /// </summary>
        private readonly ParcelDataByteLength _parcelLengthAtStartOfContent;

        /// <summary>
        /// Backing field for the data parcels generated at construction time. They are kept for re-use when
        /// <see cref="_nextExpectedSequenceNumberByDeviceAtConstructionTime"/> plus 256 is at least <see cref="_firstSequenceNumber"/>;
        /// otherwise this is null and the parcels are generated on demand.
        /// </summary>
        private IReadOnlyList<IDeviceFirmwareUpdateParcel> _mostRecentlyGeneratedDataParcels;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataBlockAsset">
        /// A block of nonvolatile memory, specified by its host-side path, that will be read
        /// from for all its parcels.
        /// See <see cref="ApplicationPackageImageParcelizer(INonvolatileMemoryDataBlockAsset, IDeviceFirmwareUpdateParcelFactory, ParcelDataByteLength, int, IReadOnlyList{byte}, NvmParcelDataEncoding)"/> for details
        /// and exceptions.
        /// </param>
        /// <param name="parcelFactory">See name.</param>
        /// <param name="preferredMaximumParcelDataLength">
        /// The theoretical maximum parcel data payload size in the current dfu mode of the application package's image. If the device can't
        /// process a parcel of that length, it will try to specify a 
        /// begin next data control parcel to use.
        /// </param>
        /// <param name="currentMaximumParcelLengthOfPackage">
        /// The current maximum parcel  lenght as of the resetting of the parcelizer to where the device has requested the data to resume.
        /// </param>
        /// <param name="firstSequenceNumberOfParcelizer">
        /// The  sequence number of the first parcel that will be generated for this content.
        /// See <see cref="ApplicationPackageImageParcelizer"/> for details.
        /// </param>
        /// <param name="nextExpectedSequenceNumberByDevice">
        /// The next expected sequence number at the time that the parcelizer is being queried by the controller. This is used
        /// to optimize out generation of parcels we know will not be required at this time.
        /// </param>
        /// <param name="deviceBookmarksUpToNextExpectedSequenceNumber">
        /// The dictionary of bookmarks extracted from the <see cref="FirmwareUpdateState.FirmwareUpdateState.ReadyToBeginDataTransfer"/> status type
        /// updates that the controller tracks.
        /// </param>
        /// <param name="nonvolatileData">
        /// The block of data that will be parcelized.</param>
        /// <param name="nvmDataMode">
        /// The NVM data mode -- either <see cref="NvmParcelDataEncoding.None"/> or <see cref="NvmParcelDataEncoding.Differential"/>.
        /// </param>
        public BookmarkAwareVariableLengthApplicationPackageParcelizer(
            INonvolatileMemoryDataBlockAsset dataBlockAsset,
            IDeviceFirmwareUpdateParcelFactory parcelFactory,
            ParcelDataByteLength preferredMaximumParcelDataLength,
            ParcelDataByteLength currentMaximumParcelLengthOfPackage,
            int firstSequenceNumberOfParcelizer,
            int nextExpectedSequenceNumberByDevice,
            IReadOnlyDictionary<int, ParcelDataByteLength> deviceBookmarksUpToNextExpectedSequenceNumber,
            IReadOnlyList<byte> nonvolatileData,
            NvmParcelDataEncoding nvmDataMode)
            : base(dataBlockAsset, parcelFactory, preferredMaximumParcelDataLength, firstSequenceNumberOfParcelizer, nonvolatileData, nvmDataMode)
        {
            //We base-constructor has already validated dataBlockAsset, parcel factory and nonvolatileData
            _parcelFactory = parcelFactory.ThrowIfNull(nameof(parcelFactory));

            // Allows Zero here, so the explicit Zero check below is what rejects it.
            _maxLengthAtConstruction = preferredMaximumParcelDataLength.ThrowIfNotDefined(nameof(preferredMaximumParcelDataLength), null, true);

            _nextExpectedSequenceNumberByDeviceAtConstructionTime = nextExpectedSequenceNumberByDevice;
            // Only bookmarks received up to the device's next expected sequence number are
            // present, so later ones are generated by the loop instead.
            _bookmarksAtConstructionTime = (deviceBookmarksUpToNextExpectedSequenceNumber).ThrowIfNull(nameof(deviceBookmarksUpToNextExpectedSequenceNumber)); //its key is the sequence number of the data control parcel
            if (preferredMaximumParcelDataLength == ParcelDataByteLength.None)
            {
                throw new ArgumentOutOfRangeException(nameof(preferredMaximumParcelDataLength), $"{ParcelDataByteLength.None} is not an acceptable value for the max data parcel payload length.");
            }

            // Must be set before the parcels are generated, because the reuse test below compares
            // against it.
            _firstSequenceNumber = firstSequenceNumberOfParcelizer;
            _parcelLengthAtStartOfContent = currentMaximumParcelLengthOfPackage;

            //Generate all our parcels once at construction time
            var parcels = GetContentDataParcels();

            //The data parcels plus the begin and end control parcels.
            this.TotalParcelCount = parcels.Count + 2;

            //Decide whether we can reuse the parcels we generated above, or if we need to invalidate these ones in the knowledge that they won't be used verbatim.
            if (_nextExpectedSequenceNumberByDeviceAtConstructionTime + 256 >= _firstSequenceNumber)
            {
                //The parcels we know we are going to output use the settings we were given when constructing this instance -- meaning that in
                //the majority of cases we are going to keep them around for re-use
                this._mostRecentlyGeneratedDataParcels = parcels;
            }
        }

        /// <summary>
        /// Gets a collection of the data-based parcels that compose this content
        /// </summary>
        protected override IReadOnlyList<IDeviceFirmwareUpdateParcel> GetContentDataParcels(
            System.Threading.CancellationToken cancellationToken = default)
        {
            //Rapid return of the parcels kept from construction time
            if (this._mostRecentlyGeneratedDataParcels != null) { return this._mostRecentlyGeneratedDataParcels; }

            // TotalParcelCount here may be the base class's fixed-length count, so this is only a
            // capacity hint, never a limit.
            var parcels = new List<IDeviceFirmwareUpdateParcel>(this.TotalParcelCount);

            //Start from the maximum parcel length in effect at the start of this content.
            this.MostRecentMaximumParcelLengthUsedAtEndOfAsset = _parcelLengthAtStartOfContent;

            // One past the first number, because the first sequence number belongs to the begin
            // control parcel.
            var sequenceNumber = this.FirstSequenceNumber + 1;

            //We need to clone the data - we're going to walk through it and we need to do this so we don't
            //end up with suprises when the controller queries us for the second time.
            var currentData = EnumerableExtensions.AsArray(NonvolatileData, NonvolatileData.Count);
            // Remaining byte count; the helper uses it as a cursor from the end, so the data
            // parcels read the array in order.
            var currentDataLength = NonvolatileData.Count;

            // Bookmark parcels use up sequence numbers, so the data and bookmark parcels share one
            // counter and are interleaved by number.
            while (true)
            {
                //Check whether we have a bookmark update at all from  the device
                ParcelDataByteLength maximumParcelDataLength = default;
                bool haveBookmarkChange = false;

                // A device bookmark always wins, even if it repeats the current length, so the
                // numbering matches what the device already recorded.
                if (_bookmarksAtConstructionTime.TryGetValue(sequenceNumber, out maximumParcelDataLength))
                {
                    //We move no matter what -- if we come back through due to request of resumption, we need to move past this.
                    haveBookmarkChange = true;
                }

                //If new bookmark was not already exactly specified as the largest one avaiable for this asset, generate one anyway once we are beyond the point
                //where we know what the device has received, to ensure the device will use the highest throughput possible for the
                //remainder of this package.
                else if (sequenceNumber >= _nextExpectedSequenceNumberByDeviceAtConstructionTime
                    && this.MostRecentMaximumParcelLengthUsedAtEndOfAsset != _maxLengthAtConstruction)
                {
                    // Added at most once per change: after this the current length equals the
                    // maximum, so the test fails on later passes.
                    maximumParcelDataLength = _maxLengthAtConstruction;
                    haveBookmarkChange = true;
                }

                if (haveBookmarkChange)
                {
                    // Set before the data parcels so every parcel after the bookmark uses the new
                    // length, and the final value is what the next content starts with.
                    MostRecentMaximumParcelLengthUsedAtEndOfAsset = maximumParcelDataLength;

                    //and add on a new control parcel for the bookmark
                    var bookmarkParcel = _parcelFactory.CreateMaxParcelDataLengthBookmarkControlParcel(sequenceNumber++, MostRecentMaximumParcelLengthUsedAtEndOfAsset);
                    parcels.Add(bookmarkParcel);
                    // Loops again without consuming data; the next sequence number may hold
                    // another bookmark.
                    continue;
                }

                //Generate and append a data parcel
                if (currentDataLength == 0)
                {
                    // Checked after the bookmark tests, so a bookmark at the position after the
                    // last data parcel is still emitted. Empty data gives only bookmark parcels.
                    break;
                }

                // The final short parcel is padded to the smallest valid length, which may be
                // smaller than the current maximum.
                var dataPortion = ContentParcelizer.GetDataPayloadInSmallestValidParcelLengthWithPadding(currentData, currentDataLength, MostRecentMaximumParcelLengthUsedAtEndOfAsset, out currentDataLength);
                //Now is when we use the maximum length
                var currentDataParcel = _parcelFactory.CreateDataParcel(sequenceNumber++, dataPortion);
                parcels.Add(currentDataParcel);
            }

            // The count can differ from the one computed in the base constructor because of the
            // bookmark parcels; the constructor resets TotalParcelCount from it.
            return parcels;
        }

        public override string ToString()
            => $"{nameof(BookmarkAwareVariableLengthApplicationPackageParcelizer)} (mode: {this.NvmDataParcelEncodingMode}) first sequence number: {this.FirstSequenceNumber},  parcel count: {this.TotalParcelCount}, asset: {this.DataBlockAsset?.AssetPath}, initial parcel length: {_parcelLengthAtStartOfContent}, next sequence at construction: {_nextExpectedSequenceNumberByDeviceAtConstructionTime}, initial sequence number: {_firstSequenceNumber}, max length at construction: {_maxLengthAtConstruction}";
    }
}
