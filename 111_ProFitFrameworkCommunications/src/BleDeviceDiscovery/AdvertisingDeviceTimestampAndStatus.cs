/*
 * Keeps the discovery state of one advertising device, keyed by the address in its first
 * advertisement, and decides when it counts as lost. AddScanningDurationToTimestamps ages two
 * elapsed counters by each scan interval. SetMostRecentAdvertisementData zeroes the general
 * counter on every ad, but zeroes the second counter and clears the lost-report flag only on
 * bondable ads. IsAidConsideredLost compares both counters with AidLostTimeInSeconds. The backing
 * fields are written through Interlocked.CompareExchange and read after a full memory barrier so
 * they can be used across threads.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.BleDeviceDiscovery
{
    public class AdvertisingDeviceTimestampAndStatus : IHasDeviceAddress
    {
        /// <summary>
        /// The test is strictly greater than, so exactly 15.0 s still counts as present.
        /// </summary>
        public const int AidLostTimeInSeconds = 15;

        /// <summary>
        /// Durations are stored as long ticks, timestamps as Unix milliseconds and flags as 1 or 0
        /// ints, because Interlocked.CompareExchange has no TimeSpan, DateTimeOffset or bool
        /// overloads.
        /// </summary>
        private long _scanningDurationSinceLastAdvertisementReceivedTicks;
        private long _scanningDurationSinceLastManufacturerSpecificAdDataReceivedTicks;
        private long _millisecondsSinceEpochOfLastBondableWindowExtension;
        private int _failedToConnectToAidForDiscoveryFlag;
        private int _aidReportedAsLostFlag;
        private int _bondableWindowExtendedCount;
        private long _millisecondsSinceEpochOfLastSuccessfulConnectionAttempt;
        private IAdvertisementData _mostRecentAdData;

        public AdvertisingDeviceTimestampAndStatus(IAdvertisementData adData)
        {

            DeviceAddress = adData.DeviceAddress;
            MostRecentAdData = adData;
        }

        public DeviceAddress DeviceAddress { get; }

        public TimeSpan ScanningDurationSinceLastAdvertisementReceived
        {
            get
            {
                // The full fence stops this read from using a value cached or reordered ahead of
                // another thread's write.
                Thread.MemoryBarrier();
                return TimeSpan.FromTicks(_scanningDurationSinceLastAdvertisementReceivedTicks);
            }
            private set
            {
                var newTicks = value.Ticks;

                // CompareExchange returns what it found, and the loop ends only once that equals
                // newTicks. A change is stored on the first pass and confirmed on the second,
                // while an unchanged value exits at once. Every setter here uses this loop.
                while (Interlocked.CompareExchange(ref _scanningDurationSinceLastAdvertisementReceivedTicks, newTicks, _scanningDurationSinceLastAdvertisementReceivedTicks) != newTicks)
                {
                    // NOOP
                }
            }
        }

        public TimeSpan ScanningDurationSinceLastManufacturerSpecificAdDataReceived
        {
            get
            {
                Thread.MemoryBarrier();
                return TimeSpan.FromTicks(_scanningDurationSinceLastManufacturerSpecificAdDataReceivedTicks);
            }
            private set
            {
                var newTicks = value.Ticks;

                while (Interlocked.CompareExchange(ref _scanningDurationSinceLastManufacturerSpecificAdDataReceivedTicks, newTicks, _scanningDurationSinceLastManufacturerSpecificAdDataReceivedTicks) != newTicks)
                {
                    // NOOP
                }
            }
        }

        public bool FailedToConnectToAidForDiscovery
        {
            get
            {
                Thread.MemoryBarrier();
                return _failedToConnectToAidForDiscoveryFlag == 1;
            }
            set
            {
                int newFlag = value ? 1 : 0;
                while (Interlocked.CompareExchange(ref _failedToConnectToAidForDiscoveryFlag, newFlag, _failedToConnectToAidForDiscoveryFlag) != newFlag)
                {
                    // NOOP
                }
            }
        }

        /// <summary>
        /// Defaults to DateTimeOffset.MinValue, which is earlier than any real time. Unlike its
        /// neighbours it is a plain auto-property without Interlocked handling.
        /// </summary>
        public DateTimeOffset IgnoreAdsFromFailedConnectionAttemptUntil { get; set; } = DateTimeOffset.MinValue;

        public bool AidHasBeenReportedAsLostAtLeastOnceSinceLastObserved
        {
            get
            {
                Thread.MemoryBarrier();
                return _aidReportedAsLostFlag == 1;
            }
            set
            {
                int newFlag = value ? 1 : 0;
                while (Interlocked.CompareExchange(ref _aidReportedAsLostFlag, newFlag, _aidReportedAsLostFlag) != newFlag)
                {
                    // NOOP
                }
            }
        }

        public IAdvertisementData MostRecentAdData
        {
            get
            {
                Thread.MemoryBarrier();
                return _mostRecentAdData;
            }
            private set
            {
                while (Interlocked.CompareExchange(ref _mostRecentAdData, value, _mostRecentAdData) != value)
                {
                    // NOOP
                }
            }
        }

        public DateTimeOffset LastBondableWindowExtensionTimestamp
        {
            get
            {
                Thread.MemoryBarrier();
                // A field never written reads back as the Unix epoch, 1970-01-01 UTC, and every
                // read has a zero offset.
                return DateTimeOffset.FromUnixTimeMilliseconds(_millisecondsSinceEpochOfLastBondableWindowExtension);
            }
            private set
            {
                // Sub-millisecond ticks and the offset are dropped: 12:00:00.0004+02:00 is stored
                // as the count for 10:00:00.000 UTC.
                var newMilliseconds = value.ToUnixTimeMilliseconds();
                while (Interlocked.CompareExchange(ref _millisecondsSinceEpochOfLastBondableWindowExtension, newMilliseconds, _millisecondsSinceEpochOfLastBondableWindowExtension) != newMilliseconds)
                {
                    // NOOP
                }
            }
        }

        public DateTimeOffset LastSuccessfulConnectionAttemptTimestamp
        {
            get
            {
                Thread.MemoryBarrier();
                return DateTimeOffset.FromUnixTimeMilliseconds(_millisecondsSinceEpochOfLastSuccessfulConnectionAttempt);
            }
            set
            {
                var newMilliseconds = value.ToUnixTimeMilliseconds();
                while (Interlocked.CompareExchange(ref _millisecondsSinceEpochOfLastSuccessfulConnectionAttempt, newMilliseconds, _millisecondsSinceEpochOfLastSuccessfulConnectionAttempt) != newMilliseconds)
                {
                    // NOOP
                }
            }
        }

        public int BondableWindowExtendedSuccessfullyCount
        {
            get
            {
                Thread.MemoryBarrier();
                return _bondableWindowExtendedCount;
            }
            private set
            {
                while (Interlocked.CompareExchange(ref _bondableWindowExtendedCount, value, _bondableWindowExtendedCount) != value)
                {
                    // NOOP
                }
            }
        }

        /// <summary>
        /// Example: non-bondable ads every second keep the first counter near zero. After 16 s with
        /// no bondable ad the second counter reads 16 s, which is above 15, so this turns true.
        /// </summary>
        public bool IsAidConsideredLost
        {
            get
            {
                // The AID is considered lost if *either* duration exceeds AidLostTimeInSeconds.
                return ScanningDurationSinceLastAdvertisementReceived.TotalSeconds > AidLostTimeInSeconds
                    || ScanningDurationSinceLastManufacturerSpecificAdDataReceived.TotalSeconds > AidLostTimeInSeconds;
            }
        }

        public int CountOfAdsReceivedWithReceiverDataNotPopulatedBitSet { get; set; }

        public bool IgnoreReceiverPollingInitializedFlag { get; set; }

        public void AddScanningDurationToTimestamps(ref TimeSpan scanningDuration)
        {
            // Each counter advances only while its sum stays below TimeSpan.MaxValue. The checks
            // are separate, so one counter can stop while the other still grows.
            if (ScanningDurationSinceLastAdvertisementReceived + scanningDuration < TimeSpan.MaxValue)
                ScanningDurationSinceLastAdvertisementReceived += scanningDuration;

            if (ScanningDurationSinceLastManufacturerSpecificAdDataReceived + scanningDuration < TimeSpan.MaxValue)
                ScanningDurationSinceLastManufacturerSpecificAdDataReceived += scanningDuration;
        }

        public void SetMostRecentAdvertisementData(IAdvertisementData adData)
        {
            ScanningDurationSinceLastAdvertisementReceived = TimeSpan.Zero;
            // Only bondable ads reset the second counter and clear the lost-report flag, so a
            // device sending only non-bondable ads still ages toward lost.
            if (adData.IsBondable)
            {
                ScanningDurationSinceLastManufacturerSpecificAdDataReceived = TimeSpan.Zero;
                AidHasBeenReportedAsLostAtLeastOnceSinceLastObserved = false;
            }
            // The stored ad data is replaced for every ad, bondable or not.
            MostRecentAdData = adData;
        }

        public void RecordBondableWindowExtension()
        {
            LastBondableWindowExtensionTimestamp = DateTimeOffset.UtcNow;
            // The count is read through the getter and written back through the setter, so from 0
            // one call leaves it at 1.
            BondableWindowExtendedSuccessfullyCount += 1;
        }

    }
}
