using System;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Server
{
    /// <summary>
    /// Creates the server end of a named stream for one proxied device; the action waits until the client has connected.
    /// </summary>
    public delegate (string StreamName, Stream Stream, Action WaitForConnection) CreateStreamCallback(string parentProcessId, string name, bool forEvents);
}
