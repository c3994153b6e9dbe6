/*
 * Builds and opens SpeedportProgrammerConnection instances, so callers only receive a connection
 * whose login succeeded. The first overload picks the SDK objects itself, from the out-of-process
 * proxy or the in-process singleton, and logs the serial number after opening. The second takes
 * caller-supplied SDK objects and an optional connection map and skips that logging. Both dispose
 * the connection and rethrow if opening fails.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.NetProxyInterface.Client;
using PRINOZO.Common.NetProxyInterface.Speedport.Client;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.SpeedPort
{
    public partial class SpeedportProgrammerConnection
    {
        public static async Task<SpeedportProgrammerConnection> CreateAsync(string devicePath, PRINOZO.Common.Logging.ICategorizedLogger logger, PRINOZO.Common.ComponentFramework.Data.ICommonDataPath commonDataPath)
        {
            ProgrammerSDK.Speedport.Interfaces.ISpeedPortProgrammer programmer;
            ProgrammerSDK.Speedport.Interfaces.II2CProtocol protocol;

            // In separate-process mode the proxy supplies both objects, and this call blocks the
            // current thread until the proxy is available.
            if (ProgrammerHostSettings.Host32BitDependenciesInSeparateProcess)
            {
                ISpeedportProxy speedport = DotNetProxyClient.Instance.GetSpeedportAsync().AwaitSynchronously();
                programmer = speedport.Programmer;
                protocol = speedport.I2CProtocol;
            }
            else
            {
                // In-process, the single SDK instance serves as both the programmer and the I2C
                // protocol.
                programmer = ProgrammerSDK.Speedport.SpeedPortProgrammer.Instance;
                protocol = ProgrammerSDK.Speedport.SpeedPortProgrammer.Instance;
            }

            var connection = new SpeedportProgrammerConnection(devicePath, logger, commonDataPath, programmer, protocol, null);
            try
            {
                await connection.OpenAsync().ConfigureAwait(false);
                // Kept inside the try, so a failure while logging the serial number also disposes
                // the connection.
                connection.LogSerialNumber(logger);
            }
            catch
            {
                // Dispose logs out if the connection reached the open state. The bare throw keeps
                // the original stack trace.
                connection.Dispose();
                throw;
            }

            return connection;
        }

        public static async Task<SpeedportProgrammerConnection> CreateAsync(string devicePath, PRINOZO.Common.Logging.ICategorizedLogger logger, PRINOZO.Common.ComponentFramework.Data.ICommonDataPath commonDataPath, ProgrammerSDK.Speedport.Interfaces.ISpeedPortProgrammer programmer, ProgrammerSDK.Speedport.Interfaces.II2CProtocol protocol, Connection.IInternalWiredProgrammerConnectionMap connectionMapOverride = null)
        {
            // A null override makes the constructor build its own WiredProgrammerConnectionMap
            // around the connection.
            var connection = new SpeedportProgrammerConnection(devicePath, logger, commonDataPath, programmer, protocol, connectionMapOverride);
            try
            {
                await connection.OpenAsync().ConfigureAwait(false);
            }
            catch
            {
                connection.Dispose();
                throw;
            }

            return connection;
        }
    }
}
