namespace PRINOZO.VirtualFitting.Features.Streaming.Implementation
{
	using System.Collections.Generic;
	using System.Linq;
	using Common.ComponentFramework;
	using Common.Extensions.System;
	using Framework.Adjustments;
	using Framework.ParameterValueProviders;
	using Meco;

	/// <inheritdoc cref="IStreamingEqualizerHelper"/>
	public class StreamingEqualizerHelper : IStreamingEqualizerHelper
	{
		/// <summary>
		/// Set to true when <see cref="ResetStreamingEqualizerGains"/> has been called
		/// </summary>
		private bool _equalizerHasBeenReset;

		/// <summary>
		/// The feature controlling MECO, i.e., performing all the hard algorithms for us
		/// </summary>
		private readonly IMecoControls _mecoControls;

		/// <summary>
		/// Provides actual streaming equalizer gains
		/// </summary>
		private readonly IParameterValueProvider<IReadOnlyList<double>> _equalizerGainProvider;

		/// <summary>
		/// Initialize a new instance of <see cref="StreamingEqualizerHelper"/>
		/// </summary>
		/// <param name="mecoControls">The feature controlling MECO, i.e., performing all the hard algorithms for us</param>
		/// <param name="equalizerGainProvider">THe provider of streaming equalizer gains</param>
		public StreamingEqualizerHelper(IMecoControls mecoControls, IParameterValueProvider<IReadOnlyList<double>> equalizerGainProvider)
		{
			_mecoControls = mecoControls.ThrowIfNull(nameof(mecoControls));
			_equalizerGainProvider = equalizerGainProvider.ThrowIfNull(nameof(equalizerGainProvider));

			// Subscribing here means any slow or fast compressor gain change from now on resets
			// the equalizer, until the first reset detaches the handlers.
			SubscribeToGainChanges();
		}

		/// <inheritdoc/>
		public void ResetStreamingEqualizerGains()
		{
			// Old EQ values are unknown, so we need to get the count from the parameter values provider as well
			var parameterValueCount = _equalizerGainProvider.ParameterValue.Count;
			// The list length is taken from the current value, so the zeroed list always has the
			// same band count as before.
			_equalizerGainProvider.ParameterValue = Enumerable.Repeat(0d, parameterValueCount).AsReadOnlyList();
			// Once this is set, later gain changes no longer reset the equalizer, even when the
			// reset came from a direct call rather than a gain change.
			_equalizerHasBeenReset = true;
		}

		/// <summary>
		/// Reset streaming equalizer because one of the tracked adjustments was changed
		/// </summary>
		private void AnyTrackedAdjustmentPositionChanged(bool isDeserializing)
		{
			// Changes replayed while a fitting is deserializing must not wipe the restored
			// equalizer gains, so they are ignored here and the handlers stay attached.
			if (_equalizerHasBeenReset || isDeserializing)
			{
				return;
			}

			ResetStreamingEqualizerGains();
			// The handlers detach after the first real change, so the equalizer is reset at most
			// once per helper instance.
			UnsubscribeFromGainChanges();
		}

		/// <summary>
		/// Slow compressor gain changed -> reset streaming EQ
		/// </summary>
		private void MecoPreset_SlowCompressorGainsChanged(object sender, CollectionPositionChangedEventArgs<int> e)
		{
			AnyTrackedAdjustmentPositionChanged(e.IsDeserializing);
		}

		/// <summary>
		/// Fast compressor gain changed -> reset streaming EQ
		/// </summary>
		private void MecoPreset_FastCompressorGainChanged(object sender, PositionChangedEventArgs<int> e)
		{
			AnyTrackedAdjustmentPositionChanged(e.IsDeserializing);
		}

		/// <summary>
		/// Start listening to gain changes so that equalizer can be reset when a gain position changes
		/// </summary>
		private void SubscribeToGainChanges()
		{
			_mecoControls.GainSoft.AdjustmentPositionChanged += MecoPreset_SlowCompressorGainsChanged;
			_mecoControls.GainModerate.AdjustmentPositionChanged += MecoPreset_SlowCompressorGainsChanged;
			_mecoControls.GainLoud.AdjustmentPositionChanged += MecoPreset_SlowCompressorGainsChanged;

			// The fast compressor gain exists only on presets, and may be null there, so it is
			// tracked only when both conditions hold.
			if (_mecoControls is IMecoFeaturePreset mecoFeaturePreset && mecoFeaturePreset.FastCompressorGain != null)
			{
				mecoFeaturePreset.FastCompressorGain.PositionChanged += MecoPreset_FastCompressorGainChanged;
			}
		}

		/// <summary>
		/// Remve gain change event listeners since we have already reset gains
		/// </summary>
		private void UnsubscribeFromGainChanges()
		{
			_mecoControls.GainSoft.AdjustmentPositionChanged -= MecoPreset_SlowCompressorGainsChanged;
			_mecoControls.GainModerate.AdjustmentPositionChanged -= MecoPreset_SlowCompressorGainsChanged;
			_mecoControls.GainLoud.AdjustmentPositionChanged -= MecoPreset_SlowCompressorGainsChanged;

			// This uses the same test as the subscription, so only a handler that was actually
			// added gets removed.
			if (_mecoControls is IMecoFeaturePreset mecoFeaturePreset && mecoFeaturePreset.FastCompressorGain != null)
			{
				mecoFeaturePreset.FastCompressorGain.PositionChanged -= MecoPreset_FastCompressorGainChanged;
			}
		}
	}
}
