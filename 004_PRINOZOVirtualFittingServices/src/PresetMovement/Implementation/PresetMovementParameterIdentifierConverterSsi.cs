/*
 * Moves a parameter identifier to another preset index by rebuilding it from its Name and the new
 * index alone.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
    public class PresetMovementParameterIdentifierConverterSsi : IPresetMovementParameterIdentifierConverter
    {
        public ParameterIdentifier UpdatePresetIndex(ParameterIdentifier initialParameter, int newPresetIndex)
        {
            // No other part of initialParameter, such as Context or Element, is carried over.
            return new ParameterIdentifier(initialParameter.Name, newPresetIndex);
        }
    }
}
