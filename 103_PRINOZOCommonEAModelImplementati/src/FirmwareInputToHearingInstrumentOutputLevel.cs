/*
 * Turns a level given at firmware input into the level at the receiver output. The digital
 * instrument input stage output is subtracted from the input, and the result goes through the
 * sub-model up to the digital instrument output. In each band, the receiver sensitivity, adapted
 * to the input's frequencies, and a constant sensitivity reference are then added. Change notices
 * come from the receiver data once dependencies resolve, and from each lazily built stage after
 * first use.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using System;
using System.Linq;

namespace PRINOZO.Common.EAModel.Implementation
{
	public class FirmwareInputToHearingInstrumentOutputLevel : IModelCalculation, IModelChangeNotifier, IDependencyResolutionListener
	{
		[NeedsDependency]
		private IConstantSet _constantSet;
		[NeedsDependency]
		private IModelInputReceiverData _receiverDataProvider;
		[NeedsDependency]
		private IModelStageCollection _fullModel;
		private IModelCalculation _calculation;
		private IModelCalculation _firmwareInputStage;

		// IModelChangeNotifier interface
		public event EventHandler<ModelChangedEventArgs> ModelChanged;

		public void OnDependenciesResolved()
		{
			_receiverDataProvider.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
		}

		private IModelCalculation Calculation
		{
			get
			{
				if (_calculation == null)
				{
					_calculation = _fullModel.SubModel(ModelStageType.DigitalInstrumentIn, ModelStageType.DigitalInstrumentOut);
					_calculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
				}
				return _calculation;
			}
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
			// A single tone is probed as given; any other spectrum is replaced by one built from
			// its definition alone before the input stage runs.
			var firmwareInput = input.IsSingleTone ? input : new Spectrum(input.Definition);
			var digitalOut = FirmwareInputStage.ProcessTowardsEar(firmwareInput, modelInputSource, ref intermediateModelData);

			var receiverSensitivityReference = _constantSet.GetConstant<IReceiverSensitivityReference>(ConstantTargets.ReceiverSensitivity).Value;
			var receiverSensitivity = _receiverDataProvider.ReceiverSensitivity.AdaptTo(input.Definition);

			// Input minus the input stage's output is fed forward, so 60 minus -10 gives 70;
			// intermediateModelData passes through both calls in this order.
			var dbSpl = Calculation.ProcessTowardsEar(input - digitalOut, modelInputSource, ref intermediateModelData);
			var receiverOut = dbSpl.ValuesList.ToArray();
			for (int i = 0; i < receiverOut.Length; i++)
			{
				// Index i relies on the sensitivity having been adapted to input.Definition above;
				// a band value of 20 with sensitivity 100 and reference 10 becomes 130.
				receiverOut[i] += receiverSensitivity.GetLevel(i) + receiverSensitivityReference;
			}
			return new Spectrum(receiverOut, input.Definition);
		}

		public DigitalInstrumentValues GetCurrentModelInputs()
		{
			var digitalInstrumentValues = new DigitalInstrumentValues();
			// Reports the same constant and receiver sensitivity that ProcessTowardsEar adds to
			// each band.
			digitalInstrumentValues.Add("Receiver Sensitivity Reference Constant", _constantSet.GetConstant<IReceiverSensitivityReference>(ConstantTargets.ReceiverSensitivity).Value);
			digitalInstrumentValues.Add("Receiver Sensitivity", _receiverDataProvider.ReceiverSensitivity);
			digitalInstrumentValues.AddRange(FirmwareInputStage.GetCurrentModelInputs());
			digitalInstrumentValues.AddRange(Calculation.GetCurrentModelInputs());
			return digitalInstrumentValues;
		}
	}
}
