namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
    using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A base class that serves as a parcel provider for a specific firmware update "content" that requires a data transfer
    /// to a valid NVM memory region on the device. This base class handles <em>data parcels</em> and two control parcels respectively signalling the beginning and ending
    /// of a data transfer. Concrete derived classes provide the control parcels. 
    /// </summary>
    public abstract class ContentParcelizer : IVariableLengthMaximumParcelLengthParcelizer, IContentParcelizer
    {
        /// <summary>
        /// The begin and end control parcels that enclose every run of data parcels.
        /// </summary>
        private const int ControlParcelsPerDataBlockSegment = 2;

        /// <summary>
        /// Starts at 0, so the first call only takes the cached path if the list is not empty.
        /// </summary>
        private int _lastGeneratedParcelsFirstSequenceNumber;
        private List<IDeviceFirmwareUpdateParcel> _generatedParcels;
        private readonly ParcelDataByteLength _maxDataParcelPayloadLength;

        /// <summary>
        /// See <see cref="IContentParcelizer.ContentIdentifier"/>
        /// </summary>
        public abstract string ContentIdentifier { get; }
        
        /// <summary>
        /// Gets the Dfu begin data  parcel (Typically, <see cref="IDeviceFirmwareUpdateParcelFactory"/>.)
        /// </summary>
        public abstract IDeviceFirmwareUpdateParcel StartDataControlParcel();

        /// <summary>
        /// Gets the Dfu end data parcel
        /// </summary>
        public abstract IDeviceFirmwareUpdateParcel EndDataControlParcel();

        /// <summary>
        /// Informs the caller whether or not we are sending -- or not sending up any parcel data at all.
        /// </summary>
        public NvmParcelDataEncoding NvmDataParcelEncodingMode { get; }

        /// <summary>
        /// The factory that creates the parcels of this content
        /// </summary>
        protected IDeviceFirmwareUpdateParcelFactory ParcelFactory { get; }

        /// <summary>
        /// Gets the sequence number that tagged the first content parcel. Notice this class assumes it will be generating
        /// sequential parcels for a given content; a call
        /// to <see cref="GetAllParcelsForContentAsync(int, CancellationToken)"/> requires the caller to specify
        /// this same first sequence number.
        /// </summary>
        protected int FirstSequenceNumber { get; }

        /// <summary>
        /// Gets the CRC32 checksum of the entire collection of data bytes for this parcelizer.
        /// </summary>
        protected int? DataParcelContentChecksum { get; }

        /// <summary>
        /// <para>See <see cref="IHasParcelCount.TotalParcelCount"/>
        /// </para>
        /// <para>
        /// Note this is strictly the count of parcels for the start control, data and end control operations
        /// </para>
        /// </summary>
        public int TotalParcelCount { get; protected set; }

        /// <summary>
        /// Gets the most recently used maximum parcel data size when this parcelizer exhausted its data. If the asset type does not have a nonvolatile memory,
        /// this value is potentially an indeterminate value.
        /// </summary>
        public ParcelDataByteLength MostRecentMaximumParcelLengthUsedAtEndOfAsset { get; protected set; }

        /// <summary>
        /// Gets the actual data to be sent up to nonvolatile memory. 
        /// </summary>
        protected IReadOnlyList<byte> NonvolatileData { get; }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="parcelFactory">See <see cref="ParcelFactory"/>
        /// </param>
        /// <param name="maxParcelPayloadLength">
        /// The fixed payload length of each Dfu data parcel
        /// </param>
        /// <param name="dataContentChecksum">
        /// A CRC32 checksum of the entire collection of data bytes (<strong>not the parcelized bytes</strong>). This is provided by the
        /// one in charge of contructing these parcelizer objects, typically the data building algorithm of a given <see cref="FirmwareUpdateJob"/>
        /// on a per-file basis.
        /// </param>
        /// <param name="nonvolatileData">
        /// A collection of bytes that will be parcelized appropriately into <see cref="_maxDataParcelPayloadLength"/>-size parcels.
        /// </param>
        /// <param name="firstSequenceNumber">
        /// The first sequence number of parcels of this content.
        /// </param>
        /// <param name="nvmDataParcelEncodingMode">
        /// For the data contained within the nonvolatile memory parcels, this tells us how it is encoded.
        /// </param>
        public ContentParcelizer(
            IDeviceFirmwareUpdateParcelFactory parcelFactory,
            ParcelDataByteLength maxParcelPayloadLength,
            int dataContentChecksum,
            IReadOnlyList<byte> nonvolatileData,
            int firstSequenceNumber,
            NvmParcelDataEncoding nvmDataParcelEncodingMode)
        {
            this.FirstSequenceNumber = firstSequenceNumber.ThrowIfNegative(nameof(firstSequenceNumber));
            this.NonvolatileData = nonvolatileData.ThrowIfNull(nameof(nonvolatileData));
            this.ParcelFactory = parcelFactory.ThrowIfNull(nameof(parcelFactory));

            // Zero passes this check; it is rejected below only when there is data to send.
            this._maxDataParcelPayloadLength = maxParcelPayloadLength.ThrowIfNotDefined($"{GetType().Name} constructor", null, false);

            if (nonvolatileData.Count > 0 && this._maxDataParcelPayloadLength == ParcelDataByteLength.None)
            {
                throw new ArgumentOutOfRangeException(nameof(maxParcelPayloadLength), "A max parcel payload length of zero is not a valid choice.");

            }
            //Generate this once so we don't have to many times at runtime. The count of the two control parcels is trivial to compute with the
            //length of the data and the subsequent choosen length; we don't need to actually generate the parcels at construction time.
            this.TotalParcelCount = CalculateParcelCountForControlParcelBoundedParcelSequence(nonvolatileData.Count, maxParcelPayloadLength);
            this.DataParcelContentChecksum = dataContentChecksum;
            NvmDataParcelEncodingMode = nvmDataParcelEncodingMode;
        }

        /// <summary>
        /// See <see cref="IContentParcelizer.GetAllParcelsForContentAsync(int, CancellationToken)"/>.
        /// </summary>
        public Task<IReadOnlyList<IDeviceFirmwareUpdateParcel>> GetAllParcelsForContentAsync(int firstSequenceNumber, CancellationToken cancellationToken = default)
        {
            //Generate the new list if needed
            if (this._generatedParcels == null)
            {
                // The list is reused and cleared between calls, so callers should not keep the
                // returned view across calls.
                this._generatedParcels = new List<IDeviceFirmwareUpdateParcel>(this.TotalParcelCount);
            }

            //don't regenerate if they are asking for the same sequence numbers as last time.
            if (firstSequenceNumber == this._lastGeneratedParcelsFirstSequenceNumber
                && this._generatedParcels.Count > 0)
            {
                // Returns the cached parcels. Bookmark-aware derived classes can return the same
                // list even when device state has changed since then.
                return Task.FromResult(this._generatedParcels.AsReadOnlyList());
            }

            if (firstSequenceNumber != this.FirstSequenceNumber)
            {
                // The parcels are numbered from FirstSequenceNumber, so a different start cannot
                // be served by renumbering.
                throw new InvalidOperationException($"The parameter {nameof(firstSequenceNumber)} did not match the precomputed initial sequence number {this.FirstSequenceNumber}. This should never happen.");
            }

            this._lastGeneratedParcelsFirstSequenceNumber = firstSequenceNumber;

            // Done after the checks, so a rejected call leaves the earlier result in place.
            this._generatedParcels.Clear();

            //Start with a control parcel signalling beginning of data.

            //All implementations need to provide the start parcel here, so pushing this into derived classes.
            this._generatedParcels.Add(StartDataControlParcel());

            //The worker method is provided by the derived clas to make the actual data-holding parcels somehow.
            var dataParcels = GetContentDataParcels(cancellationToken);
            // The begin parcel must be added first; it holds FirstSequenceNumber and the data
            // parcels start one after it.
            this._generatedParcels.AddRange(dataParcels);

            //Contracts dictates that by the time we have a collection that is as long as
            //we said. If we didn't, our counting methods are not correct and it is very much a bug indeed.
            if (this._generatedParcels.Count == TotalParcelCount - 1)
            {
                //and the control-finish
                this._generatedParcels.Add(EndDataControlParcel());
            }

            // If the count did not match, the end parcel is left out rather than emitted with a
            // wrong sequence number.
            return Task.FromResult(this._generatedParcels.AsReadOnlyList());
        }

        /// <summary>
        /// Gets an <see cref="ArraySegment{T}"/> that contains the data for the next parcel taken from the remaining data.
        /// If fewer than <paramref name="currentParcelMaxLength"/> bytes remain, the remaining bytes are copied into a new,
        /// zero-padded array of the smallest parcel data length that can hold them; otherwise the next
        /// <paramref name="currentParcelMaxLength"/>-length segment of the <paramref name="sourceArray"/> is returned.
        /// </summary>
        /// <param name="sourceArray">The array we are breaking down into segments for  the smallest possible NvmTransfer* parcels</param>
        /// <param name="remainingCountOfBytesToTransfer">The number of bytes we have left to transfer from the <paramref name="sourceArray"/>. Must be greater than zero.</param>
        /// <param name="currentParcelMaxLength">The largest length permissible for the current parcel. Must not be zero. 
        /// </param>
        /// <param name="countOfRemainingDataToTransferAfterThisParcel">A way for the caller to maintain a cursor on the <paramref name="sourceArray"/> to track
        /// where this method will resume quering the next segment.</param>
        /// <returns>An appropriate <see cref="ArraySegment{Byte}"/>. For the final, shorter portion, the segment wraps an <em>entirely new</em>
        /// byte[] of an appropriate length; otherwise it is a segment over the <paramref name="sourceArray"/>.</returns>
        protected static ArraySegment<byte> GetDataPayloadInSmallestValidParcelLengthWithPadding(
            byte[] sourceArray,
            int remainingCountOfBytesToTransfer,
            ParcelDataByteLength currentParcelMaxLength,
            out int countOfRemainingDataToTransferAfterThisParcel)
        {
            // Can't go below zero. For example, 300 bytes remaining with a 256 limit leaves 44; 44
            // remaining leaves 0.
            countOfRemainingDataToTransferAfterThisParcel = remainingCountOfBytesToTransfer - Math.Min(remainingCountOfBytesToTransfer, (int)currentParcelMaxLength);
            // Exactly the limit takes the segment path, with no copy.
            if (remainingCountOfBytesToTransfer < (int)currentParcelMaxLength)
            {
                // Rounded up to a valid parcel length, so the tail is zero-padded. The checksum
                // covers only the unpadded data.
                var specialSizeDataArray = new byte[(int)ParcelDataByteLengthExtensions.GetMinimumParcelDataLengthRequiredForPayload(remainingCountOfBytesToTransfer)];
                //Copy into from where we are into the new array
                Array.Copy(sourceArray, sourceArray.Length - remainingCountOfBytesToTransfer, specialSizeDataArray, 0, remainingCountOfBytesToTransfer);
                //The rest is initialized to 0 already
                
                return new ArraySegment<byte>(specialSizeDataArray);
            }
            return new ArraySegment<byte>(sourceArray, sourceArray.Length - remainingCountOfBytesToTransfer, (int)currentParcelMaxLength);
        }

        /// <summary>
        /// <para>
        /// Gets a collection of the data-based parcels that compose this content. This base class provides for an
        /// opportunity to override this so we can dynamically adjust the parcel lengths later on as the need should arise.
        /// (See <see cref="BookmarkAwareVariableLengthApplicationPackageParcelizer"/> for a version of this operation that does that.)
        /// </para>
        /// </summary>
        protected virtual IReadOnlyList<IDeviceFirmwareUpdateParcel> GetContentDataParcels(CancellationToken cancellationToken = default)
        {
            // TotalParcelCount includes the two control parcels, so this over-allocates by two.
            var parcels = new List<IDeviceFirmwareUpdateParcel>(TotalParcelCount);
            // The first sequence number is used by the begin control parcel.
            var sequenceNumber = this.FirstSequenceNumber + 1;
            
            //Can be zero if the device starts with a new, basically empty asset, or if this is zero-padding.
            if ((int)this._maxDataParcelPayloadLength > 0)
            {
                IDeviceFirmwareUpdateParcel dataParcel;
                var currentData = EnumerableExtensions.AsArray(this.NonvolatileData, this.NonvolatileData.Count);
                var currentDataLength = currentData.Length;

                //We have data -- create a full package's worth of full data packets

                while (currentDataLength > 0)
                {
                    // Checked once for each parcel, so cancelling a large image stops between
                    // parcels.
                    cancellationToken.ThrowIfCancellationRequested();

                    // The smallest parcel that we can use for the amount of bytes we have left. If the
                    // amount remaining is large, we can't do better than  this._maxDataParcelPayloadLength.
                    var dataPortion = ContentParcelizer.GetDataPayloadInSmallestValidParcelLengthWithPadding(currentData, currentDataLength, this._maxDataParcelPayloadLength, out currentDataLength);
                    
                    dataParcel = ParcelFactory.CreateDataParcel(sequenceNumber++, dataPortion);
                    parcels.Add(dataParcel);
                }
            }

            // Empty when the length is zero or there is no data, which matches the count of 2 from
            // the calculation below.
            return parcels;
        }

        /// <summary>
        /// Calculates exactly how many parcels <see cref="GetContentDataParcels(CancellationToken)"/> would could when, as is the case in
        /// this base class, where every data parcel is always a fixed size except potentially the final
        /// data parcel. Handles div-by-zero when the <paramref name="maxParcelLength"/> is <see cref="ParcelDataByteLength.None"/>
        /// by returning 2, which is counting both the control parcels (Begin and End) that would mark the sequence as a whole.
        /// </summary>
        /// <param name="dataLength">Total length of data</param>
        /// <param name="maxParcelLength">Fixed data length of each data parcel. If zero, then the value specified is ignored. There will be zero data parcels in this event.</param>
        /// <returns></returns>
        protected static int CalculateParcelCountForControlParcelBoundedParcelSequence(int dataLength, ParcelDataByteLength maxParcelLength)
        {
            // Zero is only accepted for empty data, so returning just the control parcels matches
            // the generated parcels.
            if ((int)maxParcelLength == 0)
            {
                return ControlParcelsPerDataBlockSegment;
            }

            // Ceiling division plus the two control parcels. For example, 600 bytes at 256 gives 2
            // + 1 + 2 = 5.
            return dataLength / (int)(maxParcelLength) + ((dataLength % (int)maxParcelLength) == 0 ? 0 : 1) + 2;
        }
    }
}
