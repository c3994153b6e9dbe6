using System;
using System.Diagnostics;
using System.Reflection;

namespace Telriria.Programmer.Core
{
    /// <summary>
    /// Application wide constants.
    /// </summary>
    internal class Constants
    {
        public Constants()
        {
        }

        static readonly Lazy<string> LazyCoreVersion = new Lazy<string>(() =>
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return fileVersionInfo.FileVersion;
        });

        /// <summary>
        /// Read once at type initialisation from the executing assembly's file version.
        /// </summary>
        public static string CoreVersion = LazyCoreVersion.Value;
        public static TimeSpan ICEServersReceptionDelay = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Together with the five-second ICE delay this totals sixty seconds.
        /// </summary>
        public static TimeSpan RemotePeerJoinDelay = TimeSpan.FromSeconds(60) - ICEServersReceptionDelay;
        /// <summary>
        /// Socket Timeout in seconds
        /// </summary>
        public static TimeSpan SocketTimeout { get; private set; } = TimeSpan.FromSeconds(20); // default value
        public static TimeSpan RPCDeadlineCheckTimeout { get; private set; } = TimeSpan.FromMilliseconds(250);
        public static TimeSpan RPCResponseDeadlineTimeoutRemoteTransport { get; private set; } = TimeSpan.FromSeconds(50);
        public static TimeSpan RPCResponseDeadlineTimeoutLocalTransport { get; internal set; } = TimeSpan.FromSeconds(10);
        public static bool SocketReconnectionAllowed { get; private set; } = true;
        public static bool PrintInternalStatistics = false;
        /// <summary>
        /// In milliseconds, unlike the TimeSpan settings.
        /// </summary>
        public static int SocketMaximumEmitDuration = 2000; //2s to send a new message or fail
        public static int CallExtabilishTimeoutMs = 3000;
        public static TimeSpan StatisticsSendDelay = TimeSpan.FromSeconds(30);
    }

    /// <summary>
    /// Telriria programmer wide constants.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Library Version - string (GitVersioning)
        /// </summary>
		public static readonly string TelririaProgrammerVersion = Constants.CoreVersion;
        /// <summary>
        /// Maximum number of concurrent BLE connections.
        /// </summary>
        public static readonly int MaximumNumberOfConcurrentBLEConnections = 5;
    }
}
