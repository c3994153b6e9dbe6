/*
 * Moves a parameter identifier to another preset index, in one of two forms.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
    public class PresetMovementParameterIdentifierConverterPiccolo : IPresetMovementParameterIdentifierConverter
    {
        public ParameterIdentifier UpdatePresetIndex(ParameterIdentifier initialParameter, int newPresetIndex)
        {
            // Identifiers with an Element keep their Context and Name alongside newPresetIndex.
            // Otherwise a one-based "Memory" string is built, so index 0 gives "Memory1".
            if (initialParameter.Element.HasValue)
                return new ParameterIdentifier(initialParameter.Context, initialParameter.Name, newPresetIndex);

            return new ParameterIdentifier($"Memory{newPresetIndex + 1}", initialParameter.Name);
        }
    }
}
