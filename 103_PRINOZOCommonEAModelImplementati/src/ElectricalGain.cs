/*
 * Wraps the model span from the digital instrument input stage to the digital instrument output
 * stage as one calculation. Spectra and the input report go straight to that sub-model, and its
 * change notices are re-raised with this object as sender.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace PRINOZO.Common.EAModel.Implementation
{
	/// <summary>
	/// Calculates the model from firmware input (EQ block output) till digital instrument output (AGCO out).
	/// </summary>
	public class ElectricalGain : IModelCalculation, IModelChangeNotifier
	{
		[NeedsDependency]
		private IModelStageCollection _fullModel;

		private IModelCalculation _calculation;

		// IModelChangeNotifier
		public event EventHandler<ModelChangedEventArgs> ModelChanged;

		private IModelCalculation Calculation
		{
			get
			{
				// Created on first access and cached, so the change handler is attached once, at
				// that moment.
				if (_calculation == null)
				{
					_calculation = _fullModel.SubModel(ModelStageType.DigitalInstrumentIn, ModelStageType.DigitalInstrumentOut);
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
