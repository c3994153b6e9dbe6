using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Features.Streaming.Implementation
{
	/// <summary>
	/// A streaming feature preset containing the inputs that are changed in the MECO implementation
	/// for streaming "gear"
	/// </summary>
	public class StreamingFeaturePreset : IStreamingFeaturePreset, IDependencyResolutionListener
	{
		/// <summary>
		/// Keeps track of the equalizer reset functionality
		/// </summary>
		private IStreamingEqualizerHelper _streamingEqualizerHelper;

		/// <summary>
		/// The provider of streaming equalizer gain values
		/// </summary>
		private readonly IParameterValueProvider<IReadOnlyList<double>> _equalizerGainParameterValueProvider;

		/// <summary>
		/// Provides meco controls for this feature preset, the type needs to be interface because
		/// that is how we have access to gain adjustments.
		/// </summary>
		[NeedsDependency(Required = false)]
		private readonly IMecoFeaturePreset _mecoFeaturePreset;

		/// <inheritdoc/>
		public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments { get; } = new List<IIndexedAdjustment>();

		/// <summary>
		/// Initialize a new instance of <see cref="StreamingFeaturePreset"/>
		/// </summary>
		/// <param name="presetIndex">The preset-group index this preset belongs to</param>
		/// <param name="streamingEqualizerGains">The gain parameter value provider for the streaming equalizer</param>
		public StreamingFeaturePreset(int presetIndex, IParameterValueProvider<IReadOnlyList<double>> streamingEqualizerGains)
		{
			// A negative preset index throws here, and the equalizer provider may be null.
			PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
			_equalizerGainParameterValueProvider = streamingEqualizerGains;
		}

		/// <inheritdoc/>
		public int PresetIndex { get; }

		/// <inheritdoc/>
		public void OnDependenciesResolved()
		{
			// Both the MECO preset dependency, which is optional, and the equalizer provider are
			// needed; without either no helper is made and reset does nothing.
			if (_mecoFeaturePreset is null || _equalizerGainParameterValueProvider is null)
			{
				return;
			}

			// The helper is built here, not in the constructor, because the MECO preset is
			// injected only after construction.
			_streamingEqualizerHelper = new StreamingEqualizerHelper(_mecoFeaturePreset, _equalizerGainParameterValueProvider);
		}

		/// <inheritdoc/>
		public IReadOnlyList<double> PresetStreamingEqualizerGain => _equalizerGainParameterValueProvider?.ParameterValue;

		/// <inheritdoc/>
		public void ResetStreamingEqualizerGain()
		{
			_streamingEqualizerHelper?.ResetStreamingEqualizerGains();
		}
	}
}
