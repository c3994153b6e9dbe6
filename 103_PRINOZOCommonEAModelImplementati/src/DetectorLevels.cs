/*
 * Runs the model from the digital instrument input stage through the WDRC trace stage, passing
 * both the calculation and the input report to that sub-model.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace PRINOZO.Common.EAModel.Implementation
{
	public class DetectorLevels : IDetectorLevelsModelCalculation
	{
		[NeedsDependency]
		private IModelStageCollection _fullModel;

		private IModelCalculation _calculation;

		public event EventHandler<ModelChangedEventArgs> ModelChanged;

		private IModelCalculation Calculation
		{
			get
			{
				// The sub-model is built on first use and then reused. Its change handler is
				// attached only then, so ModelChanged cannot fire before Calculation has been read
				// once.
				if (_calculation == null)
				{
					_calculation = _fullModel.SubModel(ModelStageType.DigitalInstrumentIn, ModelStageType.WDRCTrace);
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
