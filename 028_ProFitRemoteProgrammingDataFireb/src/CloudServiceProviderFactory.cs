using PRINOZO.Common.Logging;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Data.Interfaces;
using System;

namespace ProFit.RemoteProgramming.Data.Firebase
{
    /// <summary>
    /// This class creates a cloud service provider for a programming device. It is implemented to make it easier to
    /// instantiate a cloud service provider that can be swapped out to suit different cloud providers.
    /// </summary>
    public class CloudServiceProviderFactory : ICloudServiceProviderFactory
    {
        private readonly ICategorizedLogger _logger;
        private readonly DatabaseEnvironment _databaseEnvironment;

        /// <summary>
        /// The <c>CloudServiceProviderFactory</c> constructor.
        /// </summary>
        public CloudServiceProviderFactory(DatabaseEnvironment databaseEnvironment)
        {
            // The logger is bound to this factory's category and is handed on to every provider it
            // creates.
            _logger = Logger.Common().BindCategory(this);
            _databaseEnvironment = databaseEnvironment;
        }

        /// <summary>
        /// Creates the cloud service provider.
        /// </summary>
        /// <returns>Returns an instantiation of the <c>ICloudServiceProvider</c> interface.</returns>
        public ICloudServiceProvider CreateServiceProvider()
        {
            // The environment is formatted with the invariant culture so the log line reads the
            // same on every machine locale.
            _logger.Info($"{FormattableString.Invariant($"INITIALIZING SERVICE PROVIDER - {_databaseEnvironment}")}");
            // Each call builds a new provider; the factory holds only the environment and the
            // logger, so one factory can serve repeated creation.
            return new CloudServiceProvider(_databaseEnvironment, _logger);
        }
    }
}
