/*
 * Builds the omni-on maximum-stable-gain curve as an acoustic spectrum. For each frequency of the
 * model's spectrum definition, a 0-level tone is run through the analog calculation without
 * saturation, and that band's value from the digital gain curve is added to the result. The gain
 * curve comes from an optional input. Without that input, the reported inputs are empty and any
 * calculation throws. Change notices from both the analog calculation and the gain input are
 * re-raised as this object's own, but only when the gain input was resolved.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Implementation
{
	/// <summary>
	/// accoustic MSG with omni on 
	/// for the FBC stage
	/// </summary>
	public class AcousticMaxStableGainOmniOn : IModelCalculation, IModelChangeNotifier, IDependencyResolutionListener
	{
		/// <summary>
		/// Optional dependency that may stay null; each member checks it before use.
		/// </summary>
		[NeedsDependency(Required=false)]
		private readonly IModelInputFBCMaxStableGain _fbcMaxStableGain;
		[NeedsDependency]
		private IFullAnalogWithoutSaturationModelCalculation _fullAnalogWithoutSaturation;
		[NeedsDependency]
		private IModelSpectrumProvider _modelSpectrumProvider;

		// IModelChangeNotifier interface
		public event EventHandler<ModelChangedEventArgs> ModelChanged;

		public void OnDependenciesResolved()
		{
			if (_fbcMaxStableGain != null)
			{
				_fullAnalogWithoutSaturation.ModelChanged += 
					(sender, args) => ModelChanged?.Invoke(this, args);
				_fbcMaxStableGain.ModelChanged += 
					(sender, args) => ModelChanged?.Invoke(this, args);
			}
		}

		public DigitalInstrumentValues GetCurrentModelInputs()
		{
			return _fbcMaxStableGain == null ? new DigitalInstrumentValues() : new DigitalInstrumentValues
			{
				["FBCMSGOmniOn"] = _fbcMaxStableGain.OmniOnMaxStableDigitalGainCurve,
			};
		}

		public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
		{
			if (_fbcMaxStableGain == null)
			{
				throw new InvalidOperationException("You cannot use the MaxStableGain Model Calculations because the IModelInputFBCMaxStableGain dependency is missing.  You need to provide a concrete class which implements IModelInputFBCMaxStableGain and resolve the dependency either when constructing the FirmwareControl (in the RepositoryContainer parameter) or by resolving it by hand with the ModelCalculations collection at a later time (before calling this method).");
			}
			var spectrumDefinition = _modelSpectrumProvider.GetMECOSpectrumDefinition();
			// A missing, empty or all-zero curve gives a spectrum of zeros, one per band, without
			// running the analog calculation.
			if (_fbcMaxStableGain.OmniOnMaxStableDigitalGainCurve == null || _fbcMaxStableGain.OmniOnMaxStableDigitalGainCurve.Count == 0 || _fbcMaxStableGain.OmniOnMaxStableDigitalGainCurve.All(v => v == 0))
			{
				return new Spectrum(Enumerable.Repeat(0d, spectrumDefinition.Count), spectrumDefinition);
			}
			// Otherwise the curve must hold exactly one value per band so that index i below lines
			// up with spectrumDefinition[i]; a definition of 24 bands needs 24 values.
			if (_fbcMaxStableGain.OmniOnMaxStableDigitalGainCurve.Count != spectrumDefinition.Count)
			{
				throw new InvalidOperationException("The IModelInputFBCMaxStableGain.OmniOnMaxStableDigitalGainCurve array must have either 0 or " + spectrumDefinition.Count + " values in it.  It has " + _fbcMaxStableGain.OmniOnMaxStableDigitalGainCurve.Count + " values.");
			}


			var tones = new List<Tone>();
			for (var i = 0; i < spectrumDefinition.Count; i++)
			{
				// Each band is probed with a 0-level tone, so the analog result at that frequency
				// is the band's gain alone, for example 25; a curve value of 10 then makes the
				// tone level 35.
				var tone = new Tone(spectrumDefinition[i], 0);
				var firmwareInput = _fullAnalogWithoutSaturation.ProcessTowardsEar(new Spectrum(tone), modelInputSource, ref intermediateModelData);
				tone.Level = firmwareInput[spectrumDefinition[i]] + _fbcMaxStableGain.OmniOnMaxStableDigitalGainCurve[i];
				tones.Add(tone);
			}

			return new Spectrum(tones, spectrumDefinition);
		}
	}
}
