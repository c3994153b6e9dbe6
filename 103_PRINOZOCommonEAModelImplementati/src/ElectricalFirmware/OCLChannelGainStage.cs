using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware
{
    /// <summary>
    /// Output compression limiting of the channel gains: a channel's gain is lowered so that its
    /// detected level plus the gain does not exceed the preset's output limit threshold. With the
    /// wideband limit on, the gain is also held below the threshold plus the channel weight less the
    /// total input level. The detected levels and the total level are those the gain and total input
    /// stages recorded in the intermediate data; without them the gains pass unchanged.
    /// </summary>
    public class OCLChannelGainStage : IModelStage, IDependencyResolutionListener
    {
        [NeedsDependency(Rebindable = true)]
        private IModelInputMeco _presetBasedMeco;

        [NeedsDependency(Required = false, Rebindable = true)]
        private IModelInputMecoStreaming _streamingMeco;

        [NeedsDependency]
        private IConstantSet _constantSet;

        [NeedsDependency]
        private IModelSpectrumProvider _modelSpectrumProvider;

        private Dictionary<MecoModelInputSource, IModelInputMecoPreset> _modelInputDictionary;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public ModelStageType ModelStageType => ModelStageType.OCLChannelGain;

        public void OnDependenciesResolved()
        {
            _presetBasedMeco.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            _modelInputDictionary = new Dictionary<MecoModelInputSource, IModelInputMecoPreset>();
            foreach (var preset in _presetBasedMeco.MecoPresets)
            {
                _modelInputDictionary.Add(preset.Key, preset.Value);
            }
            if (_streamingMeco?.StreamingMecoInputs != null)
            {
                _modelInputDictionary.Add(_streamingMeco.StreamingMecoInputs.ModelInputSource, _streamingMeco.StreamingMecoInputs);
                _streamingMeco.StreamingMecoInputs.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Example: a detected level of -30, a gain of 25 and a threshold of -10 give a gain of 20.
        /// A source with no preset throws KeyNotFoundException.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            var levels = intermediateModelData?.MecoGainStageInput;
            if (levels == null)
            {
                return input;
            }

            var preset = _modelInputDictionary[modelInputSource];
            var mecoDefinition = _modelSpectrumProvider.GetMECOSpectrumDefinition();
            var thresholds = new Spectrum(preset.OCLThreshold, mecoDefinition).AdaptTo(input.Definition);
            levels = levels.AdaptTo(input.Definition);
            var result = new double[input.Count];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = Math.Min(input.GetLevel(i), thresholds.GetLevel(i) - levels.GetLevel(i));
            }

            if (preset.IsWideBandOclEnabled)
            {
                var weights = new Spectrum(_constantSet.GetConstant<IWidebandOCLChannelWeight24>(ConstantTargets.Broadband).Values, mecoDefinition)
                    .AdaptTo(input.Definition);
                for (var i = 0; i < result.Length; i++)
                {
                    result[i] = Math.Min(result[i], thresholds.GetLevel(i) + weights.GetLevel(i) - intermediateModelData.TotalInputLevel);
                }
            }

            return new Spectrum(result, input.Definition);
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var output = new DigitalInstrumentValues();
            output.Add("OCL", _modelInputDictionary[MecoModelInputTypeExtensions.ToMecoModelInputSource(0)].OCLThreshold);
            return output;
        }

        /// <summary>
        /// A stage sharing this stage's constants and spectrum provider but limiting by the given
        /// settings.
        /// </summary>
        public OCLChannelGainStage CreatePlaceholder(IModelInputMeco mecValues, IModelInputMecoStreaming streamingMeco = null)
        {
            var placeholder = new OCLChannelGainStage
            {
                _presetBasedMeco = mecValues,
                _streamingMeco = streamingMeco,
                _constantSet = _constantSet,
                _modelSpectrumProvider = _modelSpectrumProvider,
            };
            placeholder.OnDependenciesResolved();
            return placeholder;
        }
    }
}
