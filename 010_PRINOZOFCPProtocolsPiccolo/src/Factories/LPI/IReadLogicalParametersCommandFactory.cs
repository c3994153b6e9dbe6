/*
 * Factory contract for reading logical parameters named by a list of ElementKey values. Every
 * sizing, compatibility and build method takes that same list; response size, effective size and
 * command creation also need IContextProperties.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    public interface IReadLogicalParametersCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        bool IsCompressedReadCommand { get; }

        bool IsCommandCompatibleWith(IReadOnlyList<ElementKey> elements);

        int CalculateRequestByteCount(IReadOnlyList<ElementKey> elements);
        int CalculateResponseByteCount(IReadOnlyList<ElementKey> elements, IContextProperties contextProperties);
        int CalculateEffectiveByteCount(IReadOnlyList<ElementKey> elements, IContextProperties contextProperties);
        /// <summary>
        /// Returns a key-value pair whose key is a collection of ElementKey values and whose value
        /// is the built command.
        /// </summary>
        KeyValuePair<IReadOnlyCollection<ElementKey>, IPiccoloCommand> CreateCommand(IReadOnlyList<ElementKey> elements, IContextProperties contextProperties);
    }
}
