/*
 * Computes a modeled maximum-output spectrum at the ear from injected receiver, plumbing, channel
 * and MECO data. Dependencies arrive through NeedsDependency fields, and OnDependenciesResolved
 * must run before ProcessTowardsEar because it builds the lookup of MECO inputs by source.
 * ProcessTowardsEar works on a coarse grid of channel centers plus two edge points, then resamples
 * the result onto the model's input frequencies. GetCurrentModelInputs exposes the raw inputs for
 * inspection, and ModelChanged accepts subscribers without ever notifying them.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    public class MaxOutputCalculation :
        IModelCalculation, IModelChangeNotifier, IDependencyResolutionListener
    {
        public MaxOutputCalculation(bool doesSystemSaturationIncludeHearClear2,
            IMaxOutputSpectrumDefinitionProvider maxOutputSpectrumDefinitionProvider)
        {
            // The provider is checked for null here so a missing provider fails at construction
            // rather than on the first calculation.
            _maxOutputSpectrumDefinitionProvider = maxOutputSpectrumDefinitionProvider.ThrowIfNull(nameof(maxOutputSpectrumDefinitionProvider));
            _doesSystemSaturationIncludeHearClear2 = doesSystemSaturationIncludeHearClear2;
        }

        public void OnDependenciesResolved()
        {
            // ToDictionary throws if two presets share a ModelInputSource, and the Add below
            // throws if the streaming source repeats a preset's source.
            _modelInputDictionary = _mecoFeature.FeaturePresets.ToDictionary(p => p.ModelInputSource, p => p as IModelInputMecoPreset);
            if (_streamingMeco?.StreamingMecoInputs != null)
            {
                _modelInputDictionary.Add(_streamingMeco.StreamingMecoInputs.ModelInputSource, _streamingMeco.StreamingMecoInputs);
            }
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            var channelCenterSpectrumDefinition = _maxOutputSpectrumDefinitionProvider.GetChannelCenterSpectrumDefinition();
            // The grid is the lowest model input frequency, then each channel center, then the
            // product bandwidth, so N channel centers give N+2 points.
            var adaptationSpectrumDefinition = new SpectrumDefinition(
                new[] { ModelSpectrumProvider.GetInputSpectrumDefinition().Frequencies.First() }.Concat(channelCenterSpectrumDefinition.Frequencies).Concat(new[] { _channelConfiguration.GetProductBandwidthInHz() }));

            if (!_modelInputDictionary.TryGetValue(modelInputSource, out var modelInput))
                throw new InvalidOperationException($"No meco controls found for specified input source of {modelInputSource}.");

            var oclCurrentValues = modelInput.OCLThreshold;
            // Per-channel headroom is the maximum OCL threshold minus the current one; for
            // example, a maximum of 10 and a current value of 4 give 6.
            var oclMecoChannelValues = modelInput.OclThresholdMaximumValue.Select((v, i) => v - oclCurrentValues[i]).ToList();
            // The first and last headroom values are repeated at the two edge points so there is
            // one value per grid point. The OCL lists therefore need one entry per channel center.
            // Negative headroom is clamped to zero, so a current value of 12 against a maximum of
            // 10 contributes 0.
            var systemSaturationEffect = new Spectrum(new[] { oclMecoChannelValues.First() }.Concat(oclMecoChannelValues).Concat(new[] { oclMecoChannelValues.Last() })
                .Select(x => Math.Max(0.0, x)), adaptationSpectrumDefinition);

            var systemSaturation = _receiverData.SystemSaturation.AdaptWithInterpolation(adaptationSpectrumDefinition);
            // With MPO boost switched on, the OCL plus saturation curve replaces the standard one,
            // and missing OCL plus data is an error rather than a silent fallback.
            if (_mecoFeature.IsMpoBoostEnabled != null && _mecoFeature.IsMpoBoostEnabled.Position)
            {
                if (_receiverDataOclPlus == null || _receiverDataOclPlus.SystemSaturationOclPlus == null)
                {
                    throw new InvalidOperationException("No OCL plus data found for MPO boost device");
                }
                systemSaturation = _receiverDataOclPlus.SystemSaturationOclPlus.AdaptWithInterpolation(adaptationSpectrumDefinition);
            }
            var plumbingEffect = _acousticPlumbingGain.AcousticPlumbingItemGain == null ? new Spectrum(adaptationSpectrumDefinition) : _acousticPlumbingGain.AcousticPlumbingItemGain.AdaptWithInterpolation(adaptationSpectrumDefinition);
            // When the saturation curve already contains the HearClear2 response, a default
            // spectrum on the grid is used instead so it is not added twice.
            var hearClear2Effect = _doesSystemSaturationIncludeHearClear2 ? new Spectrum(adaptationSpectrumDefinition) : _receiverData.GetHearClear2Response(adaptationSpectrumDefinition);

            // For example, saturation 110, headroom 6, plumbing 2 and HearClear2 1 give 107 at a
            // grid point. An Akima spline then resamples this onto the model input frequencies.
            var combinedReceiverData = (systemSaturation - systemSaturationEffect + plumbingEffect + hearClear2Effect)
                .AdaptWithInterpolation(ModelSpectrumProvider.GetInputSpectrumDefinition(), InterpolationAlgorithm.AkimaSpline);

            return combinedReceiverData;

        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var currentInputs = new DigitalInstrumentValues
            {
                { "Receiver Sensitivity", _receiverData.ReceiverSensitivity },
                { "System Saturation", _receiverData.SystemSaturation },
                { "Acoustic Plumbing Gain", _acousticPlumbingGain.AcousticPlumbingItemGain },
                { "Hear Clear 2 Offset", _receiverData.HearClear2Response }
            };

            // The OCL plus entry is listed only when that optional dependency was resolved.
            if (_receiverDataOclPlus != null)
            {
                currentInputs.Add("System Saturation OCL Plus", _receiverDataOclPlus.SystemSaturationOclPlus);
            }

            return currentInputs;
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged
        {
            // Handlers are discarded, so subscribers never receive change notifications from this
            // class.
            add { }
            remove { }
        }

        [NeedsDependency]
        private readonly IModelInputReceiverData _receiverData;
        /// <summary>
        /// This dependency is optional and may stay null. ProcessTowardsEar needs it only when MPO
        /// boost is on.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IModelInputOclPlusSystemSaturation _receiverDataOclPlus;
        [NeedsDependency]
        private readonly IModelInputAcousticPlumbingData _acousticPlumbingGain;
        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider;
        private IModelSpectrumProvider ModelSpectrumProvider
        {
            get
            {
                // Raises a descriptive error if the dependency was not resolved, instead of a null
                // reference failing deeper in the calculation.
                if (_modelSpectrumProvider == null)
                {
                    throw new InvalidOperationException("Model spectrum provider dependency has not been resolved.");
                }

                return _modelSpectrumProvider;
            }
        }
        [NeedsDependency]
        private readonly IChannelConfiguration _channelConfiguration;
        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;
        /// <summary>
        /// This dependency is optional and may be rebound. Its inputs join the lookup only when
        /// OnDependenciesResolved runs.
        /// </summary>
        [NeedsDependency(Required = false, Rebindable = true)]
        private IModelInputMecoStreaming _streamingMeco;
        /// <summary>
        /// The lookup stays null until OnDependenciesResolved runs.
        /// </summary>
        private Dictionary<MecoModelInputSource, IModelInputMecoPreset> _modelInputDictionary;

        private readonly bool _doesSystemSaturationIncludeHearClear2;
        private readonly IMaxOutputSpectrumDefinitionProvider _maxOutputSpectrumDefinitionProvider;
    }
}
