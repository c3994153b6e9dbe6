using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    /// <summary>
    /// Defines Firmware update package transfer status on the target device
    /// </summary>
    public readonly struct DeviceFirmwareUpdateImageTransferStatus : IEquatable<DeviceFirmwareUpdateImageTransferStatus>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFirmwareUpdateImageTransferStatus"/> struct.
        /// </summary>
        /// <param name="firmwareUpdatePackageId">The firmware update package identifier.</param>
        /// <param name="requestInProgress">Indicates is DFU Request is in progress.</param>
        /// <param name="totalApplicationParcels">The total application parcels.</param>
        /// <param name="completedApplicationParcels">The completed application parcels.</param>
        /// <param name="completedScriptParcels">The completed script parcels</param>
        /// <param name="totalScriptParcels">The total script parcels.</param>
        /// <param name="updateState">State of the current update process from the candidate.</param>
        /// <param name="agentErrorCode">The agent error code.</param>
        public DeviceFirmwareUpdateImageTransferStatus(
            int firmwareUpdatePackageId,
            bool requestInProgress,
            int? totalApplicationParcels,
            int? completedApplicationParcels,
            int? completedScriptParcels,
            int? totalScriptParcels,
            DfuStatesV1 updateState,
            DfuErrors agentErrorCode)
        {
            // Parameters arrive in a different order from the properties: completed script parcels
            // comes before total script parcels, unlike the application pair. Callers passing
            // positional arguments must follow the signature, not the property order.
            FirmwareUpdatePackageId = firmwareUpdatePackageId;
            // The parcel counts are nullable, so a status can carry the package id, state and
            // error code before any parcel totals are known.
            TotalApplicationPackageParcels = totalApplicationParcels;
            CompletedApplicationParcels = completedApplicationParcels;
            UpdateState = updateState;
            CompletedScriptParcels = completedScriptParcels;
            TotalScriptParcels = totalScriptParcels;
            DfuAgentErrorCode = agentErrorCode;
            DfuRequestInProgress = requestInProgress;
        }

        /// <summary>
        /// Gets the firmware update package identifier.
        /// </summary>
        /// <value>The firmware update package identifier.</value>
        public int FirmwareUpdatePackageId { get; }

        /// <summary>
        /// Gets the total application parcels.
        /// </summary>
        public int? TotalApplicationPackageParcels { get; }

        /// <summary>
        /// Gets the completed application parcels.
        /// </summary>
        public int? CompletedApplicationParcels { get; }

        /// <summary>
        /// Gets the completed script parcels.
        /// </summary>
        public int? CompletedScriptParcels { get; }

        /// <summary>
        /// Gets the state of the update.
        /// </summary>
        public DfuStatesV1 UpdateState { get; }

        /// <summary>
        /// Gets a value indicating whether [device firmware update request in progress].
        /// </summary>
        /// <value>
        /// <c>true</c> if [device firmware update request in progress]; otherwise, <c>false</c>.
        /// </value>
        public bool DfuRequestInProgress { get; }

        /// <summary>
        /// Gets the total script parcels.
        /// </summary>
        /// <value>The total script parcels.</value>
        public int? TotalScriptParcels { get; }

        /// <summary>
        /// Gets the DFU agent error code.
        /// </summary>
        /// <value>The agent error code.</value>
        public DfuErrors DfuAgentErrorCode { get; }

        /// <summary>
        /// Returns true if value of <see cref="DeviceFirmwareUpdateImageTransferStatus"/> are equal to value of this instance. False otherwise.
        /// </summary>
        /// <param name="obj">The object which implements the <see cref="DeviceFirmwareUpdateImageTransferStatus"/>.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // A boxed instance of this struct matches here; null or any other type returns false
            // without throwing.
            if (obj is DeviceFirmwareUpdateImageTransferStatus other)
            {
                return Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Returns true if value of <see cref="DeviceFirmwareUpdateImageTransferStatus"/> are equal to value of this instance. False otherwise.
        /// </summary>
        /// <param name="other">The other <see cref="DeviceFirmwareUpdateImageTransferStatus"/> instance.</param>
        /// <returns></returns>
        public bool Equals(DeviceFirmwareUpdateImageTransferStatus other)
        {
            // Every field takes part, so two statuses for the same package differ as soon as any
            // parcel count, state, error code or in-progress flag changes. Comparison of nullable
            // counts is lifted: null equals null, and null never equals a number.
            return FirmwareUpdatePackageId == other.FirmwareUpdatePackageId
                && TotalApplicationPackageParcels == other.TotalApplicationPackageParcels
                && CompletedApplicationParcels == other.CompletedApplicationParcels
                && CompletedScriptParcels == other.CompletedScriptParcels
                && UpdateState == other.UpdateState
                && TotalScriptParcels == other.TotalScriptParcels
                && DfuAgentErrorCode == other.DfuAgentErrorCode
                && DfuRequestInProgress == other.DfuRequestInProgress;
        }

        /// <summary>
        /// Computes a hash for the <see cref="DeviceFirmwareUpdateImageTransferStatus"/> instance.
        /// </summary>
        /// <returns>Hash value.</returns>
        public override int GetHashCode()
        {
            // The multiply-and-add chain is meant to wrap on overflow; unchecked keeps it from
            // throwing even when the project enables checked arithmetic.
            unchecked
            {
                // Fields are mixed in a fixed order, so the hash depends on order as well as
                // value. This must stay in step with Equals: any field added to or removed from
                // one must be handled in the other.
                int hashCode = -1181015645;
                hashCode = hashCode * -1521134295 + FirmwareUpdatePackageId.GetHashCode();
                // A null count hashes to zero through Nullable GetHashCode, so null and 0 hash the
                // same here, though Equals keeps them apart.
                hashCode = hashCode * -1521134295 + TotalApplicationPackageParcels.GetHashCode();
                hashCode = hashCode * -1521134295 + CompletedApplicationParcels.GetHashCode();
                hashCode = hashCode * -1521134295 + CompletedScriptParcels.GetHashCode();
                hashCode = hashCode * -1521134295 + UpdateState.GetHashCode();
                hashCode = hashCode * -1521134295 + TotalScriptParcels.GetHashCode();
                hashCode = hashCode * -1521134295 + DfuAgentErrorCode.GetHashCode();
                hashCode = hashCode * -1521134295 + DfuRequestInProgress.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Returns true if the values of the two specified transfer statuses are equal.
        /// </summary>
        /// <param name="left">The left transfer status to check for equality.</param>
        /// <param name="right">The right transfer status to check for equality.</param>
        /// <returns></returns>
        public static bool operator ==(
            DeviceFirmwareUpdateImageTransferStatus left,
            DeviceFirmwareUpdateImageTransferStatus right) => left.Equals(right);

        /// <summary>
        /// Returns true if the values of the two specified transfer statuses are not equal.
        /// </summary>
        /// <param name="left">The left transfer status.</param>
        /// <param name="right">The right transfer status.</param>
        /// <returns></returns>
        public static bool operator !=(
            DeviceFirmwareUpdateImageTransferStatus left,
            DeviceFirmwareUpdateImageTransferStatus right) => !(left == right);
    }
}
