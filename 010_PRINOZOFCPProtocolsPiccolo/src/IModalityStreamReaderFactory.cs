using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// A factory to produce the IModalityStreamReader
  /// </summary>
  public interface IModalityStreamReaderFactory
  {
    /// <summary>
    /// Gets the IModalityStreamReader if the modality is capable
    /// </summary>
    /// <param name="modalityIdentifier">The modality that the reader should read from</param>
    /// <returns>An object of type IModalityStreamReader</returns>
    Task<IModalityStreamReader> GetModalityStreamReaderAsync(OperableModalityIdentifiers modalityIdentifier);

    /// <summary>
    /// Gets the IModalityStreamReader using the already queried GetAllCapabilityIdentifiersV2 value
    /// </summary>
    /// <param name="modalityIdentifier">The modality that the reader should read from</param>
    /// <param name="supportedModalitiesCapabilities">The already queried supported modalities capabilities</param>
    /// <returns>An object of type IModalityStreamReader</returns>
    IModalityStreamReader GetModalityStreamReader(OperableModalityIdentifiers modalityIdentifier, ISet<int> supportedModalitiesCapabilities);
  }
}
