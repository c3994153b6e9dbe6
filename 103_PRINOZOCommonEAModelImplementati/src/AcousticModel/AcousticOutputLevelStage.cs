/*
 * Model stage of type AcousticOutput that adds the plumbing gain to the spectrum heading towards
 * the ear. OnDependenciesResolved must run after _acousticPlumbing is injected, because it
 * subscribes to the plumbing's ModelChanged and re-raises those events with this stage as sender.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.Common.EAModel.Implementation.AcousticModel
{
    /// <summary>
    /// Carries the coupler output to the ear through the acoustic plumbing: its gain (dB) is added.
    /// A missing plumbing gain adds nothing.
    /// </summary>
    public class AcousticOutputLevelStage : IModelStage, IDependencyResolutionListener
    {
        [NeedsDependency]
        private IModelInputAcousticPlumbingData _acousticPlumbing;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public ModelStageType ModelStageType => ModelStageType.AcousticOutput;

        public void OnDependenciesResolved()
        {
            _acousticPlumbing.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            var gain = _acousticPlumbing.AcousticPlumbingItemGain;
            // AdaptWithInterpolation resamples the gain onto input.Definition so that the two
            // spectra can be added point by point.
            return gain == null ? input : input + gain.AdaptWithInterpolation(input.Definition);
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var result = new DigitalInstrumentValues();
            // Reports the raw plumbing gain, which may be null.
            result.Add("Acoustic Plumbing Gain", _acousticPlumbing.AcousticPlumbingItemGain);
            return result;
        }
    }
}
