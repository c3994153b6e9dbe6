using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Implementation
{
	/// <summary>
	/// Calculation of the model result from firmware input to the receiver input
	/// </summary>
	public class FirmwareInputToReceiverInput : IModelCalculation, IModelChangeNotifier
	{
		[NeedsDependency]
		private IModelStageCollection _fullModel;

		private IModelCalculation _calculation;

		public event System.EventHandler<ModelChangedEventArgs> ModelChanged;

		private IModelCalculation Calculation
		{
			get
			{
				if (_calculation == null)
				{
					// Runs from digital instrument input through the model correction, whose output
					// is the receiver input.
					_calculation = _fullModel.SubModel(ModelStageType.DigitalInstrumentIn, ModelStageType.EarStage);
					_calculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
				}
				return _calculation;
			}
		}

		public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
		{
			return Calculation.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData);
		}

		public DigitalInstrumentValues GetCurrentModelInputs()
		{
			return Calculation.GetCurrentModelInputs();
		}
	}
}
