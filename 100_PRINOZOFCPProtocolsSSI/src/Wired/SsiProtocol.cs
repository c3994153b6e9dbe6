namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using System;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Protocols.Commands;
    using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

    /// <summary>
    /// An abstract base class for common SSI Protocol definitions.
    /// </summary>
    public abstract class SsiProtocol : Protocol
    {
        /// <summary>
        /// Tries to enable AutoExecute.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="statusBuffer">The status buffer.</param>
        /// <param name="execStatusToggle">The exec status toggle.</param>
        /// <param name="refreshStatusCommand">The refresh status command.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A Boolean value that indicates if AutoExecute was enabled.</returns>
        protected static bool TryEnableAutoExecute(
            IDeviceExchangeConnection connection, IStatusBuffer statusBuffer, IAutoExecuteEnabledStatusToggle execStatusToggle,
            IRefreshStatusCommand refreshStatusCommand, ICategorizedLogger logger)
        {
            // Dependencies are resolved across the passed objects first, so the toggle and refresh
            // command have their collaborators before they are used.
            DependencyResolver.Resolve(new object[] { connection, statusBuffer, execStatusToggle, refreshStatusCommand, logger }, null, null, null, logger);
            // The call blocks until the toggle request completes.
            execStatusToggle.SetAutoExecuteEnabledAsync(true).AwaitSynchronously();
            // Status is refreshed after the toggle, so IsAutoExecuteEnabled reflects what the
            // device reports and not only what was requested.
            refreshStatusCommand.RefreshStatus();
            return execStatusToggle.IsAutoExecuteEnabled;
        }

        /// <summary>
        /// Disables the radio if the commands provide a radio toggle.
        /// </summary>
        /// <param name="commands">Processors protocol commmands.</param>        
        protected virtual void DisableRadioIfAvailable(DependencyResolvingContainer commands)
        {
            var radioEnabled = commands.GetComponent<IRadioEnabledStatusToggle>();
            // Containers without a radio toggle are skipped silently instead of treated as an
            // error.
            if(radioEnabled == null)
            {
                return;
            }
                       
            radioEnabled.SetRadioEnabledAsync(false).AwaitSynchronously();
        }

        /// <summary>
        /// Validates the application identifier.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <exception cref="System.InvalidOperationException">Thrown when application ID is not compatible with this protocol.</exception>
        protected void ValidateApplicationId(int applicationId)
        {
            // Throws when the protocol does not accept the ID, and the message includes the ID
            // that failed.
            if(!this.IsProtocolApplicableToApplicationId(applicationId))
            {
                throw new InvalidOperationException("This class is incompatible with the specified firmware application ID: " + applicationId);
            }
        }
    }
}
