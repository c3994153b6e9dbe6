/*
 * Opens a wired device connection for one Side and exposes a serial number.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.Connection;

public interface ICanOpenWiredDeviceConnection : IHasSerialNumber
{
    IWiredDeviceConnection OpenDeviceConnection(Side side);
}
