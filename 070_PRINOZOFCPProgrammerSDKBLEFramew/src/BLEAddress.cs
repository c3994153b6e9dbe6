namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    using System.Linq;
    using Common.ComponentFramework.Data;

    /// <summary>
    /// A peer's Bluetooth address with its bytes little-endian (least significant byte first),
    /// the reverse of <see cref="DeviceAddress"/>.
    /// </summary>
    public class BLEAddress
    {
        private readonly byte[] _bytes;

        public BLEAddress(byte[] littleEndianBytes)
        {
            _bytes = littleEndianBytes;
        }

        /// <summary>The address in the big-endian order of <see cref="DeviceAddress"/>.</summary>
        public DeviceAddress ToDeviceAddress() => new DeviceAddress(_bytes.Reverse());

        public override string ToString() => string.Join(":", _bytes.Reverse().Select(b => b.ToString("X2")));
    }
}
