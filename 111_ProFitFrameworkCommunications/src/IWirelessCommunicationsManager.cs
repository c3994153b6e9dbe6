/*
 * Adds wireless discovery to the communications manager. Discovery can cover all advertising aids
 * or a pair targeted by serial number. It also reads instruments, either with a pairing countdown
 * event or for a remote fitting.
 */
namespace ProFit.Framework.Communications
{
    using PRINOZO.Common.ComponentFramework.Data;
    using Nito.AsyncEx;
    using ProFit.Framework.Communications.BleDeviceDiscovery;

    public interface IWirelessCommunicationsManager : ICommunicationsManager
    {
        /// <summary>
        /// Note the parameter order: the right serial number comes before the left.
        /// </summary>
        IDiscoverPairOfAidsBySerialNumber StartTargetedWirelessDiscovery(string rightTargetedSerialNumber, string leftTargetedSerialNumber);

        IAllAdvertisingBleAidsDiscovery StartWirelessDiscovery();

        void StopWirelessDiscoveryIfNeeded();

        void ReadWirelessInstrument(Side side, AsyncCountdownEvent devicePairingCountdownEvent);

        void ReadInstrumentForRemoteFitting(Side side);

        IWirelessProgrammerModel WirelessProgrammerModel { get; }
    }
}
