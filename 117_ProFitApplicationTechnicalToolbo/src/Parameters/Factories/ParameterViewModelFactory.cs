/*
 * Turns one parameter value into the rows shown in the parameter grid. Acoustic value pairs are
 * first wrapped read-only, and then the value's type picks a branch. Scalars, read-only double
 * pairs and DateTimeOffset give one row. Multi-tone values are split into level, frequency index
 * and one row per frequency, and lists give one row per element. Names get the element number
 * appended when the identifier has one.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.TechnicalToolbox.Parameters.ViewModels;

namespace ProFit.Application.TechnicalToolbox.Parameters.Factories
{
	public static class ParameterViewModelFactory
	{
		//NOTE: This needs to be IEnumerable because a MultiTone parameter will yield
		//several parameter view models (level, frequency index and frequencies)
		public static IEnumerable<ParameterViewModel> CreateParameterViewModels( ParameterIdentifier parameterIdentifier, object value, string description, ParameterSource parameterSource )
		{
			// !!!!!
			// NOTE:  We are converting to read-only for safekeeping here!!
			// !!!!!
			if ( value is IAcousticValuePair<double> iavp)
			{
				// Converting first lets the read-only interface checks below match these pairs.
				value = iavp.ToReadOnly();
			}
			else if (value is IAcousticValuePair<MultiTone> mtavp)
			{
				value = mtavp.ToReadOnly();
			}

			if (value is string || value.GetType().IsPrimitive || value is IReadOnlyAcousticValuePair<double> || value is DateTimeOffset)
			{
				yield return CreateParameterViewModel(parameterIdentifier, value, parameterIdentifier.Element, description, parameterSource);
			}
			else if (value is IReadOnlyAcousticValuePair<MultiTone> multiTonePair)
			{
				// The level row keeps both digital and acoustic levels as a double pair. The
				// frequency index and frequencies come from the digital value only.
				yield return new ParameterViewModel<IReadOnlyAcousticValuePair<double>>(parameterIdentifier, CreateParameterIdentifierName(parameterIdentifier.Name + ".Level", parameterIdentifier.Element), null, description, parameterSource, new ReadOnlyAcousticValuePair<double>(multiTonePair.AnchoredProperty, multiTonePair.DigitalValue.Level, multiTonePair.AcousticValue.Level));
				yield return new ParameterViewModel<int>(parameterIdentifier, CreateParameterIdentifierName(parameterIdentifier.Name + ".FrequencyIndex", parameterIdentifier.Element), null, description, parameterSource, multiTonePair.DigitalValue.FrequencyIndex);
				for ( var index = 0; index < multiTonePair.DigitalValue.Frequencies.Count; index++ )
				{
					// Each frequency row shares the name and carries its position as index, so
					// three frequencies give rows with index 0, 1 and 2.
					yield return new ParameterViewModel<double>(parameterIdentifier, CreateParameterIdentifierName(parameterIdentifier.Name + ".Frequencies", parameterIdentifier.Element), index, description, parameterSource, multiTonePair.DigitalValue.Frequencies[index]);
				}
			}
			else if (value is MultiTone singleTone)
			{
				yield return new ParameterViewModel<double>(parameterIdentifier, CreateParameterIdentifierName(parameterIdentifier.Name + ".Level", parameterIdentifier.Element), null, description, parameterSource, singleTone.Level);
				yield return new ParameterViewModel<int>(parameterIdentifier, CreateParameterIdentifierName(parameterIdentifier.Name + ".FrequencyIndex", parameterIdentifier.Element), null, description, parameterSource, singleTone.FrequencyIndex);
				for ( var index = 0; index < singleTone.Frequencies.Count; index++ )
				{
					yield return new ParameterViewModel<double>(parameterIdentifier, CreateParameterIdentifierName(parameterIdentifier.Name + ".Frequencies", parameterIdentifier.Element), index, description, parameterSource, singleTone.Frequencies[index]);
				}
			}
			else if (value is System.Collections.IList list)
			{
				for (var index = 0; index < list.Count; index++)
				{
					// Each element goes through the reflective path with its own runtime type, so
					// a null element fails at GetType.
					yield return CreateParameterViewModel(parameterIdentifier, list[index], index, description, parameterSource);
				}
			}
			else
			{
				throw new InvalidOperationException($"It is unknown how to create a parameter view model for parameter type {value.GetType()}");
			}
		}

		private static ParameterViewModel CreateParameterViewModel( ParameterIdentifier parameterIdentifier, object value, int? index, string description, ParameterSource parameterSource )
		{
			// The generic argument is the value's runtime type, so an int value yields
			// ParameterViewModel<int>. The name is the identifier name without any suffix.
			return Activator.CreateInstance(typeof(ParameterViewModel<>).MakeGenericType(value.GetType()), parameterIdentifier, parameterIdentifier.Name, index, description, parameterSource, value) as ParameterViewModel;
		}

		private static string CreateParameterIdentifierName( string identifierName, int? element )
		{
			// Example: the name "Gain.Level" with element 2 becomes "Gain.Level.2". A null element
			// leaves the name as it is.
			if (element != null)
			{
				identifierName += $".{element.Value}";
			}
			return identifierName;
		}
	}
}
