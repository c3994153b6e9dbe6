/*
 * Holds the counts and lookup maps that ElementDefinitionStorage reads through its lazy field;
 * every property has a public setter, but that class only reads them.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    public class FirmwareDefinitionState
    {
        #region Fields

        public const int ByteCountReservedForMda = 194;

        #endregion

        public int ElementCount { get; set; }
        public IReadOnlyList<int> PresetIndices { get; set; }
        public IReadOnlyDictionary<ParameterIdentifier, IElementDefinition> ParameterToDefinitionMap { get; set; }
        public IReadOnlyDictionary<ElementKey, IElementDefinition> ElementToDefinitionMap { get; set; }
        public IReadOnlyDictionary<ElementKey, ILogicalParameter> ElementToParameterDefinitionMap { get; set; }
        /// <summary>
        /// Reverse lookup from element key to parameter identifier, used by
        /// TryGetParameterIdentifier.
        /// </summary>
        public IReadOnlyDictionary<ElementKey, ParameterIdentifier> ElementToParameterMap { get; set; }
    }
}
