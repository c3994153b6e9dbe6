using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Parameters.LogicalCommands.Strategies
{
    /// <summary>
    /// Picks the read command a device offers that suits a set of elements to read.
    /// </summary>
    public interface IReadCommandSelectionStrategy
    {
        IReadLogicalParametersCommandFactory GetCompatibleReadCommand(IReadOnlyList<ElementKey> elementsToRead, IContextProperties contextProperties);
    }
}
