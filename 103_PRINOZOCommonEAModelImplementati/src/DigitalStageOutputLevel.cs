using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;
using System;

namespace PRINOZO.Common.EAModel.Implementation
{
	/// <summary>
	/// Calculates the level provided from firmware output to the digital stage output.  
	/// This is coming from model, not from MicOut, so we need to zero out any digital instrument input
	/// </summary>
	public class DigitalStageOutputLevel : IModelCalculation, IModelChangeNotifier
	{
		[NeedsDependency]
		private IModelInputLimitToSystemSaturation _limitProvider;

		[NeedsDependency]
		private IModelStageCollection _fullModel;

		private IModelCalculation _calculation;

		public event EventHandler<ModelChangedEventArgs> ModelChanged;

		private IModelCalculation Calculation
		{
			get
			{
				if (_calculation == null)
				{
					// Starts at the digital instrument output, so the result shows only the
					// model's own contribution.
					_calculation = _fullModel.SubModel(ModelStageType.DigitalInstrumentOut, ModelStageType.DigStageOut);
					_calculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
				}
				return _calculation;
			}
		}

		public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
		{
			// Saturation prevention is switched off while calculating and restored afterwards
			var preventSaturation = _limitProvider.PreventSaturation;
			// Saturation limiting is off during the calculation and always restored, even when the
			// calculation throws.
			_limitProvider.PreventSaturation = false;
			try
			{

				// An empty spectrum on the input's grid is passed in, so no digital instrument
				// input level is carried into the result.
				Spectrum s = new Spectrum(input.Definition);
				return Calculation.ProcessTowardsEar(s, modelInputSource, ref intermediateModelData);
			}
			finally
			{
				_limitProvider.PreventSaturation = preventSaturation;
			}
		}
		
		public DigitalInstrumentValues GetCurrentModelInputs()
		{
			return Calculation.GetCurrentModelInputs();
		}
	}
}
