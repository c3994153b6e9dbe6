/*
 * Builds parameter value providers that all share this factory's serialization transaction factory
 * and deserialization notifier. Unregistered providers come from a caller-supplied function that
 * receives those shared services. The registered variants wrap that function with a name generated
 * from a parameter identifier and then register the result in the parameter registry. Collections
 * get one unregistered child per element, named with its index, while the collection itself is
 * registered under the identifier. A quantizer is attached when the digital quantizer reports the
 * identifier as quantizable, and asking to snap a non-quantizable identifier throws.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
    public class ParameterValueProviderFactory : IParameterValueProviderFactory
    {
        /// <summary>
        /// Decides quantizability for each identifier and backs every SingleParameterValueQuantizer
        /// created here.
        /// </summary>
        private readonly IDigitalParameterValuesQuantizer _digitalParameterValuesQuantizer;

        public IParameterRegistry ParameterRegistry { get; }

        public IDeserializationNotifier ParameterDeserializationNotifier { get; }

        public ISerializationTransactionFactory ParameterSerializationTransactionFactory { get; }

        public ParameterValueProviderFactory(IParameterRegistry parameterRegistry, ISerializationTransactionFactory serializationTransactionFactory, IDeserializationNotifier deserializationNotifier, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            ParameterRegistry = parameterRegistry.ThrowIfNull(nameof(parameterRegistry));
            ParameterSerializationTransactionFactory = serializationTransactionFactory.ThrowIfNull(nameof(serializationTransactionFactory));
            ParameterDeserializationNotifier = deserializationNotifier.ThrowIfNull(nameof(deserializationNotifier));
            _digitalParameterValuesQuantizer = digitalParameterValuesQuantizer.ThrowIfNull(nameof(digitalParameterValuesQuantizer));
        }
        
        /// <summary>
        /// The full name combines an optional preset prefix, the context-qualified name and an
        /// optional element index.
        /// </summary>
        private static string CreateParameterValueProviderName(ParameterIdentifier parameterIdentifier, int? elementIndex = null)
        {
            return CreateParameterValueProviderName(CreateNameFactory(parameterIdentifier), parameterIdentifier.Preset, elementIndex);
        }

        private static string CreateNameFactory(ParameterIdentifier parameterIdentifier)
        {
            // Example: context "Left" and name "Gain" give "Left.Gain". A null, empty or
            // whitespace context gives just "Gain".
            return string.IsNullOrWhiteSpace(parameterIdentifier.Context) ? parameterIdentifier.Name : FormattableString.Invariant($"{parameterIdentifier.Context}.{parameterIdentifier.Name}");
        }

        private static string CreateParameterValueProviderName(string parameterName, int? presetIndex, int? elementIndex = null)
        {
            // Example: name "Left.Gain", preset 2 and element 3 give "Preset[2].Left.Gain[3]". A
            // null preset and a null element give "Left.Gain".
            var presetNameElement = presetIndex == null ? string.Empty : FormattableString.Invariant($"Preset[{presetIndex}].");
            var elementIndexElement = elementIndex == null ? string.Empty : FormattableString.Invariant($"[{elementIndex}]");
            return $"{presetNameElement}{parameterName}{elementIndexElement}";
        }

        #region IParameterValueProviderFactory

        /// <summary>
        /// Creates a plain ParameterValueProvider with no quantizer and does not register it.
        /// </summary>
        public IParameterValueProvider<T> CreateUnregisteredParameterValueProvider<T>(string name, ParameterPermission parameterPermission = ParameterPermission.Unrestricted)
        {
            return CreateUnregisteredParameterValueProvider(new ParameterValueProviderFactoryFunc<T>((serializationTransactionFactory, deserializationNotifier) => new ParameterValueProvider<T>(serializationTransactionFactory, deserializationNotifier, name, parameterPermission)));
        }

        public IParameterValueProvider<T> CreateUnregisteredParameterValueProvider<T>(ParameterValueProviderFactoryFunc<T> createParameterValueProviderFunc)
        {
            createParameterValueProviderFunc.ThrowIfNull(nameof(createParameterValueProviderFunc));
            // The function receives this factory's shared transaction factory and notifier, so
            // every provider built here takes part in the same serialization and deserialization
            // flow.
            return createParameterValueProviderFunc(ParameterSerializationTransactionFactory, ParameterDeserializationNotifier);
        }

        public IParameterValueProvider<T> CreateParameterValueProvider<T>(ParameterIdentifier parameterIdentifier, ParameterPermission parameterPermission = ParameterPermission.Unrestricted, bool snapToNearestQuantizedValue = false)
        {
            // This is null when the identifier is not quantizable, and it throws first if snapping
            // was requested for such an identifier.
            var parameterValueQuantizer = CreateSingleParameterValueQuantizer<T>(parameterIdentifier, snapToNearestQuantizedValue);

            // The lambda uses ParameterSerializationTransactionFactory instead of its own
            // argument. Both are the same object, because CreateUnregisteredParameterValueProvider
            // passes that property in.
            return CreateParameterValueProvider(parameterIdentifier, new NamedParameterValueProviderFactoryFunc<T>((serializationTransactionFactory, deserializationNotifier, name) => new ParameterValueProvider<T>(ParameterSerializationTransactionFactory, deserializationNotifier, name, parameterPermission, parameterValueQuantizer, snapToNearestQuantizedValue)));
        }

        public IParameterValueProvider<T> CreateParameterValueProvider<T>(ParameterIdentifier parameterIdentifier, NamedParameterValueProviderFactoryFunc<T> createParameterValueProviderFunc)
        {
            createParameterValueProviderFunc.ThrowIfNull(nameof(createParameterValueProviderFunc));

            // The name is generated without an element index, and the provider is registered under
            // the identifier as soon as it is created.
            var unregisteredParameterValue = CreateUnregisteredParameterValueProvider(new ParameterValueProviderFactoryFunc<T>( (serializationTransactionFactory, deserializationNotifier) =>  createParameterValueProviderFunc(serializationTransactionFactory, deserializationNotifier, CreateParameterValueProviderName(parameterIdentifier) ) ) );

            ParameterRegistry.RegisterParameter(parameterIdentifier, unregisteredParameterValue);

            return unregisteredParameterValue;
        }

        public IParameterValueProvider<IAcousticValuePair<T>> CreateAcousticParameterValueProvider<T>(ParameterIdentifier parameterIdentifier)
        {
            // Acoustic providers get only the shared services and the generated name, with no
            // permission or quantizer.
            return CreateParameterValueProvider(parameterIdentifier, new NamedParameterValueProviderFactoryFunc<IAcousticValuePair<T>>((serializationTransactionFactory, deserializationNotifier, name) => new AcousticParameterValueProvider<T>(serializationTransactionFactory, deserializationNotifier, name)));
        }

        private IParameterValueProviderCollection<T> CreateParameterValueProviderCollectionPrivate<T>(ParameterIdentifier parameterIdentifier, int numberOfItems, IValueTranslator<object, IReadOnlyList<T>> parameterToValueTranslator, IValueTranslator<IReadOnlyList<T>, IReadOnlyList<T>> valueToParameterTranslator, ISingleParameterValueQuantizer<IReadOnlyList<T>> parameterValueQuantizer)
        {
            // Zero items gives an empty collection; a negative count throws.
            numberOfItems.ThrowIfNegative(nameof(numberOfItems));

            var parameterValueProviders = new IParameterValueProvider<T>[numberOfItems];
            for (var thisIndex = 0; thisIndex < numberOfItems; thisIndex++)
            {
                // Children are unrestricted, unquantized and unregistered, named by index, for
                // example "Preset[1].Gain[0]" and "Preset[1].Gain[1]". Only the collection itself
                // is registered.
                parameterValueProviders[thisIndex] = CreateUnregisteredParameterValueProvider<T>(CreateParameterValueProviderName(CreateNameFactory(parameterIdentifier), parameterIdentifier.Preset, thisIndex));
            }

            // The collection's own name carries no element index.
            var parameterValueProvider = new ParameterValueProviderCollection<T>(parameterValueProviders, ParameterSerializationTransactionFactory, ParameterDeserializationNotifier, parameterToValueTranslator, valueToParameterTranslator, parameterValueQuantizer, CreateParameterValueProviderName(parameterIdentifier));

            ParameterRegistry.RegisterParameter(parameterIdentifier, parameterValueProvider);

            return parameterValueProvider;
        }

        public IParameterValueProviderCollection<T> CreateParameterValueProviderCollection<T>(ParameterIdentifier parameterIdentifier, int numberOfItems, IValueTranslator<object, IReadOnlyList<T>> parameterToValueTranslator, IValueTranslator<IReadOnlyList<T>, IReadOnlyList<T>> valueToParameterTranslator, bool snapToNearestQuantizedValues = false)
        {
            // The quantizer works on the whole list value rather than on single elements.
            var parameterQuantizer = CreateSingleParameterValueQuantizer<IReadOnlyList<T>>(parameterIdentifier, snapToNearestQuantizedValues);

            // With snapping on, the supplied value-to-parameter translator is chained with a
            // QuantizingValueTranslator over the same quantizer that the collection receives.
            if (snapToNearestQuantizedValues)
                valueToParameterTranslator = valueToParameterTranslator.FollowedBy(new QuantizingValueTranslator<IReadOnlyList<T>>(parameterQuantizer));

            return CreateParameterValueProviderCollectionPrivate(parameterIdentifier, numberOfItems, parameterToValueTranslator, valueToParameterTranslator, parameterQuantizer);
        }

        public IParameterValueProviderCollection<IAcousticValuePair<T>> CreateParameterValueProviderCollection<T>(ParameterIdentifier parameterIdentifier, int numberOfItems, IValueTranslator<object, IReadOnlyList<IAcousticValuePair<T>>> parameterToValueTranslator, IValueTranslator<IReadOnlyList<IAcousticValuePair<T>>, IReadOnlyList<IAcousticValuePair<T>>> valueToParameterTranslator, bool snapToNearestQuantizedValues = false)
        {
            ISingleParameterValueQuantizer<IReadOnlyList<IAcousticValuePair<T>>> parameterQuantizer = null;

            // is this going to be quantized?
            var listParameterQuantizer = CreateSingleParameterValueQuantizer<IReadOnlyList<T>>(parameterIdentifier, snapToNearestQuantizedValues);
            if (listParameterQuantizer != null)
                parameterQuantizer = new AcousticListParameterValueQuantizer<T>(listParameterQuantizer);

            // parameterQuantizer cannot be null here, because asking to snap a non-quantizable
            // identifier already threw above.
            if(snapToNearestQuantizedValues)
                valueToParameterTranslator = valueToParameterTranslator.FollowedBy(new QuantizingValueTranslator<IReadOnlyList<IAcousticValuePair<T>>>(parameterQuantizer));

            return CreateParameterValueProviderCollectionPrivate(parameterIdentifier, numberOfItems, parameterToValueTranslator, valueToParameterTranslator, parameterQuantizer);
        }

        private ISingleParameterValueQuantizer<T> CreateSingleParameterValueQuantizer<T>(ParameterIdentifier parameterIdentifier, bool snapToNearestQuantizedValue)
        {
            // When the identifier is quantizable, the snap flag does not matter here; it matters
            // only in the non-quantizable branch.
            if (_digitalParameterValuesQuantizer.IsParameterQuantizable(parameterIdentifier))
            {
                return new SingleParameterValueQuantizer<T>(parameterIdentifier, _digitalParameterValuesQuantizer);
            }
            else
            {
                if (snapToNearestQuantizedValue)
                    throw new ArgumentException(FormattableString.Invariant($"Parameter '{parameterIdentifier}' cannot be snapped to the nearest quantized value.") + " Either the parameter does not exist in the current firmware or needs to be added to the list of quantizable parameters.");

                // Null means no quantization, and callers pass it on unchanged.
                return null;
            }
        }
        #endregion
    }
}
