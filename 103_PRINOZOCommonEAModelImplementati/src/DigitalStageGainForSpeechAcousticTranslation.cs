/*
 * Computes the gain from the microphone input up to the digital stage output, taken relative to
 * the firmware input level. The input goes through the mic stage and then the digital instrument
 * input stage to get the firmware input level. The sub-model from mic input to digital stage
 * output then runs on the original input, and the firmware input level is subtracted from its
 * result. All three calculations are created lazily, each attaching its change handler when first
 * built, and their inputs are reported together.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace PRINOZO.Common.EAModel.Implementation
{
	public class DigitalStageGainForSpeechAcousticTranslation : IModelCalculation, IModelChangeNotifier
	{
		private IModelCalculation _micOutStage;
		private IModelCalculation _firmwareInStage;
		private IModelCalculation _calculation;

		[NeedsDependency]
		private IModelStageCollection _fullModel;

		public event EventHandler<ModelChangedEventArgs> ModelChanged;

		private IModelCalculation Calculation
		{
			get
			{
				if (_calculation == null)
				{
					_calculation = _fullModel.SubModel(ModelStageType.MicInput, ModelStageType.DigStageOut);
					_calculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
				}
				return _calculation;
			}
		}
		
		private IModelCalculation MicOutStage
		{
			get
			{
				if (_micOutStage == null)
				{
					_micOutStage = _fullModel.GetStage(ModelStageType.MicInput);
					_micOutStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
				}
				return _micOutStage;
			}
		}

		private IModelCalculation FirmwareInStage
		{
			get
			{
				if (_firmwareInStage == null)
				{
					_firmwareInStage = _fullModel.GetStage(ModelStageType.DigitalInstrumentIn);
					_firmwareInStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
				}
				return _firmwareInStage;
			}
		}

		public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
		{
			var microphoneOut = MicOutStage.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData);
			var firmwareInput = FirmwareInStage.ProcessTowardsEar(microphoneOut, modelInputSource, ref intermediateModelData);
			// The sub-model is given the original input rather than microphoneOut because its span
			// starts at the mic stage itself; subtracting firmwareInput turns its output level
			// into a gain, so 90 minus 60 gives 30.
			return Calculation.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData) - firmwareInput;
		}

		public DigitalInstrumentValues GetCurrentModelInputs()
		{

			var ids = new DigitalInstrumentValues();
			ids.AddRange(MicOutStage.GetCurrentModelInputs());
			ids.AddRange(FirmwareInStage.GetCurrentModelInputs());
			ids.AddRange(Calculation.GetCurrentModelInputs());
			return ids;
		}
	}
}
