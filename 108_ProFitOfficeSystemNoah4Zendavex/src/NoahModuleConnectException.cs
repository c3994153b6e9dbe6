using System;
using SharedLib.Models;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
    /// <summary>
    /// Thrown when Noah refuses the module's connection; <see cref="Result"/> tells why.
    /// </summary>
    public class NoahModuleConnectException : Exception
    {
        public NoahModuleConnectException(ConnectRes result)
            : base($"Connecting to Noah failed: {result}")
        {
            Result = result;
        }

        public ConnectRes Result { get; }
    }
}
