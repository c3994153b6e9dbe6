/*
 * Holds a firmware upgrade status (three progress flags, a state and an error code) as a readonly
 * value with equality and hashing over all five fields. The extension class converts it to the
 * generated status response type, either by encoding the fields and parsing them back, or by
 * checking a generated response field by field.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    /// Declared readonly, so no member can change a field after construction.
    /// </summary>
    public readonly struct DeviceFirmwareUpgradeStatus : IEquatable<DeviceFirmwareUpgradeStatus>
    {
        public bool SubsystemReady { get; }
        public bool OperationRequestInProgress { get; }
        public bool ParcelWriteInProgress { get; }
        public DfuStatesV1 State { get; }
        public DfuErrors ErrorCode { get; }

        public DeviceFirmwareUpgradeStatus(bool subSystemReady,
                                           bool requestInProgress,
                                           bool parcelWriteInProgress,
                                           DfuStatesV1 state,
                                           DfuErrors errorCode)
        {
            SubsystemReady = subSystemReady;
            OperationRequestInProgress = requestInProgress;
            ParcelWriteInProgress = parcelWriteInProgress;
            State = state;
            ErrorCode = errorCode;
        }

        public override bool Equals(object obj)
        {
            if(obj is DeviceFirmwareUpgradeStatus)
            {
                var other = (DeviceFirmwareUpgradeStatus) obj;
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = 1073676287;
                // Fields are folded in a different order from the constructor's; only a fixed
                // order matters, since equality compares the same five fields.
                hashCode = (hashCode * 397) ^ ErrorCode.GetHashCode();
                hashCode = (hashCode * 397) ^ ParcelWriteInProgress.GetHashCode();
                hashCode = (hashCode * 397) ^ State.GetHashCode();
                hashCode = (hashCode * 397) ^ SubsystemReady.GetHashCode();
                hashCode = (hashCode * 397) ^ OperationRequestInProgress.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Compares all five fields; the same set feeds GetHashCode, so equal statuses hash alike.
        /// </summary>
        public bool Equals(DeviceFirmwareUpgradeStatus other)
        {
            return other.ErrorCode == ErrorCode
                   && other.ParcelWriteInProgress == ParcelWriteInProgress
                   && other.State == State
                   && other.SubsystemReady == SubsystemReady
                   && other.OperationRequestInProgress == OperationRequestInProgress;
        }

        public override string ToString() => string.Format("Subsystem Ready: {0}, Parcel Write In Progress: {1}, Request In Progress: {2}, State: {3}, Error Code: {4}",
                                                           SubsystemReady, ParcelWriteInProgress, OperationRequestInProgress, State, ErrorCode);

        public static bool operator ==(DeviceFirmwareUpgradeStatus left, DeviceFirmwareUpgradeStatus right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(DeviceFirmwareUpgradeStatus left, DeviceFirmwareUpgradeStatus right)
        {
            return !(left == right);
        }
    }

    public static class DeviceFirmwareUpgradeStatusExtensions
    {
        /// <summary>
        /// Round-trips through the generated encoder and decoder, so the result carries whatever
        /// the generated format keeps of each field; the decoder's leftover bytes are discarded.
        /// </summary>
        public static IDfuGetStatusV1aResponse ToGeneratedResponse(this DeviceFirmwareUpgradeStatus status)
        {
            var responseBytes = DfuGetStatusV1aResponse.ToBytes(status.SubsystemReady, status.OperationRequestInProgress, status.ParcelWriteInProgress, status.State, status.ErrorCode).AsArray();
            return new DfuGetStatusV1aResponse(new ArraySegment<byte>(responseBytes), out _);
        }

        /// <summary>
        /// Maps names across the two types: ErrorCode to Error, SubsystemReady to Ready and
        /// OperationRequestInProgress to RequestInProgress, while State and ParcelWriteInProgress
        /// match by name. Any other response property is ignored.
        /// </summary>
        public static bool IsEqualToGeneratedResponse(this DeviceFirmwareUpgradeStatus status, IDfuGetStatusV1aResponse response)
        {
            return status.State == response.State
                   && status.ErrorCode == response.Error
                   && status.SubsystemReady == response.Ready
                   && status.ParcelWriteInProgress == response.ParcelWriteInProgress
                   && status.OperationRequestInProgress == response.RequestInProgress;
        }
    }
}
