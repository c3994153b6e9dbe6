/*
 * Computes detector levels for a level given at firmware input. The digital instrument input stage
 * runs first, and its output is subtracted from the requested level. That difference is fed
 * through the sub-model from digital instrument input to the WDRC trace stage. The broadband
 * variant does this once for the whole spectrum. The pure-tone variant repeats it for each tone
 * and keeps the highest value of each result. Both stages are built lazily and forward their
 * change notices.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Implementation
{
	public abstract class FirmwareInputToDetectorLevel : IModelCalculation, IModelChangeNotifier
	{
		[NeedsDependency]
		private IModelStageCollection _fullModel;

		private IModelCalculation _calculation;
		private IModelCalculation _firmwareInputStage;

		public abstract Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData);
		public event EventHandler<ModelChangedEventArgs> ModelChanged;

		private IModelCalculation Calculation
		{
			get
			{
				if (_calculation == null)
				{
					_calculation = _fullModel.SubModel(ModelStageType.DigitalInstrumentIn, ModelStageType.WDRCTrace);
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

		protected Spectrum ProcessTowardsEarInternal(Spectrum input, MecoModelInputSource modelInputSource = MecoModelInputSource.Memory1)
		{
			// A fresh intermediate data object is used on every call, so neither override fills in
			// the caller's ref argument.
			var intermediateModelData = new IntermediateModelData();
			// A single tone is passed on as is; any other spectrum is replaced by one built from
			// its definition alone before the input stage runs.
			var digitalStageOutInput = input.IsSingleTone ? input : new Spectrum(input.Definition);
			var firmwareInputDigitalOutput = FirmwareInputStage.ProcessTowardsEar(digitalStageOutInput, modelInputSource, ref intermediateModelData);
			// A target of 60 with a stage output of -10 feeds 70 into the sub-model; the same
			// intermediate data carries over from the first call.
			return Calculation.ProcessTowardsEar(input - firmwareInputDigitalOutput, modelInputSource, ref intermediateModelData);
		}

		public DigitalInstrumentValues GetCurrentModelInputs()
		{
			var digitalInstrumentValues = new DigitalInstrumentValues();
			digitalInstrumentValues.AddRange(FirmwareInputStage.GetCurrentModelInputs());
			digitalInstrumentValues.AddRange(Calculation.GetCurrentModelInputs());
			return digitalInstrumentValues;
		}
	}

	public class FirmwareInputToDetectorLevelBroadband : FirmwareInputToDetectorLevel
	{
		public override Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
		{
			// The caller's source is passed on to the calculation.
			return ProcessTowardsEarInternal(input, modelInputSource);
		}
	}

	public class FirmwareInputToDetectorLevelPuretone : FirmwareInputToDetectorLevel
	{
		public override Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
		{
			var levels = new List<double>();
			foreach (var tone in input.Tones)
			{
				var toneSpectrum = new Spectrum(new[] { tone.Level }, new SpectrumDefinition(new[] { tone.Frequency }));
				// Each tone becomes a one-band spectrum at its own frequency, so the stage output
				// is computed for that tone alone; only the largest value is kept, giving one
				// level per input tone.
				levels.Add(ProcessTowardsEarInternal(toneSpectrum, modelInputSource).Max(t => t.Value));
			}
			return new Spectrum(levels, input.Definition);
		}
	}
}
