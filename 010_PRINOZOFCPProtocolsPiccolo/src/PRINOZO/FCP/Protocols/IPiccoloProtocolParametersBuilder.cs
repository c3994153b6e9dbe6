using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// Defines the methods required to build protocol parameters
  /// </summary>
  public interface IPiccoloProtocolParametersBuilder
  {
    /// <summary>
    /// Configures the builder for the HA application ID protocol application
    /// </summary>
    /// <param name="applicationId">The application ID</param>
    IPiccoloProtocolParametersBuilder WithApplicationId(int applicationId);

    /// <summary>
    /// Configures the builder for the supplied piccolo protocol version
    /// </summary>
    /// <param name="protocolVersion"></param>
    /// <returns></returns>
    IPiccoloProtocolParametersBuilder WithPiccoloProtocolVersion(System.Version protocolVersion);

    /// <summary>
    /// Creates the Piccolo protocol
    /// </summary>
    /// <returns>The constructed piccolo protocol</returns>
    Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IIdentifyCommandFactory identifyCommandFactory = null);
  }
}
