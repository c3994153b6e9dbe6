/*
 * Wraps a BLE device's latest advertisement and decodes its manufacturer-specific payload into
 * status flags, a version byte and receiver details. The constructor does all parsing once. It
 * keeps the last manufacturer-specific entry and, when that entry has at least six bytes, reads
 * the version, the status byte at index 3 and the receiver bytes at indexes 4 and 5. The flag
 * properties reread the stored payload on each access and are guarded by the length check made in
 * the constructor. Identity, address and bond state are read live from the wrapped device.
 */
namespace ProFit.Framework.Communications.DiscoveryData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Programmers.Connection.Discovery;
    using PRINOZO.FCP.Programmers.Connection.SecurityManager;
    using PRINOZO.TeldeLia.ComponentFramework.Data;
    using PRINOZO.TeldeLia.Definition.ProductStructures; /* ReceiverPowerLevel */
    using ProFit.Framework.Communications.Interfaces;

    public class AdvertisementData : IAdvertisementData, IHasBleDeviceIdentity, IHasDeviceAddress
    {
        /// <summary>
        /// Payloads shorter than this leave the length flag false, so no indexed read touches them;
        /// index 5 (the receiver index plus one) is the highest byte read.
        /// </summary>
        private const int _minimumManufacturerSpecificAdDataLength = 6;
        private const int _advertisementDataVersionIndex = 2;
        private const int _aidStatusFlagIndex = 3;
        private const int _receiverDataIndex = 4;

        /// <summary>
        /// Null when advertising data is excluded or absent. Indexed reads are gated by the length
        /// flag, not by a null check.
        /// </summary>
        private IReadOnlyList<byte> _manufacturerSpecificAdDataPayload;
        private readonly bool _isAdvertisementDataSufficientLength;

        public IBleProgrammableDevice AdvertisingDevice { get; }
        public bool ObservedAidLeavingItsBondableWindow { get; private set; }
        public byte Version { get; }

        public IBleDeviceIdentity DeviceIdentity => AdvertisingDevice.DeviceIdentity;

        public bool BondExists => AdvertisingDevice.BondExists;
        public bool IsIdentified => AdvertisingDevice.IsIdentified;

        public DeviceAddress DeviceAddress => AdvertisingDevice.DeviceAddress;

        /// <summary>
        /// True for any non-empty payload, even one too short to parse. A null payload makes the
        /// lifted comparison false.
        /// </summary>
        public bool IsBondable => _manufacturerSpecificAdDataPayload?.Count > 0;
       
        public bool IsBondableWindowExpiring => _isAdvertisementDataSufficientLength && (_manufacturerSpecificAdDataPayload[_aidStatusFlagIndex] & 0x40) is var isBondableWindowExpiring && isBondableWindowExpiring == 0x40;

        public bool DeviceStoppedAdvertising { get; }
        public DateTimeOffset LastAdvertisementReceivedTimestamp { get; }

        public void SetObservedAidLeavingBondableWindow(bool observedAidLeavingBondableWindow) =>
            ObservedAidLeavingItsBondableWindow = observedAidLeavingBondableWindow;
        
        public AdvertisementData(IBleProgrammableDevice device, int bondableWindowExtensionCount = 0, DateTimeOffset? lastBondableWindowExtensionTimestamp = null, bool excludeAdvertisingData = false, DateTimeOffset? lastAdvertisementReceivedTimestamp = null, bool deviceStoppedAdvertising = false)
        {
            // Defaults are set first so the optional arguments can override them: the current UTC
            // time, and MinValue for the extension timestamp.
            LastAdvertisementReceivedTimestamp = DateTimeOffset.UtcNow;
            LastBondableWindowExtensionTimestamp = DateTimeOffset.MinValue;

            AdvertisingDevice = device.ThrowIfNull(nameof(device));
            BondableWindowExtendedCount = bondableWindowExtensionCount;
            DeviceStoppedAdvertising = deviceStoppedAdvertising;
            if (lastBondableWindowExtensionTimestamp != null)
            {
                LastBondableWindowExtensionTimestamp = lastBondableWindowExtensionTimestamp.Value;
            }

            if (lastAdvertisementReceivedTimestamp != null)
            {
                LastAdvertisementReceivedTimestamp = lastAdvertisementReceivedTimestamp.Value;
            }

            // Returns early on exclusion, on a null AdvertisingData (null is not true) or on a
            // missing manufacturer-specific entry. The payload and DiscoveredReceiverData then
            // stay null and Version stays 0.
            if (excludeAdvertisingData || device.AdvertisingData?.TryGetValue(AdvertisingDataType.ManufacturerSpecificData, out IReadOnlyList<IBleAdvertisingData> dataList) != true)
            {
                return;
            }

            // When several entries were reported, only the last one is kept.
            IBleAdvertisingData data = dataList?.LastOrDefault();
            _manufacturerSpecificAdDataPayload = data?.AdvertisingData?.ToArray();
            _isAdvertisementDataSufficientLength = _manufacturerSpecificAdDataPayload?.Count >= _minimumManufacturerSpecificAdDataLength;

            // Parse the Version flag
            if (_isAdvertisementDataSufficientLength)
            {
                Version = _manufacturerSpecificAdDataPayload[_advertisementDataVersionIndex];
                
                // Bit 7 of byte 4 marks a connected receiver. Type, side and power are decoded
                // only when it is set; otherwise the receiver reads as disconnected with no side
                // or type.
                bool isConnected = (_manufacturerSpecificAdDataPayload[_receiverDataIndex] & 0x80) == 0x80;
                IsFirmwareStillInitializingReceiverDataPolling = (_manufacturerSpecificAdDataPayload[_aidStatusFlagIndex] & 0x10) == 0x10;

                RICReceiverType? receiverType = null;
                Side? receiverSide = null;
                ReceiverPowerLevel powerLevel = ReceiverPowerLevel.Disconnected;

                bool hasIFM = false;

                if (isConnected)
                {
                    try
                    {
                        // The low two bits of byte 4 give the type, so the cast only sees 0 to 3.
                        receiverType = (RICReceiverType)(_manufacturerSpecificAdDataPayload[_receiverDataIndex] & 0x03);
                        receiverSide = (_manufacturerSpecificAdDataPayload[_receiverDataIndex] & 0x40) >> 0x06 == 1 ? Side.Right : Side.Left;
                        hasIFM = (_manufacturerSpecificAdDataPayload[_receiverDataIndex + 1] & 0x40) != 0; // Bit6

                        // old firmware that doesn't know about IFM assumes it is RIC
                        if (hasIFM && receiverType == RICReceiverType.StockReceiver)
                        {
                            receiverType = RICReceiverType.StockWithMicReceiver;                            
                        }

                        // Power is five bits: the low nibble of byte 4 shifted left once, plus bit
                        // 7 of byte 5. Example: byte 4 = 0x81 and byte 5 = 0x80 give (1 << 1) + 1
                        // = 3, which maps to P. Byte 4 = 0x83 with bit 7 of byte 5 clear gives 6,
                        // which throws.
                        int receiverPower = ((_manufacturerSpecificAdDataPayload[_receiverDataIndex] & 0x0F) << 1);
                        int LsbReceiverPower = (_manufacturerSpecificAdDataPayload[_receiverDataIndex+1] & 0x80) >> 7; // Bit7 
                        powerLevel = ToReceiverPowerLevel(receiverPower + LsbReceiverPower);
                    }
                    catch
                    {
                        // An unmapped power value lands here. The type, side and IFM flag already
                        // assigned are kept, and power stays Disconnected.
                        isConnected = false;
                    }
                }
                
                // Created only for payloads of sufficient length.
                this.DiscoveredReceiverData = new DiscoveredReceiverData(isConnected, receiverSide, receiverType, powerLevel, hasIFM);
            }

            DeviceStoppedAdvertising = deviceStoppedAdvertising;
        }
        
        /// <summary>
        /// Bit 7 (0x80) of the status byte backs this flag and bit 5 (0x20) backs the next. Both
        /// are false for short payloads.
        /// </summary>
        public bool IsUserLocatingAid => _isAdvertisementDataSufficientLength && (_manufacturerSpecificAdDataPayload[_aidStatusFlagIndex] & 0x80) is var isUserLocatingAid && isUserLocatingAid == 0x80;
        public bool IsFirmwareUpdateConfirmationPending => _isAdvertisementDataSufficientLength && (_manufacturerSpecificAdDataPayload[_aidStatusFlagIndex] & 0x20) is var isFirmwareUpdateConfirmationPending && isFirmwareUpdateConfirmationPending == 0x20;
        public IDiscoveredReceiverData DiscoveredReceiverData { get; }

        public int BondableWindowExtendedCount { get; }
        public DateTimeOffset LastBondableWindowExtensionTimestamp { get; }
        public bool IsFirmwareStillInitializingReceiverDataPolling { get; }
        public bool RestartDeviceForProgrammerToAttemptConnection { get; }

        /// <summary>
        /// Maps the five-bit value to a level. Only 0 to 5 and 7 are known; 6 and 8 to 31 throw,
        /// and the constructor catches that.
        /// </summary>
        private ReceiverPowerLevel ToReceiverPowerLevel(int receiverPowerDigitalValue)
        {
            switch (receiverPowerDigitalValue)
            {
                case 0: return ReceiverPowerLevel.Disconnected;
                case 1: return ReceiverPowerLevel.L;
                case 2: return ReceiverPowerLevel.M;
                case 3: return ReceiverPowerLevel.P;
                case 4: return ReceiverPowerLevel.Up;
                case 5: return ReceiverPowerLevel.UpMinus;
                case 7: return ReceiverPowerLevel.MMinus;
                default:
                    throw new Exception(FormattableString.Invariant($"Unknown {typeof(ReceiverPowerLevel)} for value of {receiverPowerDigitalValue}"));
            }
        }

        public override string ToString() =>
            $"Receiver data - {DiscoveredReceiverData}, Ad Data - Locating: {IsUserLocatingAid}, Bondable: {IsBondable}, Window Expiring: {IsBondableWindowExpiring}, Observed leaving window: {ObservedAidLeavingItsBondableWindow}, Programmer has bond keys: {BondExists}.";

        /// <summary>
        /// Only another AdvertisementData can match. It needs the same version, address, bond
        /// state, identity, stopped flag and payload bytes, where two null payloads match.
        /// Timestamps, the extension count and the observed-window flag are ignored.
        /// </summary>
        public bool AreAdvertisementsEquivalent(IAdvertisementData other)
        {
            if (other is AdvertisementData otherAdData)
            {
                return otherAdData != null              // Don't permit comparison of a null instance.
                    && Version == otherAdData.Version     // Version must be equal.
                    && DeviceAddress == otherAdData.DeviceAddress
                    && BondExists == otherAdData.BondExists
                    && (_manufacturerSpecificAdDataPayload == null) == (otherAdData._manufacturerSpecificAdDataPayload == null)
                    && (_manufacturerSpecificAdDataPayload?.SequenceEqual(otherAdData._manufacturerSpecificAdDataPayload) ?? true)
                    && (DeviceIdentity == null) == (otherAdData.DeviceIdentity == null)
                    && (DeviceIdentity?.Equals(otherAdData.DeviceIdentity) ?? true)
                    && DeviceStoppedAdvertising == otherAdData.DeviceStoppedAdvertising;
            }

            return false;
        }

    }
}
