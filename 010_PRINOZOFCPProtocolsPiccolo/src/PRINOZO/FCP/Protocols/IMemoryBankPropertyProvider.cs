using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// Hidden from command listings by HiddenCommand. Exposes per-bank memory properties keyed by
  /// MemoryIdentifier.
  /// </summary>
  [HiddenCommand]
  public interface IMemoryBankPropertyProvider
  {
    /// <summary>
    /// A dictionary of the MemoryProperties of the memory banks of the chip.
    /// </summary>
    IDictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties { get; }
  }
}
