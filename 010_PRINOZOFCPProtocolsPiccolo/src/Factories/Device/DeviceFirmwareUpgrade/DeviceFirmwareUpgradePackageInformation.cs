/*
 * Identifies a firmware upgrade package by sequence number and package identifier, with an
 * optional control parcel count, and compares, hashes and prints values using all three.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade
{
    public struct DeviceFirmwareUpgradePackageInformation : IEquatable<DeviceFirmwareUpgradePackageInformation>
    {
        public int SequenceNumber { get; }
        public int PackageIdentifier { get; }
        /// <summary>
        /// Null when the count was not supplied; a null and any number compare unequal, and two
        /// nulls compare equal.
        /// </summary>
        public int? ControlParcelCount { get; }

        public DeviceFirmwareUpgradePackageInformation(int sequenceNumber, int packageIdentifier, int? controlParcelCount = null)
        {
            SequenceNumber = sequenceNumber;
            PackageIdentifier = packageIdentifier;
            ControlParcelCount = controlParcelCount;
        }

        public override bool Equals(object obj)
        {
            if(obj is DeviceFirmwareUpgradePackageInformation)
            {
                var other = (DeviceFirmwareUpgradePackageInformation) obj;
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 1073676287;
                hashCode = (hashCode * 397) ^ SequenceNumber.GetHashCode();
                hashCode = (hashCode * 397) ^ PackageIdentifier.GetHashCode();
                // A missing count hashes as 0, the same as a count of 0, so those two hash alike
                // but still compare unequal.
                hashCode = (hashCode * 397) ^ ControlParcelCount.GetHashCode();
                return hashCode;
            }
        }

        public bool Equals(DeviceFirmwareUpgradePackageInformation other)
        {
            return other.PackageIdentifier == PackageIdentifier
                && other.SequenceNumber == SequenceNumber
                && other.ControlParcelCount == ControlParcelCount;
        }

        public static bool operator ==(DeviceFirmwareUpgradePackageInformation left, DeviceFirmwareUpgradePackageInformation right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(DeviceFirmwareUpgradePackageInformation left, DeviceFirmwareUpgradePackageInformation right)
        {
            return !(left == right);
        }

        /// <summary>
        /// A null count prints as nothing after its label; for example package 7, sequence 2 and no
        /// count give "Package Identifier: 7, Sequence Number: 2, Control Parcel Count: ".
        /// </summary>
        public override string ToString() => string.Format("Package Identifier: {0}, Sequence Number: {1}, Control Parcel Count: {2}",
                                                           PackageIdentifier, SequenceNumber, ControlParcelCount);
    }
}
