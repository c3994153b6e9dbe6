using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using Xunit;
using Zenrovio.DALNOREN.NordicBLE.IoC;

namespace ProFit.Tests.BleProgrammers
{
    public class BleProgrammersTests
    {
        /// <summary>
        /// Job 8 (detect a BLE programmer): the Nordic DAL's own default wiring enumerates the USB
        /// devices present (here a sysfs tree the device stand-in reads) and keeps only the Nordic
        /// dongle's vendor and product.
        /// </summary>
        [Fact]
        public void NordicDongleIsDetectedAmongThePresentUsbDevices()
        {
            var root = Path.Combine(Path.GetTempPath(), "profit-usb-" + Guid.NewGuid().ToString("N"));
            AddUsbDevice(root, "1-1", "cafe", "4010", "D0N6LE01");
            AddUsbDevice(root, "1-2", "0403", "6001", "FTDI0001");
            Environment.SetEnvironmentVariable("PROFIT_USB_SYSFS", root);
            try
            {
                var dongles = NordicBLEInstanceProvider.DongleEnumerator.EnumerateDongles().Result;

                var dongle = Assert.Single(dongles);
                Assert.Contains("vid_cafe&pid_4010#D0N6LE01", dongle.Label);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROFIT_USB_SYSFS", null);
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// A bonded hearing aid advertises under resolvable private addresses: the programmer's
        /// identity store finds its identity from such an address made with its key, and not from
        /// one made with another key.
        /// </summary>
        [Fact]
        public void IdentityStoreResolvesPrivateAddressesOfItsKeysOnly()
        {
            var irk = Enumerable.Range(1, 16).Select(b => (byte)b).ToArray();
            var otherIrk = Enumerable.Range(100, 16).Select(b => (byte)b).ToArray();
            var identityAddress = new DeviceAddress(new byte[] { 0x00, 0x1B, 0xDC, 0x01, 0x02, 0x03 });
            var identity = new BleDeviceIdentity(identityAddress, new IdentityResolvingKeyCollection(irk), null);
            var store = new BleProgrammerIdentityDictionary();
            store.AddOrUpdateKnownValidDeviceIdentity(identity);

            Assert.True(store.TryGetValue(ResolvablePrivateAddress(irk, 0x45, 0x67, 0x89), true, out var found));
            Assert.Equal(identityAddress, found.IdentityAddress);
            Assert.False(store.TryGetValue(ResolvablePrivateAddress(otherIrk, 0x45, 0x67, 0x89), true, out _));
        }

        private static void AddUsbDevice(string root, string name, string vendor, string product, string serial)
        {
            var dir = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            File.WriteAllText(Path.Combine(dir, "idVendor"), vendor + "\n");
            File.WriteAllText(Path.Combine(dir, "idProduct"), product + "\n");
            File.WriteAllText(Path.Combine(dir, "serial"), serial + "\n");
        }

        /// <summary>prand (top bits 01) followed by the 24-bit hash ah(irk, prand).</summary>
        private static DeviceAddress ResolvablePrivateAddress(byte[] irk, byte p0, byte p1, byte p2)
        {
            var prand = new byte[] { (byte)((p0 & 0x3F) | 0x40), p1, p2 };
            using var aes = Aes.Create();
            aes.Key = irk;
            var block = new byte[16];
            prand.CopyTo(block, 13);
            var hash = aes.EncryptEcb(block, PaddingMode.None).Skip(13).ToArray();
            return new DeviceAddress(prand.Concat(hash).ToArray());
        }
    }
}
