using System;
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// Interface for the FCP protocol
  /// </summary>
  public interface IProtocol : IComponentContainer, IBuildDependentCommandSet, IDisposable
  {
    /// <summary>
    /// Property containing the MemoryProperties of each NVM and RAM bank on the chip.
    /// </summary>
    Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties { get; }

    /// <summary>
    /// Method to get the list of commands implemented in this protocol.
    /// </summary>
    /// <returns></returns>
    IEnumerable<object> GetCommandList();

    /// <summary>
    /// Determine the applicability of a protocol to a given application ID.
    /// </summary>
    /// <param name="applicationId">The application to check applicability against.</param>
    /// <returns>If the protocol is applicable to the provided application ID.</returns>
    bool IsProtocolApplicableToApplicationId(int applicationId);
  }
}
