/*
 * Pairs a battery voltage in millivolts with the remaining capacity percentage as an immutable
 * value that compares and hashes by both numbers.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public struct SystemBatteryStatus : IEquatable<SystemBatteryStatus>
    {
        public SystemBatteryStatus(int voltageInMillivolts, int remainingCapacityPercent)
        {
            Millivolts = voltageInMillivolts;
            PercentRemaining = remainingCapacityPercent;
        }

        public int Millivolts { get; }
        public int PercentRemaining { get; }

        /// <summary>
        /// Both numbers must match exactly; no tolerance is applied.
        /// </summary>
        public bool Equals(SystemBatteryStatus other)
        {
            return Millivolts == other.Millivolts && PercentRemaining == other.PercentRemaining;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SystemBatteryStatus))
            {
                return false;
            }

            return Equals((SystemBatteryStatus)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Seeded multiply-by-397 then XOR, once per field, wrapping under unchecked;
                // Millivolts is folded in before PercentRemaining, so swapped values generally
                // hash differently.
                return ((((1073676287 * 397) ^ Millivolts) * 397) ^ PercentRemaining);
            }
        }

        public static bool operator ==(SystemBatteryStatus left, SystemBatteryStatus right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SystemBatteryStatus left, SystemBatteryStatus right)
        {
            return !left.Equals(right);
        }
    }
}
