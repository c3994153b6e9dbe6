/*
 * Adds convenience overloads that create collections of providers whose items are acoustic value
 * pairs. Both overloads check the factory for null and delegate to its own
 * CreateParameterValueProviderCollection<T>. They supply a translator that turns the untyped
 * parameter value into the typed list, plus a translator for the opposite direction.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{

	public static class ParameterValueProviderFactoryExtensions
	{
		public static IParameterValueProviderCollection<IAcousticValuePair<T>> CreateParameterValueProviderCollection<T>(
			this IParameterValueProviderFactory parameterValueProviderFactory,
			ParameterIdentifier parameterIdentifier, int numberOfItems, 
			IValueTranslator<IReadOnlyList<IAcousticValuePair<T>>, IReadOnlyList<IAcousticValuePair<T>>> parameterToValueTranslator,
			IValueTranslator<IReadOnlyList<IAcousticValuePair<T>>, IReadOnlyList<IAcousticValuePair<T>>> valueToParameterTranslator,
			bool snapToNearestQuantizedValues = false)
		{
			parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));

			// Composes two steps: the raw object is first downcast to the typed list, then the
			// caller's translator is applied to that list.
			var compositionParameterTranslator = DowncastingValueTranslator<object, IReadOnlyList<IAcousticValuePair<T>>>.Common.FollowedBy(parameterToValueTranslator);

			return parameterValueProviderFactory.CreateParameterValueProviderCollection<T>(parameterIdentifier,
				numberOfItems, compositionParameterTranslator, valueToParameterTranslator, snapToNearestQuantizedValues);
		}

		public static IParameterValueProviderCollection<IAcousticValuePair<T>> CreateParameterValueProviderCollection<T>(
			this IParameterValueProviderFactory parameterValueProviderFactory,
			ParameterIdentifier parameterIdentifier, int numberOfItems, bool snapToNearestQuantizedValues = false)
		{
			parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
			// Without caller translators, the raw value is only downcast on the way in and passed
			// through unchanged on the way out.
			return parameterValueProviderFactory.CreateParameterValueProviderCollection<T>(parameterIdentifier,
				numberOfItems, DowncastingValueTranslator<object, IReadOnlyList<IAcousticValuePair<T>>>.Common, PassThroughValueTranslator<IReadOnlyList<IAcousticValuePair<T>>>.Common, snapToNearestQuantizedValues);
		}

	}
}
