using System;
using System.Diagnostics.CodeAnalysis;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Provides information about the device that has been identified as a result of the SMP messages sent to the device.
    /// </summary>
    public class DeviceIdentifiedEventArgs : EventArgs, IHasBleDeviceIdentity
    {
        /// <summary>
        /// Identity of the device
        /// </summary>
        public IBleDeviceIdentity DeviceIdentity { get; }

        /// <summary>
        /// Indicates whether or not a bond currently exists with the device. Based on the long term key of the peripheral bond keys being non-null.
        /// </summary>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Null is valid")]
        public bool BondExists => this.DeviceIdentity?.PeripheralBondKeys?.LongTermKey != null;

        /// <summary>
        /// Indicates whether or not the device identity address is set.
        /// </summary>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Null is valid")]
        public bool IsIdentified => this.DeviceIdentity?.IdentityAddress != null;

        /// <summary>
        /// Creates a new <see cref="DeviceIdentifiedEventArgs"/>.
        /// </summary>
        public DeviceIdentifiedEventArgs(IBleDeviceIdentity deviceIdentity)
        {
            // The argument is not null-checked; BondExists and IsIdentified use null-conditional
            // access and report false for a null identity.
            this.DeviceIdentity = deviceIdentity;
        }
    }
}
