/*
 * Holds one BLE bond as flat columns: a patient, the programmer and device addresses in their
 * SQLite form, the device's identity resolving key, and its peripheral long-term key with EDIV and
 * RAND. The identity constructors validate and copy the keys. LE Secure Connections bonds carry no
 * EDIV or RAND, so they are stored with a -1 marker in EncryptedDiversifier and
 * EmptyRandomValueForSecureConnections in RandomValue. GetBleDeviceIdentity reverses this,
 * recognising the markers and turning them back into nulls.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace ProFit.Framework.Communications.BleBondManagement.Data.SQLite
{
    public class SQLiteBondDataRecord
    {
        private static readonly byte[] EmptyRandomValueForSecureConnections =
            Enumerable.Repeat((byte)0, 8).ToArray();

        /// <summary>
        /// -1 lies outside the 0 to 65535 range of the ushort EDIV returned by
        /// GetBleDeviceIdentity, so it cannot clash with a stored legacy value.
        /// </summary>
        private const int LeSecureConnectionEdivMagicNumber = -1;

        public long PatientID { get; set; }
        public long ProgrammerIdentityAddress { get; set; }
        public long IdentityAddress { get; set; }
        public byte[] IdentityResolvingKey { get; set; }
        public byte[] LongTermKey { get; set; }
        public int EncryptedDiversifier { get; set; }
        public byte[] RandomValue { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// Leaves every property at its default so a row can be filled through the setters;
        /// PatientID and SerialNumber are set only by the four-argument constructor.
        /// </summary>
        public SQLiteBondDataRecord() { }

        public SQLiteBondDataRecord(IBleDeviceIdentity programmerIdentity, IBleDeviceIdentity deviceIdentity)
        {
            programmerIdentity.ThrowIfNull(nameof(programmerIdentity));
            programmerIdentity.IdentityAddress.ThrowIfHasNoValue(nameof(programmerIdentity.IdentityAddress));
            deviceIdentity.ThrowIfNull(nameof(deviceIdentity));
            deviceIdentity.IdentityAddress.ThrowIfHasNoValue(nameof(deviceIdentity.IdentityAddress));
            deviceIdentity.IdentityResolvingKey.ThrowIfNull(nameof(deviceIdentity.IdentityResolvingKey));
            deviceIdentity.PeripheralBondKeys.LongTermKey.ThrowIfNull(
                "PeripheralBondKeys.LongTermKey");
            // Rejects a key set where exactly one of RAND and EDIV is present: the comparison is
            // true when RandomValue is null but EDIV has a value, or the reverse.
            if (deviceIdentity.PeripheralBondKeys.LongTermKey != null &&
                deviceIdentity.PeripheralBondKeys.RandomValue == null != !deviceIdentity.PeripheralBondKeys.EncryptedDiversifier.HasValue)
            {
                throw new ArgumentException(
                    $"EDIV and RAND both must be null or non-null; invalid identity provided for {deviceIdentity.IdentityAddress}",
                    nameof(deviceIdentity));
            }

            this.ProgrammerIdentityAddress = programmerIdentity.IdentityAddress.Value.ToSQLiteIdentityAddress();
            this.IdentityAddress = deviceIdentity.IdentityAddress.Value.ToSQLiteIdentityAddress();
            // Keys are copied with ToArray, so the record holds its own arrays rather than those
            // of the identity passed in.
            this.IdentityResolvingKey = deviceIdentity.IdentityResolvingKey?.ToArray();

            var isLeSecureConnection = deviceIdentity.PeripheralBondKeys.IsLESecureConnection;
            this.LongTermKey = deviceIdentity.PeripheralBondKeys.LongTermKey.ToArray();
            // For secure-connection bonds any EDIV and RAND on the identity are ignored and
            // replaced by the markers.
            this.EncryptedDiversifier = isLeSecureConnection
                ? LeSecureConnectionEdivMagicNumber
                : deviceIdentity.PeripheralBondKeys.EncryptedDiversifier.Value;
            this.RandomValue = isLeSecureConnection
                ? EmptyRandomValueForSecureConnections
                : deviceIdentity.PeripheralBondKeys.RandomValue.ToArray();
        }

        public SQLiteBondDataRecord(
                long patientID,
                IBleDeviceIdentity programmerIdentity,
                IBleDeviceIdentity deviceIdentity,
                string serialNumber)
            : this(programmerIdentity, deviceIdentity)
        {
            // The identity checks in the chained constructor run before this check on
            // serialNumber.
            if (serialNumber == null)
            {
                throw new ArgumentNullException(nameof(serialNumber));
            }

            this.PatientID = patientID;
            this.SerialNumber = serialNumber;
        }

        public IBleDeviceIdentity GetBleDeviceIdentity()
        {
            var randomValue = this.RandomValue;
            var encryptedDiversifier = this.EncryptedDiversifier;
            // A bond counts as secure when EDIV holds the -1 marker, or when EDIV is 0 and RAND is
            // missing or equals the marker array; EDIV 0 with RAND null is secure, while EDIV 0
            // with any other RAND stays a legacy bond.
            var isLeSecureConnection =
                encryptedDiversifier == LeSecureConnectionEdivMagicNumber ||
                encryptedDiversifier == 0 && (randomValue?.SequenceEqual(EmptyRandomValueForSecureConnections) ?? true);
            // For legacy bonds the stored int converts back to the same ushort, so 513 stays 513;
            // for the -1 marker the cast result is discarded just below.
            ushort? ediv = (ushort)encryptedDiversifier;
            if (isLeSecureConnection)
            {
                ediv = null;
                randomValue = null;
            }

            return new BleDeviceIdentity(
                this.IdentityAddress.ToDeviceAddress(),
                new IdentityResolvingKeyCollection(this.IdentityResolvingKey),
                new BleDeviceBondKeys(
                    null,
                    this.LongTermKey,
                    ediv,
                    randomValue,
                    isLeSecureConnection));
        }
    }
}
