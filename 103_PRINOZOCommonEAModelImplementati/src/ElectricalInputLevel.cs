using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;
using System;

namespace PRINOZO.Common.EAModel.Implementation
{
	/// <summary>
	/// Calculates the level of the sweep provided from a microphone.
	/// This level is measured AFTER MicOut, at Firmware input. Only relevant microphone calibration or alike having 
	/// influence on the position of the channel center. Sweep according the channel center
	/// </summary>
	public class ElectricalInputLevel : IModelCalculation, IModelChangeNotifier, IDependencyResolutionListener
	{
		/// <summary>
		/// Rebindable, so the calibration can be swapped after resolution. The event hook below
		/// stays on the instance that was present when dependencies were resolved.
		/// </summary>
		[NeedsDependency(Rebindable = true)]
		private readonly IMicrophoneCalibration _microphoneCalibration;
		[NeedsDependency]
		private IModelStageCollection _fullModel;

		private IModelCalculation _firmwareInputStage;

		// IModelChangeNotifier
		public event EventHandler<ModelChangedEventArgs> ModelChanged;

		public void OnDependenciesResolved()
		{
			// A calibration change is forwarded as a model change, because it moves the level seen
			// at firmware input.
			_microphoneCalibration.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
		}

		private IModelCalculation FirmwareInputStage
		{
			get
			{
				if (_firmwareInputStage == null)
				{
					_firmwareInputStage = _fullModel.GetStage(ModelStageType.DigitalInstrumentIn);
					_firmwareInputStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
				}
				return _firmwareInputStage;
			}
		}
		// IModelCalculation interface
		public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
		{
			// Only the firmware input stage is applied, so the result is the level measured after
			// MicOut.
			return FirmwareInputStage.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData);
		}

		public DigitalInstrumentValues GetCurrentModelInputs()
		{
			var digitalInstrumentValues = new DigitalInstrumentValues();
			// The calibration is reported with the stage inputs even though it is not passed into
			// the calculation here.
			digitalInstrumentValues.Add("Microphone Calibration", _microphoneCalibration.Value);
			digitalInstrumentValues.AddRange(FirmwareInputStage.GetCurrentModelInputs());
			return digitalInstrumentValues;
		}
	}
}
