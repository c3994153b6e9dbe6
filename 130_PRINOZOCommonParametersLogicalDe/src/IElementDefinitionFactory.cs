/*
 * Declares building an element definition for a logical parameter at a given context and group
 * index.
 */
using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    public interface IElementDefinitionFactory
    {
        IElementDefinition Create(ushort contextIndex, ushort groupIndex, ILogicalParameter parameter);
    }
}
