/*
 * Snapshot of six device status flags and three connection ids, with value equality, ordering and
 * hashing that each use all nine members in the same order. Equals, the object overload and both
 * operators all route to CompareTo, so equal statuses compare as zero and share a hash.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public class DeviceStatus : IEquatable<DeviceStatus>, IComparable<DeviceStatus>
    {
        public bool IsInitializationComplete { get; }
        public bool IsInProgrammingMode { get; }
        public bool NonVolatileMemoryWriteErrorOccured { get; }
        public bool HasExceptionOccurred { get; }
        public bool WasForceReinitSetByWirelessHost { get; }
        public bool WasForceExitProgrammingModeSetByWirelessHost { get; }
        public ConnectionId ConnectionId { get; }
        public ConnectionId ProgrammingModeConnectionId { get; }
        public ConnectionId LastProgrammingModeConnectionId { get; }
        
        /// <summary>
        /// The connectionId, grantedProgrammingMode and lastConnectionId arguments fill
        /// ConnectionId, ProgrammingModeConnectionId and LastProgrammingModeConnectionId in that
        /// order, so callers must pass them in this order.
        /// </summary>
        public DeviceStatus(bool isInitializationComplete, bool isInProgrammingMode, bool nonVolatileMemoryWriteErrorOccured, bool exceptionOccurred, bool forceReinitSetByWirelessHost, bool forceExitSetByWirelessHost, ConnectionId connectionId, ConnectionId grantedProgrammingMode, ConnectionId lastConnectionId)
        {
            IsInitializationComplete = isInitializationComplete;
            IsInProgrammingMode = isInProgrammingMode;
            NonVolatileMemoryWriteErrorOccured = nonVolatileMemoryWriteErrorOccured;
            HasExceptionOccurred = exceptionOccurred;
            WasForceReinitSetByWirelessHost = forceReinitSetByWirelessHost;
            WasForceExitProgrammingModeSetByWirelessHost = forceExitSetByWirelessHost;
            ProgrammingModeConnectionId = grantedProgrammingMode;
            ConnectionId = connectionId;
            LastProgrammingModeConnectionId = lastConnectionId;
        }

        public bool Equals(DeviceStatus other)
        {
            // The null check comes first because CompareTo reads the other instance's members and
            // would throw on null.
            if (other == null) { return false; }
            return CompareTo(other) == 0;
        }
        
        /// <summary>
        /// Compares the six flags first, where false sorts before true, then the three connection
        /// ids, and returns the first nonzero result; the argument must not be null.
        /// </summary>
        public int CompareTo(DeviceStatus other)
        {
            var retVal = IsInitializationComplete.CompareTo(other.IsInitializationComplete);
            if (retVal != 0) { return retVal; }
            retVal = IsInProgrammingMode.CompareTo(other.IsInProgrammingMode);
            if (retVal != 0) { return retVal; }
            retVal = NonVolatileMemoryWriteErrorOccured.CompareTo(other.NonVolatileMemoryWriteErrorOccured);
            if (retVal != 0) { return retVal; }
            retVal = HasExceptionOccurred.CompareTo(other.HasExceptionOccurred);
            if (retVal != 0) { return retVal; }
            retVal = WasForceReinitSetByWirelessHost.CompareTo(other.WasForceReinitSetByWirelessHost);
            if (retVal != 0) { return retVal; }
            retVal = WasForceExitProgrammingModeSetByWirelessHost.CompareTo(other.WasForceExitProgrammingModeSetByWirelessHost);
            if (retVal != 0) { return retVal; }
            
            retVal = ConnectionId.CompareTo(other.ConnectionId);
            if (retVal != 0) { return retVal; }            
            retVal = ProgrammingModeConnectionId.CompareTo(other.ProgrammingModeConnectionId);
            if (retVal != 0) { return retVal; }
            return LastProgrammingModeConnectionId.CompareTo(other.LastProgrammingModeConnectionId);
        }
        
        public override bool Equals(object obj)
        {
            // The pattern match rejects null and other types before the typed Equals runs.
            return obj is DeviceStatus status && Equals(status);
        }

        public static bool operator ==(DeviceStatus left, DeviceStatus right)
        {
            // If left is null, the result is whether right is null too: both null gives true, only
            // left null gives false; otherwise Equals handles a null right by returning false.
            return left?.Equals(right) ?? right is null;
        }

        public static bool operator !=(DeviceStatus left, DeviceStatus right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Seeded multiply-by-397 and XOR over the same nine members, wrapping on overflow
                // under unchecked, so statuses that compare equal always hash alike.
                var hashCode = 1073676287;
                hashCode = (hashCode * 397) ^ IsInitializationComplete.GetHashCode();
                hashCode = (hashCode * 397) ^ IsInProgrammingMode.GetHashCode();
                hashCode = (hashCode * 397) ^ NonVolatileMemoryWriteErrorOccured.GetHashCode();
                hashCode = (hashCode * 397) ^ HasExceptionOccurred.GetHashCode();
                hashCode = (hashCode * 397) ^ WasForceReinitSetByWirelessHost.GetHashCode();
                hashCode = (hashCode * 397) ^ WasForceExitProgrammingModeSetByWirelessHost.GetHashCode();
                hashCode = (hashCode * 397) ^ ConnectionId.GetHashCode();
                hashCode = (hashCode * 397) ^ ProgrammingModeConnectionId.GetHashCode();
                hashCode = (hashCode * 397) ^ LastProgrammingModeConnectionId.GetHashCode();
                return hashCode;
            }
        }
    }
}
