using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers
{
    /// <summary>
    /// Provides DFU parcelization for BeginApplicationPackage or BeginParameterScriptPackage package Begin package control parcel, which signals the start of an firmware (Application) or Data (Script) package.
    /// </summary>
    public class BeginApplicationOrScriptPackageParcelizer : IContentParcelizer, IHasParcelCount
    {
        /// <summary>
        /// Builds the one or two control parcels that open an application or script package.
        /// </summary>
        private readonly IDeviceFirmwareUpdateParcelFactory _parcelFactory;
        private readonly bool _isApplicationPackageParcelizer;
        private readonly ParcelDataByteLength? _includeFirstBookmarkedParcelDataLength;
        private readonly bool _bookmarksSupported;

        /// <summary>
        /// Creates a new <see cref="BeginApplicationOrScriptPackageParcelizer"/> which will parcelize a Begin Application/Script package control parcel representing the start of either a Zenrovio Triumph firmware (C) or Argon script (F) DFU package.
        /// </summary>
        /// <param name="parcelFactory">Factory used to serialize typed parcel objects.</param>
        /// <param name="isApplicationPackage">True if an application package is being parcelized, false if a script package is being parcelized.</param>
        /// <param name="includeFirstBookmarkParcelDataLength">If supported by the target firmware, the initial max parcel data payload length to include in the Begin package to maximize DFU transfer efficiency of the package.</param>
        /// <param name="zurichIp4BookmarkSupportBugWorkaround">If true, force the <see cref="BeginApplicationOrScriptPackageParcelizer"/> to include two parcels (begin package and set bookmark length), which is required to work around an IP4 R1.3 and IP3 Zurich bug relating to bookmark Differential DFU parcel handling.</param>
        public BeginApplicationOrScriptPackageParcelizer(
            IDeviceFirmwareUpdateParcelFactory parcelFactory,
            bool isApplicationPackage,
            ParcelDataByteLength? includeFirstBookmarkParcelDataLength = default,
            bool zurichIp4BookmarkSupportBugWorkaround = default)
        {
            _parcelFactory = parcelFactory.ThrowIfNull(nameof(parcelFactory));

            _isApplicationPackageParcelizer = isApplicationPackage;
            _includeFirstBookmarkedParcelDataLength = includeFirstBookmarkParcelDataLength;

            // The begin parcel is always present. A bookmark parcel adds a second one.
            TotalParcelCount = 1;

            // The bookmark needs both a supplied data length and either factory support or the
            // forced workaround. Without a length, no bookmark parcel is counted.
            _bookmarksSupported = (parcelFactory.GetAreBookmarksSupported()
                                ||
                                zurichIp4BookmarkSupportBugWorkaround) && _includeFirstBookmarkedParcelDataLength.HasValue;

            if (_bookmarksSupported)
            {
                TotalParcelCount++;
            }
        }

        /// <inheritdoc />
        public int TotalParcelCount { get; }

        /// <summary>
        /// Gets a description of the content being parcelized.
        /// </summary>
        public string ContentIdentifier => FormattableString.Invariant($"Begin {(_isApplicationPackageParcelizer ? "application" : "script")} package parcel");

        /// <summary>
        /// Gets how the NVM asset encoding compares to the DE-file and NVM device memory encoding.
        /// </summary>
        public NvmParcelDataEncoding NvmDataParcelEncodingMode => NvmParcelDataEncoding.None;

        /// <inheritdoc />
        public Task<IReadOnlyList<IDeviceFirmwareUpdateParcel>> GetAllParcelsForContentAsync(int firstSequenceNumber, CancellationToken cancellationToken = default)
        {
            var parcels = new List<IDeviceFirmwareUpdateParcel>(TotalParcelCount);

            if (_isApplicationPackageParcelizer)
            {
                // The bookmark parcel must directly follow the begin parcel, at
                // firstSequenceNumber + 1.
                parcels.Add(_parcelFactory.CreateBeginApplicationPackageControlParcel(firstSequenceNumber));
                if (_bookmarksSupported)
                {
                    parcels.Add(_parcelFactory.CreateMaxParcelDataLengthBookmarkControlParcel(firstSequenceNumber + 1, _includeFirstBookmarkedParcelDataLength.Value));
                }
            }
            else
            {
                parcels.Add(_parcelFactory.CreateBeginParameterScriptPackageControlParcel(firstSequenceNumber));
                if (_bookmarksSupported)
                {
                    parcels.Add(_parcelFactory.CreateMaxParcelDataLengthBookmarkControlParcel(firstSequenceNumber + 1, _includeFirstBookmarkedParcelDataLength.Value));
                }
            }

            // No work is asynchronous here; the result is completed immediately.
            return Task.FromResult(parcels.AsReadOnlyList());
        }

        /// <inheritdoc />
        public override string ToString() => $"{nameof(BeginApplicationOrScriptPackageParcelizer)}  parcel count: {TotalParcelCount}, is application package: {_isApplicationPackageParcelizer}, initial bookmark: {_includeFirstBookmarkedParcelDataLength}";
    }
}
