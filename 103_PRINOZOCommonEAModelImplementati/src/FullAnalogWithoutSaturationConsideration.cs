/*
 * Computes the acoustic level at the ear for a single pure tone by adding up per-stage
 * contributions instead of chaining the stages, with the saturation limit switched off for the
 * duration. The microphone sensitivity at the tone's frequency, minus a hidden reference constant,
 * gives a digital level. The firmware input stage is run at that level raised by a fixed amount to
 * read off its gain, and the receiver and acoustic output stages are run on a zero-level spectrum
 * to get their offsets. Stages are fetched lazily from the injected stage collection, and their
 * change events, like the microphone data's, are re-raised as this object's ModelChanged.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using System;
using System.Linq;

namespace PRINOZO.Common.EAModel.Implementation
{
    public class FullAnalogWithoutSaturationConsideration : IFullAnalogWithoutSaturationModelCalculation, IDependencyResolutionListener
    {
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Added to the digital level before the firmware stage runs, so its gain is measured at
        /// this raised level; the same amount is subtracted from the stage's output, so it does not
        /// appear in the result.
        /// </summary>
        private const double SoftInputLevel = 50;

        [NeedsDependency]
        private readonly IConstantSet _constantSet;

        [NeedsDependency]
        private readonly IModelInputMicrophoneData _microphoneData;

        [NeedsDependency]
        private IModelInputLimitToSystemSaturation _limitProvider;

        [NeedsDependency]
        private IModelStageCollection _fullModel;
        private IModelCalculation _firmwareInputStage;
        private IModelCalculation _receiverInputStage;
        private IModelCalculation _acousticOutputStage;

        /// <summary>
        /// Forwards microphone-data changes only once the injected fields are set; doing this in
        /// the constructor would hit a null field.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _microphoneData.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Built on first use and then cached, so the forwarding handler is attached once per
        /// cached stage.
        /// </summary>
        private IModelCalculation FirmwareInputStage
        {
            get
            {
                if (_firmwareInputStage == null)
                {
                    _firmwareInputStage = _fullModel.GetStage(ModelStageType.FirmwareInput);
                    _firmwareInputStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _firmwareInputStage;
            }
        }

        private IModelCalculation ReceiverInputStage
        {
            get
            {
                if (_receiverInputStage == null)
                {
                    _receiverInputStage = _fullModel.GetStage(ModelStageType.ReceiverInput);
                    _receiverInputStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _receiverInputStage;
            }
        }

        private IModelCalculation AcousticOutputStage
        {
            get
            {
                if (_acousticOutputStage == null)
                {
                    _acousticOutputStage = _fullModel.GetStage(ModelStageType.AcousticOutput);
                    _acousticOutputStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _acousticOutputStage;
            }
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            if (!input.IsSingleTone)
            {
                throw new InvalidOperationException("Spectrum must be puretone");
            }
            if (_microphoneData.MicrophoneSensitivity == null)
            {
                throw new InvalidOperationException("MicrophoneSensitivity cannot be null.");
            }

            // The flag is saved and put back in the finally block, so the shared limit provider is
            // left as it was found, even when a stage throws.
            var previousLimit = _limitProvider.PreventSaturation;
            _limitProvider.PreventSaturation = false;
            
            try
            {
                var measureMicLevel = _constantSet.GetConstant<IMicrophoneLevelUsedToMeasureDbv>(ConstantTargets.HiddenConstants);

                // Only the tone's frequency is used; the input level itself never enters the
                // result.
                var fq = input.First().Key;
                var definition = new SpectrumDefinition(new[] { fq });

                // A single zero level at the tone's frequency; what the receiver and acoustic
                // stages return for it is added as their offset.
                var emptySpectrum = new Spectrum(new double[1], definition);
                var sensitivity = _microphoneData.MicrophoneSensitivity[fq];
                // Example: sensitivity 10 and constant 4 give a digital level of 6, which becomes
                // 56 for the firmware stage; an output of 76 gives a gain of 20.
                var digitalLevel = sensitivity - measureMicLevel.Value;

                var digitalLevelAfterMic = digitalLevel + SoftInputLevel;
                var gain = FirmwareInputStage.ProcessTowardsEar(new Spectrum(new[] { digitalLevelAfterMic }, definition), modelInputSource, ref intermediateModelData)[fq] - digitalLevelAfterMic;

                var receiverOut = ReceiverInputStage.ProcessTowardsEar(emptySpectrum, modelInputSource, ref intermediateModelData);
                var acoustOut = AcousticOutputStage.ProcessTowardsEar(emptySpectrum, modelInputSource, ref intermediateModelData);

                // Continuing the example: with a receiver output of 5 and an acoustic output of 3,
                // the level at the ear is 6 + 20 + 5 + 3 = 34.
                var acousticLevel = digitalLevel + gain + receiverOut[fq] + acoustOut[fq];
                return new Spectrum(new[] { acousticLevel }, definition);
            }
            finally
            {
                _limitProvider.PreventSaturation = previousLimit;
            }
        }

        /// <summary>
        /// Reports the reference constant and the sensitivity under fixed labels, followed by the
        /// receiver and acoustic output stages' own inputs.
        /// </summary>
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var res = new DigitalInstrumentValues();
            res.Add("MicrophoneLevelUsedToMeasureDbv", _constantSet.GetConstant<IMicrophoneLevelUsedToMeasureDbv>(ConstantTargets.HiddenConstants).Value);
            res.Add("Microphone Sensitivity", _microphoneData.MicrophoneSensitivity);
            res.AddRange(ReceiverInputStage.GetCurrentModelInputs());
            res.AddRange(AcousticOutputStage.GetCurrentModelInputs());
            return res;
        }
    }
}
