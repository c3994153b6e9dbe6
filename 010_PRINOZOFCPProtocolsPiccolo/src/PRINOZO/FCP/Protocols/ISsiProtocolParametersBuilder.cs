using PRINOZO.Common.Serialization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// Defines the methods required to build Ssi protocol parameters
  /// </summary>
  public interface ISsiProtocolParametersBuilder
  {
    /// <summary>
    /// Configures the builder for the HA application ID protocol application
    /// </summary>
    /// <param name="applicationId">The application ID</param>
	ISsiProtocolParametersBuilder WithApplicationId(int applicationId);

    /// <summary>
    /// Configures the builder for the Ssi protocol implementation
    /// </summary>
    /// <param name="assemblyDirectoryOverride">The directory containing the Ssi protocol</param>
	ISsiProtocolParametersBuilder WithAssemblyDirectoryOverride(string assemblyDirectoryOverride);

    /// <summary>
    /// Configures the builder for the IDirectoryService to be used
    /// </summary>
    /// <param name="directoryService">The IDirectory service to use</param>
    /// <returns>The builder</returns>
	ISsiProtocolParametersBuilder WithDirectoryService(IDirectoryService directoryService);

    /// <summary>
    /// Configures the builder for all the Ssi protocol types to be searched
    /// </summary>
    /// <param name="availableSsiProtocols">Custom Ssi protocol types to be searched when dynamic loading</param>
    ISsiProtocolParametersBuilder WithAvailableSsiProtocols(HashSet<System.Type> availableSsiProtocols);

    /// <summary>
    /// Creates the Ssi protocol
    /// </summary>
    /// <returns>The constructed Ssi protocol</returns>
    Task<IProtocol> CreateProtocolAsync(IIdentifyCommandFactory identifyCommandFactory = null);
  }
}
