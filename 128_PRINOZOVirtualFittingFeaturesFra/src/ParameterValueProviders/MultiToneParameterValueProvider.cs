using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
	/// <summary>
	/// Keeps a MultiTone value in step with separate level, frequency, frequency index and tone
	/// count parameters, in both directions.
	/// </summary>
	public class MultiToneParameterValueProvider : AcousticParameterValueProvider<MultiTone>
	{
		// all the named frequency properties here refer to the SavedSession parameters / PVPs, NOT the : MultiTone object itself, e.g. the
		//  session vent warble tone parameter won't ever change, but the MultiTone.Frequencies parameter does because the MultiTone object
		// has to be regenerated to match the frequency being played, which has the index _frequencyIndexPvp.ParameterValue
		private readonly IParameterValueProvider<IReadOnlyList<double>> _frequencyPvp;
		private readonly IParameterValueProvider<double> _levelPvp;
		private readonly IParameterValueProvider<int> _frequencyIndexPvp;
		private readonly IParameterValueProvider<int> _toneCountPvp;
		private readonly IReadOnlyList<double> _warbleToneFrequencies;
		private readonly IReadOnlyList<double> _defaultPureToneFrequencies;

		public MultiToneParameterValueProvider(
			ISerializationTransactionFactory serializationTransactionFactory, 
			IDeserializationNotifier deserializationNotifier, 
			IParameterValueProvider<IReadOnlyList<double>> frequencyPvp,
			IParameterValueProvider<double> levelPvp,
			IParameterValueProvider<int> frequencyIndexPvp,
			IParameterValueProvider<int> toneCountPvp,
			IReadOnlyList<double> warbleToneFrequencies,
			IReadOnlyList<double> defaultPureToneFrequencies,
			string name
			) : base(serializationTransactionFactory, deserializationNotifier, name)
		{
			frequencyPvp.ThrowIfNull(nameof(frequencyPvp));
			levelPvp.ThrowIfNull(nameof(levelPvp));
			_frequencyPvp = frequencyPvp;
			_levelPvp = levelPvp;
			_frequencyIndexPvp = frequencyIndexPvp;
			_toneCountPvp = toneCountPvp;
			_warbleToneFrequencies = warbleToneFrequencies;
			_defaultPureToneFrequencies = defaultPureToneFrequencies;
			// The frequency index provider is optional, so it is the only one subscribed
			// conditionally; the tone count provider is used by the handlers without a null check.
			levelPvp.ParameterValueChanged += levelPvp_ParameterValueChanged;
			frequencyPvp.ParameterValueChanged += frequencyPvp_ParameterValueChanged;
			if (_frequencyIndexPvp != null)
			{
				frequencyIndexPvp.ParameterValueChanged += frequencyIndexPvp_ParameterValueChanged;
			}
		}

		private void levelPvp_ParameterValueChanged(object sender, System.EventArgs e)
		{
			var multiTone = this.ParameterValue.AnchoredValue; 

			// Comparing with a tolerance stops level updates from bouncing back and forth through
			// OnParameterValueChanged.
			if (multiTone.Level.ApproximatelyEquals(_levelPvp.ParameterValue))
			{ 
				return;
			}
			this.SetParameterValueFromObject(new MultiTone(multiTone.Frequencies, _levelPvp.ParameterValue, multiTone.FrequencyIndex));
		}

		private void frequencyPvp_ParameterValueChanged(object sender, System.EventArgs e)
		{
			// Frequencies are taken from this provider only when a single tone is in use; other
			// tone counts use the warble list.
			if(_frequencyPvp.ParameterValue == null || _toneCountPvp.ParameterValue != 1)
			{ 
				// null values are expected and ignored in deserialization, so can be ignored even here, then the warble t2 frequencies are copied into the warble t1
				// soe earlier in the deserialization process than during serialization
				// for pure to warble transition too, wait until the warble frequencies are copied over before the m.t. frequencies are set
				return;
			}
			var multiTone = this.ParameterValue.AnchoredValue;

			var newFrequencies = _frequencyPvp.ParameterValue.AsReadOnlyList();

			// Equal lists within tolerance return early, so the write-back in
			// OnParameterValueChanged does not loop.
			if (multiTone.Frequencies.SequenceEqualWithinTolerance(newFrequencies))
			{
				return;
			}
			this.SetParameterValueFromObject(new MultiTone(newFrequencies, multiTone.Level, multiTone.FrequencyIndex));
		}

		private void frequencyIndexPvp_ParameterValueChanged(object sender, System.EventArgs e)
		{
			var multiTone = this.ParameterValue.AnchoredValue;

			if (multiTone.FrequencyIndex == _frequencyIndexPvp.ParameterValue)
			{
				return;
			}

			// A tone count of 1 uses the saved frequency list; any other count uses the fixed
			// warble tone list.
			var frequenciesListForNewIndex = _toneCountPvp.ParameterValue == 1 ? _frequencyPvp.ParameterValue : _warbleToneFrequencies;
			if (frequenciesListForNewIndex == null)
			{
				//  how does this happen?? the frequenciesListForNewIndex gets set to the warble tone list when listenning tests change freq Index EAL-5286
				if (_warbleToneFrequencies?.Count == 1)
				{ 
					// this is on deserialization of switching from melt int session -> SFM:.. later, FM:33, FM:5,  hence settings.SessionWarbleTone has a list of 1, but in
					//  actual fact it wasn't changed to 33, 5 prior to this
					if (_frequencyPvp?.ParameterValue == null)
					{
						// This throws only when the warble list has one entry and no saved
						// frequency is present.
						throw new CorruptMultiToneSerializationException(Name, "A warble tone parameter with 1 frequency that wasn't expected to be changed, is being changed. The saved session or aid Indicator parameters are corrupt. " + Name);
					}
				}
				return;
			}
			this.SetParameterValueFromObject(new MultiTone(frequenciesListForNewIndex.AsReadOnlyList(), multiTone.Level, _frequencyIndexPvp.ParameterValue));
		}

		protected override void OnParameterValueChanged(IAcousticValuePair<MultiTone> originalValue)
		{
			base.OnParameterValueChanged(originalValue);
            var multiTone = this.ParameterValue.AcousticValue;
			// Writing to the source providers re-enters the handlers above; their equality checks
			// end the cycle.
			_levelPvp.ParameterValue = multiTone.Level;
			// 'Warble tone' parameter Values (SessionWarbleTone, AidWarbleTone etc) get initialized via default values on the first change of this MultiTone PVP
			if (multiTone.Frequencies.Count == 1)
			{
				// A single-frequency tone is written back as is; any other tone resets the saved
				// frequencies to the default pure tone list.
				_frequencyPvp.ParameterValue = multiTone.Frequencies;
			}
			else
			{
				_frequencyPvp.ParameterValue = _defaultPureToneFrequencies;
			}
			if (_frequencyIndexPvp != null)
			{
				_frequencyIndexPvp.ParameterValue = multiTone.FrequencyIndex;
				// The tone count is written only when an index provider exists.
				_toneCountPvp.ParameterValue = multiTone.Frequencies.Count;
			}
		}
	}
}
