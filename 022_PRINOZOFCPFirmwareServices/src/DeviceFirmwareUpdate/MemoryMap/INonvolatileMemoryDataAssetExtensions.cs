namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

    /// <summary>
    /// Extensions for <see cref="INonvolatileMemoryDataBlockAsset"/>
    /// </summary>
    public static class INonvolatileMemoryDataAssetExtensions
    {
        /// <summary>
        /// Performs the calculations necessary to derive the number of parcels necessary
        /// to wrap 256 bytes, 128 bytes or 0 bytes (for variable-control) worth of nonvolatile memory.
        /// </summary>
        /// <param name="asset">See name.</param>
        /// <param name="maximumParcelDataLength">Defaults to 256. YOu can optionally specify 128 or 0. If 0,
        /// you should only use the <see cref="INonvolatileMemoryDataBlockAsset.LengthInBytes"/> yourself.</param>
        /// <returns>An integral result</returns>
        public static int GetNonvolatileDataParcelCountForAsset(this INonvolatileMemoryDataBlockAsset asset, ParcelDataByteLength maximumParcelDataLength = ParcelDataByteLength.TwoFiftySix)
        {
            // A zero length makes this divide by zero, so a zero length must not be passed here.
            var parcelDivisor = (int)maximumParcelDataLength;
            // Ceiling division. For example, 1000 bytes at 256 gives 3 + 1 = 4 parcels.
            var parcelCount = (asset.LengthInBytes / parcelDivisor + ((asset.LengthInBytes % parcelDivisor) != 0 ? 1 : 0));
            return parcelCount;
        }

        /// <summary>
        /// Gets whether <see cref="INonvolatileMemoryDataBlockAsset.IncrementalDfuAssetIdentifier"/> is
        /// non-null on the first argument <em>and</em> that they are equal.
        /// </summary>
        /// <param name="asset">See name.</param>
        /// <param name="otherAsset">See name.</param>
        public static bool GetDoIncrementalDfuIdentifiersMatch(this INonvolatileMemoryDataBlockAsset asset, INonvolatileMemoryDataBlockAsset otherAsset)
        {
            // A null identifier on the first asset never matches, even when the other one is also
            // null.
            if (asset?.IncrementalDfuAssetIdentifier != null)
            {
                // A null other asset or identifier gives false.
                return otherAsset?.IncrementalDfuAssetIdentifier?.Equals(asset.IncrementalDfuAssetIdentifier.Value) ?? false;
            }

            return false;
        }
    }
}
