/*
 * Base class for level detectors. It runs an input through the sub-model from Core to Anl20Level,
 * built lazily once, and re-raises that sub-model's change events. Subclasses choose the mode. In
 * broadband mode, if the MEC gain stage provides a compressor time constant offset, that offset is
 * added to the result element by element. In per-tone mode, the sub-model result is returned
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Calculates, for a certain input spectrum, the level at each 32chf and 16chf frequency.
    /// </summary>
    public abstract class InputToLevelDetect : IModelCalculation, IModelChangeNotifier
    {
        [NeedsDependency] private IModelStageCollection _fullModel;
        private IModelCalculation _calculation;

        public abstract Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData);

        private IModelCalculation Calculation
        {
            get
            {
                if (_calculation == null)
                {
                    // Built and subscribed only once; later reads reuse the same sub-model and
                    // handler.
                    _calculation = _fullModel.SubModel(ModelStageType.Core, ModelStageType.Anl20Level);
                    ((IModelChangeNotifier)_calculation).ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _calculation;
            }
        }

        protected Spectrum ProcessTowardsEarInternal(Spectrum input, MecoModelInputSource modelInputSource, bool isBroadband)
        {
            // A fresh intermediate data object is used on each call, so nothing a caller passes in
            // reaches the sub-model.
            IntermediateModelData intermediateData = new IntermediateModelData();
            Spectrum fullResult = Calculation.ProcessTowardsEar(input, modelInputSource, ref intermediateData);
            if (isBroadband)
            {
                // The 'as' cast yields null when the MecGain stage is missing or is not an offset
                // provider, and in that case the result is returned without an offset.
                IMecGainStageOffsetProvider offsetProvider = _fullModel.GetStage(ModelStageType.MecGain) as IMecGainStageOffsetProvider;
                IReadOnlyList<double> offset = offsetProvider?.CompressorTimeConstantOffset;
                if (offset != null)
                {
                    // The offset is indexed by position, so its count must equal the result's
                    // count or the call throws.
                    if (offset.Count != fullResult.Count)
                        throw new System.InvalidOperationException(System.FormattableString.Invariant(
                            $"The number of elements in the time constant offset {offset.Count} should match the MEC gain result element count {fullResult.Count}"));

                    // For example, a level of 60.0 with an offset of -2.5 gives 57.5 at that
                    // position, and the definition is kept.
                    return new Spectrum(fullResult.Levels.Select((l, i) => l + offset[i]), fullResult.Definition);
                }
            }
            return fullResult;
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            return Calculation.GetCurrentModelInputs();
        }

        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
