using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Exceptions;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Provides useful features for the <see cref="IDeviceConnection"/> interface.
    /// </summary>
    public static class DeviceConnectionExtensions
    {
        /// <summary>
        /// Utilizes the Zenrovio common identify service supported by all firmware modules
        /// to determine the device's application ID.
        /// </summary>
        /// <remarks>
        /// This member provides a busy-loop that continues until the ID is retrieved.
        /// </remarks>
        /// <param name="connection">the connection for which application ID will be determined.</param>
        /// <param name="logger">The logger to use, if any.</param>
        /// <param name="identifyCommandFactory">The factory that will create the identify command, if any.</param>
        /// <returns>The device application identifier.</returns>
        /// <exception cref="InvalidOperationException">Thrown when unable to create an identify command.</exception>
        /// <exception cref="ApplicationIdMissingProtocolException">Thrown when unable to acquire the application ID from the firmware.</exception>
        /// <exception cref="IOException">Occurs when the ID can't be retrieved, typically because bootlader is present.</exception>
        /// <exception cref="ArgumentNullException">Thrown when argument is null.</exception>
        public static async Task<int> IdentifyApplicationIdAsync(this IDeviceConnection connection,
            ICategorizedLogger logger = null, IIdentifyCommandFactory identifyCommandFactory = null)
        {
            // Create a default logger for the connection.
            logger = logger ?? Logger.Common().BindCategory(typeof(IDeviceConnection));
            // An injected factory replaces the common one entirely; it may return null, which is
            // reported below.
            var identifyCommand = identifyCommandFactory == null
                ? IdentifyCommandFactory.Common.CreateIdentifyCommandFor(connection, logger)
                : identifyCommandFactory.CreateIdentifyCommandFor(connection, logger);

            if (identifyCommand == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Unable to create Identify command for device connection {connection.GetType()}."));
            }

            try
            {
                return await identifyCommand.IdentifyApplicationIdAsync().ConfigureAwait(false);
            }
            catch (WiredDeviceI2CNackException)
            {
                // A NACK is rethrown unchanged so callers can tell an absent or unready device
                // from other identify failures.
                logger.Debug($"{connection.Side} can't be identified because isn't ready to communicate or there is no device connected to the programmer on this channel.");
                throw;
            }
            catch (Exception e)
            {
                logger.Error(FormattableString.Invariant($"Exception while doing SSI Identify: {e}."));
                // Every other failure is wrapped so callers see one exception type, with the
                // original kept as the inner exception.
                throw new ApplicationIdMissingProtocolException(FormattableString.Invariant($"Unable to determine ApplicationId with connection of {connection.GetType()}."),
                    connection.GetType(), null, e);
            }
        }
    }
}
