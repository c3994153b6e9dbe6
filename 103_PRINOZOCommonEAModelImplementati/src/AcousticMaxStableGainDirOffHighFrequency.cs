using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Model stage for the high-frequency directional-off mode. It adds the DirOffHighFrequency
    /// stable digital gain limit to the analog response of a tone at each MECO frequency.
    /// </summary>
    public class AcousticMaxStableGainDirOffHighFrequency : IModelCalculation, IModelChangeNotifier, IDependencyResolutionListener
    {
        /// <summary>
        /// Optional so the stage can still be built without the limits. ProcessTowardsEar then
        /// throws, and GetCurrentModelInputs leaves its curve out.
        /// </summary>
        [NeedsDependency(Required = false)]
        readonly IModelInputFBCMaxStableGain _fbcMaxStableGain;

        [NeedsDependency] IFullAnalogWithoutSaturationModelCalculation _fullAnalogWithoutSaturation;
        [NeedsDependency] IModelSpectrumProvider _modelSpectrumProvider;
        
        /// <summary>
        /// Forwards analog-path and limit changes as this stage's ModelChanged, but only when the
        /// limit source is present.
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
            // The key differs from the DirOff stage by the HF part, so both curves can sit in one
            // inputs file without clashing.
            ParameterIdentifier fbcMaxStableDirOff = "FBCMSGHFDirOff";
            if (_fbcMaxStableGain != null)
                inputs[fbcMaxStableDirOff] = _fbcMaxStableGain.DirOffHighFrequencyMaxStableDigitalGainCurve;
            return inputs;
        }

        /// <summary>
        /// The input spectrum is unused. Each call rebuilds the result from the MECO grid.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            if (_fbcMaxStableGain == null)
                throw new InvalidOperationException("You cannot use the MaxStableGain Model Calculations because the IModelInputFBCMaxStableGain dependency is missing.  You need to provide a concrete class which implements IModelInputFBCMaxStableGain and resolve the dependency either when constructing the FirmwareControl (in the RepositoryContainer parameter) or by resolving it by hand with the ModelCalculations collection at a later time (before calling this method).");

            SpectrumDefinition mecoSpectrum = _modelSpectrumProvider.GetMECOSpectrumDefinition();
            
            //If the Max Stable Gain Array doesn't exist, throw an exception (Not any more, it's not required)
            if (_fbcMaxStableGain.DirOffHighFrequencyMaxStableDigitalGainCurve == null || 
                _fbcMaxStableGain.DirOffHighFrequencyMaxStableDigitalGainCurve.Count == 0 ||
                _fbcMaxStableGain.DirOffHighFrequencyMaxStableDigitalGainCurve.All(v => v == 0)) {

                // Missing or all-zero limit data gives zeros at every MECO frequency instead of
                // throwing.
                return new Spectrum(Enumerable.Repeat(0.0, mecoSpectrum.Count), mecoSpectrum);
            }

            //If the Max Stable Gain Array isn't the right size, throw an exception
            if (_fbcMaxStableGain.DirOffHighFrequencyMaxStableDigitalGainCurve.Count != mecoSpectrum.Count)
                throw new InvalidOperationException("The IModelInputFBCMaxStableGain.DirOffHighFrequencyMaxStableDigitalGainCurve array must have either 0 or " + mecoSpectrum.Count + " values in it.  It has " + _fbcMaxStableGain.DirOffHighFrequencyMaxStableDigitalGainCurve.Count + " values.");

            //We need to weigh a tone at each frequency, so we go through the entire MECO Spectrum
            List<Tone> tones = new List<Tone>();
            // Any count other than zero or the MECO count was already rejected, so curve[i] lines
            // up with frequency i.
            for (int i = 0; i < mecoSpectrum.Count; i++) {
                // Zero-level probe tone: the analog output level is the analog gain, to which the
                // curve value in dB is added.
                Tone toneLevel = new Tone(mecoSpectrum[i], 0);

                //Process the tone through the full-analog section
                var toneProcessed = _fullAnalogWithoutSaturation.ProcessTowardsEar(new Spectrum(toneLevel), modelInputSource, ref intermediateModelData);

                //Calculate its new level using the MSG array
                toneLevel.Level = toneProcessed[mecoSpectrum[i]] + _fbcMaxStableGain.DirOffHighFrequencyMaxStableDigitalGainCurve[i];

                //Add the new tone to the stable gain
                tones.Add(toneLevel);
            }
            // One tone per MECO frequency, in grid order, matching curve index i.
            return new Spectrum(tones, mecoSpectrum);
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
