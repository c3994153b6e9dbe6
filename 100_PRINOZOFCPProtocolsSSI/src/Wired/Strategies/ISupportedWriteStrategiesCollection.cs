/*
 * Enumerable of write strategies that also exposes a separate SupportedWriteStrategies sequence.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies
{
    public interface ISupportedWriteStrategiesCollection : IEnumerable<IWriteStrategy>
    {
        IEnumerable<IWriteStrategy> SupportedWriteStrategies { get; }
    }
}
