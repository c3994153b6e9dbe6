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
    /// Model stage for the omni-off mode, built on the OmniOff stable digital gain limit curve.
    /// </summary>
    public class AcousticMaxStableGainOmniOff : IModelCalculation, IModelChangeNotifier, IDependencyResolutionListener
    {
        /// <summary>
        /// Optional so the stage can still be built without the limits. ProcessTowardsEar then
        /// throws, and GetCurrentModelInputs leaves the curve out.
        /// </summary>
        [NeedsDependency(Required = false)]
        readonly IModelInputFBCMaxStableGain _fbcMaxStableGain;

        [NeedsDependency] IFullAnalogWithoutSaturationModelCalculation _fullAnalogWithoutSaturation;
        [NeedsDependency] IModelSpectrumProvider _modelSpectrumProvider;
        
        /// <summary>
        /// Change events are forwarded only when the limit source exists. Without it the stage only
        /// throws, so it has nothing to report.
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
            ParameterIdentifier fbcMaxStableOmniOff = "FBCMSGOmniOff";
            if (_fbcMaxStableGain != null)
                inputs[fbcMaxStableOmniOff] = _fbcMaxStableGain.OmniOffMaxStableDigitalGainCurve;
            return inputs;
        }

        /// <summary>
        /// The input spectrum is ignored. The result is rebuilt from the MECO grid on each call.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            if (_fbcMaxStableGain == null)
                throw new InvalidOperationException("You cannot use the MaxStableGain Model Calculations because the IModelInputFBCMaxStableGain dependency is missing.  You need to provide a concrete class which implements IModelInputFBCMaxStableGain and resolve the dependency either when constructing the FirmwareControl (in the RepositoryContainer parameter) or by resolving it by hand with the ModelCalculations collection at a later time (before calling this method).");

            SpectrumDefinition mecoSpectrum = _modelSpectrumProvider.GetMECOSpectrumDefinition();
            
            //If the Max Stable Gain Array doesn't exist, throw an exception (Not any more, it's not required)
            if (_fbcMaxStableGain.OmniOffMaxStableDigitalGainCurve == null || 
                _fbcMaxStableGain.OmniOffMaxStableDigitalGainCurve.Count == 0 ||
                _fbcMaxStableGain.OmniOffMaxStableDigitalGainCurve.All(v => v == 0)) {

                // A null, empty or all-zero curve is read as no limit data, and the result is
                // zeros at every MECO frequency.
                return new Spectrum(Enumerable.Repeat(0.0, mecoSpectrum.Count), mecoSpectrum);
            }

            //If the Max Stable Gain Array isn't the right size, throw an exception
            if (_fbcMaxStableGain.OmniOffMaxStableDigitalGainCurve.Count != mecoSpectrum.Count)
                throw new InvalidOperationException("The IModelInputFBCMaxStableGain.OmniOffMaxStableDigitalGainCurve array must have either 0 or " + mecoSpectrum.Count + " values in it.  It has " + _fbcMaxStableGain.OmniOffMaxStableDigitalGainCurve.Count + " values.");

            //We need to weigh a tone at each frequency, so we go through the entire MECO Spectrum
            List<Tone> tones = new List<Tone>();
            // Each frequency is probed on its own through the analog path, and the limit curve is
            // indexed in parallel with the grid.
            for (int i = 0; i < mecoSpectrum.Count; i++) {
                // Zero-level tone, so the output level is the analog gain. Example: 10 plus a
                // curve value of 18 gives 28.
                Tone toneLevel = new Tone(mecoSpectrum[i], 0);

                //Process the tone through the full-analog section
                var toneProcessed = _fullAnalogWithoutSaturation.ProcessTowardsEar(new Spectrum(toneLevel), modelInputSource, ref intermediateModelData);

                //Calculate its new level using the MSG array
                toneLevel.Level = toneProcessed[mecoSpectrum[i]] + _fbcMaxStableGain.OmniOffMaxStableDigitalGainCurve[i];

                //Add the new tone to the stable gain
                tones.Add(toneLevel);
            }
            // One tone per MECO frequency, in grid order, matching curve index i.
            return new Spectrum(tones, mecoSpectrum);
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

    }
}
