using System;

namespace PRINOZO.FCP.Programmers.Connection;

/// <summary>
/// Keeps the one open connection per side of a wired programmer.
/// </summary>
public interface IInternalWiredProgrammerConnectionMap : ICanOpenWiredDeviceConnection, IRemoveFromWiredProgrammerConnectionMap, IDisposable
{
}
