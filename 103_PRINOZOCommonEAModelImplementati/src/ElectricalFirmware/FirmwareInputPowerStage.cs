/*
 * Converts broadband spectra between dB and linear power. Towards the ear each level L becomes
 * 10^(L/10); away from the ear each value v becomes 10·log10(v). Single-tone spectra pass through
 * unchanged in both directions. The latest towards-ear result of each kind is cached and exposed
 * inside the assembly through BroadbandResult and PuretoneResult.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using System;
using System.Linq;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware
{
    public class FirmwareInputPowerStage : IBiDirectionalModelCalculation, IModelStage
    {
        /// <summary>
        /// Overwritten by each broadband call; a single-tone call leaves it as it was.
        /// </summary>
        protected Spectrum CachedBroadbandResult;
        /// <summary>
        /// Overwritten by each single-tone call; a broadband call leaves it as it was.
        /// </summary>
        protected Tone CachedPuretoneResult;
        private readonly ICategorizedLogger _log;

        internal Spectrum BroadbandResult => CachedBroadbandResult;

        internal Tone PuretoneResult => CachedPuretoneResult;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        protected virtual void FireModelChangedFromSubClasses(object sender, ModelChangedEventArgs e)
        {
            ModelChanged?.Invoke(this, e);
        }

        public FirmwareInputPowerStage(ICategorizedLogger logger = null)
        {
            _log = logger ?? DiscardCategorizedLogger.Common;
        }

        /// <summary>
        /// Example: levels of 20 dB and 0 dB become 100 and 1.
        /// </summary>
        public virtual Spectrum ProcessTowardsEar(Spectrum input,
            MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            if (input.IsSingleTone)
            {
                CachedPuretoneResult = input.Tones.First();
                return input;
            }

            var resultValues = new double[input.Count];

            for (var i = 0; i < resultValues.Length; i++)
            {
                var inputValue = input.GetLevel(i);
                resultValues[i] = Math.Pow(10, inputValue*0.1);
            }
            CachedBroadbandResult = new Spectrum(resultValues, input.Definition);
            return CachedBroadbandResult;
        }

        public Spectrum ProcessAwayFromEar(Spectrum input,
            MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            if (input.IsSingleTone)
            {
                return input;
            }

            // Under log10 a zero value becomes negative infinity and a negative value becomes NaN.
            var result = input.ValuesList.ToArray();
            for (var i = 0; i < result.Length; i++)
                result[i] = Math.Log10(result[i]) * 10;

            return new Spectrum(result, input.Definition);
        }

        /// <summary>
        /// Only the logger carries over; the clone starts with no cached results.
        /// </summary>
        public FirmwareInputPowerStage Clone()
        {
            return new FirmwareInputPowerStage(_log);
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            return new DigitalInstrumentValues();
        }

        public ModelStageType ModelStageType => ModelStageType.FirmwareInput;
    }
}
