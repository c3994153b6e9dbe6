using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Model stage for the high-frequency directional-on mode, built on the DirOnHighFrequency
    /// limit curve.
    /// </summary>
    public class AcousticMaxStableGainDirOnHighFrequency : IModelCalculation, IModelChangeNotifier, IDependencyResolutionListener
    {
        /// <summary>
        /// Optional so the stage can still be built without the limits. ProcessTowardsEar then
        /// throws, and GetCurrentModelInputs omits the curve.
        /// </summary>
        [NeedsDependency(Required = false)]
        readonly IModelInputFBCMaxStableGain _fbcMaxStableGain;

        [NeedsDependency] IFullAnalogWithoutSaturationModelCalculation _fullAnalogWithoutSaturation;
        [NeedsDependency] IModelSpectrumProvider _modelSpectrumProvider;
        
        /// <summary>
        /// Forwards change events from both sources only when the limit source was resolved.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (_fbcMaxStableGain != null) {
                _fullAnalogWithoutSaturation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                _fbcMaxStableGain.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Provides the current model inputs within this calculation stage
        /// This is used when outputting the model inputs file
        /// </summary>
        /// <returns>A list of DigitalInstrumentValues to write to the file</returns>
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var inputs = new DigitalInstrumentValues();
            // The HF key keeps this curve separate from FBCMSGDirOn in the written inputs.
            ParameterIdentifier fbcMaxStableDirOn = "FBCMSGHFDirOn";
            if (_fbcMaxStableGain != null)
                inputs[fbcMaxStableDirOn] = _fbcMaxStableGain.DirOnHighFrequencyMaxStableDigitalGainCurve;
            return inputs;
        }

        /// <summary>
        /// The input spectrum is unused. The output has one tone for each MECO frequency.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            if (_fbcMaxStableGain == null)
                throw new InvalidOperationException("You cannot use the MaxStableGain Model Calculations because the IModelInputFBCMaxStableGain dependency is missing.  You need to provide a concrete class which implements IModelInputFBCMaxStableGain and resolve the dependency either when constructing the FirmwareControl (in the RepositoryContainer parameter) or by resolving it by hand with the ModelCalculations collection at a later time (before calling this method).");

            SpectrumDefinition mecoSpectrum = _modelSpectrumProvider.GetMECOSpectrumDefinition();
            
            //If the Max Stable Gain Array doesn't exist, throw an exception (Not any more, it's not required)
            if (_fbcMaxStableGain.DirOnHighFrequencyMaxStableDigitalGainCurve == null || 
                _fbcMaxStableGain.DirOnHighFrequencyMaxStableDigitalGainCurve.Count == 0 ||
                _fbcMaxStableGain.DirOnHighFrequencyMaxStableDigitalGainCurve.All(v => v == 0)) {

                // Missing or all-zero curve data gives a flat zero spectrum, not an error.
                return new Spectrum(Enumerable.Repeat(0.0, mecoSpectrum.Count), mecoSpectrum);
            }

            //If the Max Stable Gain Array isn't the right size, throw an exception
            if (_fbcMaxStableGain.DirOnHighFrequencyMaxStableDigitalGainCurve.Count != mecoSpectrum.Count)
                throw new InvalidOperationException("The IModelInputFBCMaxStableGain.DirOnHighFrequencyMaxStableDigitalGainCurve array must have either 0 or " + mecoSpectrum.Count + " values in it.  It has " + _fbcMaxStableGain.DirOnHighFrequencyMaxStableDigitalGainCurve.Count + " values.");

            //We need to weigh a tone at each frequency, so we go through the entire MECO Spectrum
            List<Tone> tones = new List<Tone>();
            // The curve must have exactly the MECO count, or the check above throws, so index i is
            // always in range.
            for (int i = 0; i < mecoSpectrum.Count; i++) {
                // Zero-level probe tone, so the stable gain is the analog gain plus the curve
                // value. Example: 8 plus 15 gives 23.
                Tone toneLevel = new Tone(mecoSpectrum[i], 0);

                //Process the tone through the full-analog section
                var toneProcessed = _fullAnalogWithoutSaturation.ProcessTowardsEar(new Spectrum(toneLevel), modelInputSource, ref intermediateModelData);

                //Calculate its new level using the MSG array
                toneLevel.Level = toneProcessed[mecoSpectrum[i]] + _fbcMaxStableGain.DirOnHighFrequencyMaxStableDigitalGainCurve[i];

                //Add the new tone to the stable gain
                tones.Add(toneLevel);
            }
            // One tone per MECO frequency, in grid order, matching curve index i.
            return new Spectrum(tones, mecoSpectrum);
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

    }
}
