using System;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
    /// <summary>
    /// Holds the value of one parameter of the virtual hearing aid and tells when it changes.
    /// </summary>
    public interface IParameterValueProvider
    {
        event EventHandler<ParameterValueChangedEventArgs> ParameterValueChanged;

        object ParameterValue { get; set; }

        /// <summary>Whether a value has been set (by deserialization or a caller) yet.</summary>
        bool IsInitialized { get; }

        ParameterPermission ParameterPermission { get; }
    }

    public interface IParameterValueProvider<T> : IParameterValueProvider
    {
        new T ParameterValue { get; set; }

        bool IsQuantizable { get; }
        bool HasQuantumValue { get; }
        T QuantumValue { get; }
        T Quantize(T parameterValue);
    }
}
