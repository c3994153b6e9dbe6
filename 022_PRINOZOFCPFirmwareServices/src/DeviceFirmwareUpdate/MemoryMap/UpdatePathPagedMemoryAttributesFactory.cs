/*
 * Turns the source and target firmware versions into three flags and passes them to each paged
 * memory attributes object it creates. A version needs logfile format fixups when its platform is
 * Nyquist and it is older than the first Nyquist version whose logfile reports the paging format.
 * Wear leveling is assumed only when the source platform is Nyquist. Each call to
 * GetPagedMemoryAttributes returns a new instance built for the given package assets.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap
{
    internal class UpdatePathPagedMemoryAttributesFactory : IUpdatePathPagedMemoryAttributesFactory
    {
        private readonly bool _applySegmentFormatVersionFixupsToSource;
        private readonly bool _applySegmentFormatVersionFixupsToTarget;
        private readonly bool _firmwarePlatformUsesWearLeveling;

        /// <summary>
        /// Nyquist version 12.0.0.3.0 is the first version where the paging format is specified by the Afs
        /// Read Image Segment Logfile command format.
        /// </summary>
        private static readonly FirmwareVersion _firstNyquistFirmwareVersionWithPagingFormatinformation 
            = FirmwareVersion.Parse("12.0.0.3.0");

        public UpdatePathPagedMemoryAttributesFactory(FirmwareVersion sourceFirmwareVersion, FirmwareVersion targetFirmwareVersion)
        {
            sourceFirmwareVersion.ThrowIfNull(nameof(sourceFirmwareVersion));
            targetFirmwareVersion.ThrowIfNull(nameof(targetFirmwareVersion));
            _applySegmentFormatVersionFixupsToSource = DoesFirmwareVersionRequireManuallyFixingTheImageSegmentLogfileFormatVersion(sourceFirmwareVersion);
            _applySegmentFormatVersionFixupsToTarget = DoesFirmwareVersionRequireManuallyFixingTheImageSegmentLogfileFormatVersion(targetFirmwareVersion);
            // Only the source version's platform is consulted here; the target's platform does not
            // affect wear leveling.
            _firmwarePlatformUsesWearLeveling = (sourceFirmwareVersion.FirmwarePlatform == FirmwarePlatform.Nyquist);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool DoesFirmwareVersionRequireManuallyFixingTheImageSegmentLogfileFormatVersion(FirmwareVersion firmwareVersion)
        {
            // A Nyquist version below the threshold gives true, while a version at or above it, or
            // any non-Nyquist version whatever its number, gives false.
            return (firmwareVersion.FirmwarePlatform == FirmwarePlatform.Nyquist)
                    && firmwareVersion < _firstNyquistFirmwareVersionWithPagingFormatinformation;
        }

        /// <summary>
        /// A new object is built on every call, so any caching is left to callers such as the
        /// segment comparer, which keeps the first one it gets.
        /// </summary>
        public IUpdatePathPagedMemoryAttributes GetPagedMemoryAttributes(IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> updatePackageAssets) 
            => new UpdatePathPagedMemoryAttributes(_firmwarePlatformUsesWearLeveling, _applySegmentFormatVersionFixupsToSource, _applySegmentFormatVersionFixupsToTarget, updatePackageAssets);
    }
}
