/*
 * Identifies the live device by a settable programmable device plus a read-only address and serial
 * number.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;

namespace ProFit.Framework.Communications.Interfaces;

public interface ILiveDeviceIdentity
{
    IProgrammableDevice ProgrammableDevice { get; set; }

    DeviceAddress DeviceConnectionAddress { get; }

    string SerialNumber { get; }
}
