namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    using System.Collections.Generic;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;

    /// <summary>Represents extensions to the <see cref="IMdaElementDefinition"/>.</summary>
    internal static class MdaElementDefinitionExtensions
    {
        /// <summary>Creates the firmware elements for the specified MDA element definition.</summary>
        /// <param name="mdaElementDefinition">Specifies the <see cref="IMdaElementDefinition"/> to use.</param>
        /// <returns>Returns the firmware elements for the MDA element.</returns>
        internal static List<ElementKey> CreateFirmwareElements(this IMdaElementDefinition mdaElementDefinition)
        {
            var result = new List<ElementKey>();
            for (var i = 0; i < mdaElementDefinition.BitCount; i++)
            {
                // One key is made per bit. ParameterIndex is fixed at 0 and ElementIndex is the
                // absolute bit offset. Example: BitIndex 10 with BitCount 3 gives element indices
                // 10, 11 and 12.
                result.Add(new ElementKey(mdaElementDefinition.DefinitionKey.ContextIndex, mdaElementDefinition.DefinitionKey.GroupIndex, 0, mdaElementDefinition.BitIndex + i));
            }

            return result;
        }
    }
}
