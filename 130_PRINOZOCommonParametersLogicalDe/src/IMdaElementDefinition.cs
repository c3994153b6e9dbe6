using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// An element of the manufacturer data area, which the firmware sees as a run of single bits
    /// starting at BitIndex.
    /// </summary>
    public interface IMdaElementDefinition : IElementDefinition
    {
        int BitIndex { get; }

        IReadOnlyList<ElementKey> FirmwareElementKeys { get; }
    }

    public interface IMultiMdaElementDefinition : IMultiElementDefinition, IMdaElementDefinition
    {
    }
}
