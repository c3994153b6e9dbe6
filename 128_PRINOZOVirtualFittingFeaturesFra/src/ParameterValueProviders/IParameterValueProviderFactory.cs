/*
 * Declares the factory for parameter value providers and the delegate types that let callers build
 * providers themselves. Registered providers belong to a parameter identifier. Unregistered ones
 * are made from a name alone or from a caller's function. Each function is handed a serialization
 * transaction factory and a deserialization notifier, and the named variant also gets a name.
 * Collections hold numberOfItems values and translate between the parameter value and the list of
 * items.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
    /// <summary>
    /// The function builds the provider from the serialization services it is given.
    /// </summary>
    public delegate IParameterValueProvider<T> ParameterValueProviderFactoryFunc<T>(
        ISerializationTransactionFactory serializationTransactionFactory, IDeserializationNotifier deserializationNotifier);

    /// <summary>
    /// Like the unnamed variant, but also given a name.
    /// </summary>
    public delegate IParameterValueProvider<T> NamedParameterValueProviderFactoryFunc<T>(
        ISerializationTransactionFactory serializationTransactionFactory, IDeserializationNotifier deserializationNotifier, string name);

    /// <summary>
    /// Creates parameter value providers; the registered ones are serialized with the hearing aid's parameters.
    /// </summary>
    public interface IParameterValueProviderFactory
    {
        IParameterRegistry ParameterRegistry { get; }
        IDeserializationNotifier ParameterDeserializationNotifier { get; }
        ISerializationTransactionFactory ParameterSerializationTransactionFactory { get; }

        /// <summary>
        /// Permission defaults to Unrestricted.
        /// </summary>
        IParameterValueProvider<T> CreateUnregisteredParameterValueProvider<T>(string name, ParameterPermission parameterPermission = ParameterPermission.Unrestricted);
        /// <summary>
        /// The caller's function builds the provider.
        /// </summary>
        IParameterValueProvider<T> CreateUnregisteredParameterValueProvider<T>(ParameterValueProviderFactoryFunc<T> createParameterValueProviderFunc);
        /// <summary>
        /// Permission defaults to Unrestricted and snapping to a quantized value defaults to off.
        /// </summary>
        IParameterValueProvider<T> CreateParameterValueProvider<T>(ParameterIdentifier parameterIdentifier, ParameterPermission parameterPermission = ParameterPermission.Unrestricted, bool snapToNearestQuantizedValue = false);
        IParameterValueProvider<T> CreateParameterValueProvider<T>(ParameterIdentifier parameterIdentifier, NamedParameterValueProviderFactoryFunc<T> createParameterValueProviderFunc);
        /// <summary>
        /// Provides acoustic value pairs of T for the identified parameter.
        /// </summary>
        IParameterValueProvider<IAcousticValuePair<T>> CreateAcousticParameterValueProvider<T>(ParameterIdentifier parameterIdentifier);
        /// <summary>
        /// One translator turns the parameter value into a list of items, and the other turns a
        /// list of items into the list that is written.
        /// </summary>
        IParameterValueProviderCollection<T> CreateParameterValueProviderCollection<T>(ParameterIdentifier parameterIdentifier, int numberOfItems, IValueTranslator<object, IReadOnlyList<T>> parameterToValueTranslator, IValueTranslator<IReadOnlyList<T>, IReadOnlyList<T>> valueToParameterTranslator, bool snapToNearestQuantizedValues = false);
        /// <summary>
        /// Same as above, with acoustic value pairs of T as items.
        /// </summary>
        IParameterValueProviderCollection<IAcousticValuePair<T>> CreateParameterValueProviderCollection<T>(ParameterIdentifier parameterIdentifier, int numberOfItems, IValueTranslator<object, IReadOnlyList<IAcousticValuePair<T>>> parameterToValueTranslator, IValueTranslator<IReadOnlyList<IAcousticValuePair<T>>, IReadOnlyList<IAcousticValuePair<T>>> valueToParameterTranslator, bool snapToNearestQuantizedValues = false);
    }
}
