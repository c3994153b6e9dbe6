using System;

namespace PRINOZO.FCP.Programmers.Connection;

/// <summary>
/// A BLE device connection with security, connection parameters and device identity.
/// </summary>
public interface IExtendedBleDeviceConnection : IBleSecurityManagerDeviceConnection, IBleConnectionParametersDeviceConnection, IDisposable
{
}
