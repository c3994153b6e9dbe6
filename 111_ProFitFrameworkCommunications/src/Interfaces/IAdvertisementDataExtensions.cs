/*
 * Timing decisions drawn from advertisement data: whether a bonded aid should have its bondable
 * window extended, and whether an aid has gone silent long enough to count as lost.
 */
using System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

// ReSharper disable once CheckNamespace
namespace ProFit.Framework.Communications.Interfaces
{
    public static class IAdvertisementDataExtensions
    {
        private static readonly TimeSpan MinimumDurationBetweenBondableWindowExtensions = TimeSpan.FromMinutes(2.5);
        private const int MaximumBondableWindowExtensions = 3;

        public static bool GetIsCandidateForBondableWindowExtension(this IAdvertisementData adData)
        {
            // First candidacy: a known device with an existing bond whose window is expiring, or
            // which was seen leaving its window while no longer bondable.
            var result = adData?.AdvertisingDevice is IHasBleDeviceIdentity advertisingDevice && advertisingDevice.BondExists && 
                            (adData.IsBondableWindowExpiring ||
                            (!adData.IsBondable && adData.ObservedAidLeavingItsBondableWindow));

            // After any extension the earlier result is replaced: e.g. count 2 and last extension
            // 3 minutes ago gives true, count 3 gives false regardless of time.
            if (adData.BondableWindowExtendedCount > 0)
            {
                result = adData.BondableWindowExtendedCount < MaximumBondableWindowExtensions && 
                        DateTimeOffset.UtcNow - adData.LastBondableWindowExtensionTimestamp >=
                        MinimumDurationBetweenBondableWindowExtensions;
            }

            return result;
        }

        /// <summary>
        /// Exactly 15 seconds since the last advertisement already counts as lost.
        /// </summary>
        public static bool GetIsLastAdvertisementTimestampOlderThanTheAidLostThreshold(this IAdvertisementData adData) =>
            (DateTimeOffset.UtcNow - adData.LastAdvertisementReceivedTimestamp).TotalSeconds >= 15;
    }
}
