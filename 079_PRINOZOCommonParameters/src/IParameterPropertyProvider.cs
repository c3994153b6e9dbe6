/*
 * Gives a parameter's default, minimum and maximum values as the requested type, and its element
 * count.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters
{
    public interface IParameterPropertyProvider
    {
        /// <summary>
        /// Each TryGet method returns whether it produced a value for the parameter in value.
        /// </summary>
        bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value);
        bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value);

        bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value);

        int ElementCount(ParameterIdentifier parameterName);
    }
}
