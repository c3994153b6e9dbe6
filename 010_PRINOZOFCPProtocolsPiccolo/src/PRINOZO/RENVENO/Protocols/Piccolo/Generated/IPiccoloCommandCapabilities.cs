/*
 * Groups the protocol's capability sets into eighteen read-only properties, one per service or
 * subsystem, each an ISet<Int32>. The element type matches the ISet<int> returned by capability
 * commands such as IRfGetCapabilitiesV1Command, and Contains tells whether a given integer is in a
 * set.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IPiccoloCommandCapabilities
    {
        ISet<Int32> SupervisorCapabilities { get; }
        ISet<Int32> RealTimeCapabilities { get; }
        ISet<Int32> AfsCapabilities { get; }
        ISet<Int32> DeviceCapabilities { get; }
        ISet<Int32> AudioCapabilities { get; }
        ISet<Int32> DebugCapabilities { get; }
        ISet<Int32> DeviceFirmwareUpdateCapabilities { get; }
        ISet<Int32> EmergencyManagementCapabilities { get; }
        ISet<Int32> EventNotificationCapabilities { get; }
        ISet<Int32> InertialMeasurementUnitCapabilities { get; }
        ISet<Int32> MultimodalCapabilities { get; }
        ISet<Int32> NfmiCapabilities { get; }
        ISet<Int32> RfCapabilities { get; }
        ISet<Int32> ReceiverCapabilities { get; }
        ISet<Int32> SmartRemindersCapabilities { get; }
        ISet<Int32> SystemCapabilities { get; }
        ISet<Int32> UserInterfaceCapabilities { get; }
        ISet<Int32> LpiCapabilities { get; }
    }
}
