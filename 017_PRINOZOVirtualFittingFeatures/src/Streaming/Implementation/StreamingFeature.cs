using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Features.Streaming.Implementation
{
	/// <inheritdoc cref="IStreamingFeature"/>
	public class StreamingFeature : FeatureWithPresetsBase<IStreamingFeaturePreset>, IStreamingFeature, IMatrixChangeListener
	{
		/// <summary>
		/// Keeps track of the equalizer reset functionality
		/// </summary>
		private readonly IStreamingEqualizerHelper _streamingEqualizerHelper;

		/// <summary>
		/// The provider of streaming equalizer gain values
		/// </summary>
		private readonly IParameterValueProvider<IReadOnlyList<double>> _equalizerGainParameterValueProvider;

		/// <summary>
		/// Initialize a new instance of <see cref="StreamingFeature"/>
		/// </summary>
		/// <param name="featurePresets">The presets that implement the streaming feature</param>
		/// <param name="streamingMeco">Provides the meco functionality for this streaming feature</param>
		/// <param name="streamingEqualizerHelper">Helper for when the streaming eq needs to be reset</param>
		/// <param name="streamingEqualizerGains">The gain parameter value provider for the streaming equalizer</param>
		public StreamingFeature(
			IEnumerable<IStreamingFeaturePreset> featurePresets,
			IMecoControls streamingMeco,
			IStreamingEqualizerHelper streamingEqualizerHelper,
			IParameterValueProvider<IReadOnlyList<double>> streamingEqualizerGains) : base(featurePresets)
		{
			// Without MECO controls the feature keeps no equalizer provider or helper, so the
			// global gain reads null, "in use" reads false and reset does nothing.
			if (streamingMeco is null)
			{
				return;
			}

			StreamingMecoControls = streamingMeco;

			// MECO model inputs are exposed only when the controls also implement that interface;
			// otherwise StreamingMecoInputs stays null.
			if (streamingMeco is IModelInputMecoPreset mecoModelInputs)
			{
				StreamingMecoInputs = mecoModelInputs;
			}

			_equalizerGainParameterValueProvider = streamingEqualizerGains;
			_streamingEqualizerHelper = streamingEqualizerHelper;
		}

		/// <inheritdoc/>
		[SubMembersNeedDependencies]
		public IMecoControls StreamingMecoControls { get; }

		/// <inheritdoc/>
		public IModelInputMecoPreset StreamingMecoInputs { get; }

		/// <inheritdoc/>
		public IReadOnlyList<double> GlobalStreamingEqualizerGain => _equalizerGainParameterValueProvider?.ParameterValue;

		/// <inheritdoc/>
		public bool IsGlobalStreamingEqualizerGainInUse => _equalizerGainParameterValueProvider?.ParameterValue?.Any(x => x != 0) ?? false;

		/// <inheritdoc/>
		public void ResetStreamingEqualizerGain()
		{
			// The helper may be null when no MECO controls were given, and then the call is
			// skipped.
			_streamingEqualizerHelper?.ResetStreamingEqualizerGains();
		}

		/// <inheritdoc/>
		public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
		{
			// Only controls that listen for matrix changes get the new configuration; other
			// controls keep their current limits.
			if (StreamingMecoControls is IMatrixChangeListener mecoMatrixListener)
			{
				mecoMatrixListener.AfterMatrixChanged(newHearingAidConfiguration, newReceiver);
			}
		}
	}
}
