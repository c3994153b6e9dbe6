using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.PresetMovement
{
    /// <summary>
    /// Provides the ability to convert a parameter identifier from one preset instance to another
    /// for use in cross-device preset movement operations.
    /// </summary>
    public interface IPresetMovementParameterIdentifierConverter
    {
        /// <summary>
        /// Generates a new identifier based on the provided identifier and changes the preset index
        /// to the requested index for the purposes of applying a source parameter to a destination instance.
        /// This method requires an external context for indexing of parameters and is not
        /// a general ParameterIdentifier update method.
        /// </summary>
        /// <param name="initialParameter">The parameter identifier to use with the calculation.</param>
        /// <param name="newPresetIndex">The new preset index to use for identifier generation.</param>
        /// <returns>A conversion of initialParameter to have a different preset instance.</returns>
        ParameterIdentifier UpdatePresetIndex(ParameterIdentifier initialParameter, int newPresetIndex);
    }
}
