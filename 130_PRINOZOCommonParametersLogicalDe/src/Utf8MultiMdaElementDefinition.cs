/*
 * Describes a string held in the manufacturer data area as a run of byte MDA elements, placed at
 * the bit index of its first element, with its firmware element keys built on first read and kept.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// A string held in the manufacturer data area, one byte element per character.
    /// </summary>
    public class Utf8MultiMdaElementDefinition : Utf8MultiElementDefinition, IMultiMdaElementDefinition
    {
        private List<ElementKey> _firmwareElementKeys;

        public Utf8MultiMdaElementDefinition(IEnumerable<ByteMdaElementDefinition> elementDefinitions) : base(elementDefinitions)
        {
        }

        /// <summary>
        /// First() throws if Definitions is empty, so at least one element definition is needed.
        /// </summary>
        public int BitIndex => ((IMdaElementDefinition)Definitions.First()).BitIndex;

        public IReadOnlyList<ElementKey> FirmwareElementKeys => _firmwareElementKeys ??= MdaElementDefinitionExtensions.CreateFirmwareElements(this);
    }
}
