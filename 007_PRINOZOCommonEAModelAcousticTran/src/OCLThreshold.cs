/*
 * Converts per-band OCL threshold values between digital and acoustic. Each band is offset by the
 * level that the HiOutputLevelMinOclThresholdDbspl model calculation gives for the MECO spectrum,
 * less a per-band digital minimum read from the constant set. The model-calculation setter, called
 * at injection, caches the calculation and forwards its ModelChanged as OnTranslationChanged. The
 * Piccolo subclass flips the sign of the digital side around the same conversion.
 */
using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class OCLTranslator : IndexedAcousticParameterTranslator<double>
    {
        private IModelCalculations _modelCalculations;
        private IModelCalculation _hiOutputLevelMinOclThresholdDbspl;

        [NeedsDependency]
        private readonly IModelSpectrumProvider _spectrumProvider;

        [NeedsDependency]
        private readonly IConstantSet _constantSet;

        public OCLTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        [NeedsDependency]
        private IModelCalculations ModelCalculations
        {
            get { return _modelCalculations; }
            set
            {
                _modelCalculations = value;
                _hiOutputLevelMinOclThresholdDbspl = ModelCalculations.GetModelCalculation(ModelCalculationType.HiOutputLevelMinOclThresholdDbspl);
                _hiOutputLevelMinOclThresholdDbspl.ModelChanged += (sender, args) => OnTranslationChanged();
            }
        }

        /// <summary>
        /// Filled on first use from the CommonAcousticShim constant and then kept for the
        /// translator's lifetime, so it is not refreshed when the constant set changes.
        /// </summary>
        private List<double> _oclMins;

        private List<double> OCLMins
        {
            get
            {
                if (_oclMins == null)
                {
                    var constant = _constantSet.GetConstant<IOCLThresholdDigitalMinimum>(ConstantTargets.CommonAcousticShim);
                    _oclMins = constant.OCLThresholdMinValues.ToList();
                }
                return _oclMins;
            }
        }

        /// <summary>
        /// The threshold spectrum is recomputed on every call from a new Spectrum over the MECO
        /// definition with Memory1 input. Then acoustic = digital + threshold[index] - min[index];
        /// for example, digital 3, threshold 90 and minimum 5 give 88.
        /// </summary>
        public override double ConvertElementDigitalToAcoustic(double digitalValue, int index)
        {
            var intermediateValues = new IntermediateModelData();
            var minimalInput = new Spectrum(_spectrumProvider.GetMECOSpectrumDefinition());
            var thresholdLevel = _hiOutputLevelMinOclThresholdDbspl.ProcessTowardsEar(minimalInput, MecoModelInputSource.Memory1, ref intermediateValues);

            return digitalValue + thresholdLevel.GetLevel(index) - OCLMins[index];
        }

        /// <summary>
        /// Exact inverse of the digital-to-acoustic path: 88 - 90 + 5 gives back 3.
        /// </summary>
        public override double ConvertElementAcousticToDigital(double acousticValue, int index)
        {
            var intermediateValues = new IntermediateModelData();
            var minimalInput = new Spectrum(_spectrumProvider.GetMECOSpectrumDefinition());
            var thresholdLevel = _hiOutputLevelMinOclThresholdDbspl.ProcessTowardsEar(minimalInput, MecoModelInputSource.Memory1, ref intermediateValues);

            return acousticValue - thresholdLevel.GetLevel(index) + OCLMins[index];
        }
    }

    public class OCLTranslatorPiccolo : OCLTranslator
    {
        public OCLTranslatorPiccolo(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        /// <summary>
        /// Negates the digital value before the base conversion and negates the base result on the
        /// way back, so digital = threshold - min - acoustic. For example, threshold 90, min 5 and
        /// digital 3 give 82, which maps back to 3.
        /// </summary>
        public override double ConvertElementDigitalToAcoustic(double digitalValue, int index)
        {
            return base.ConvertElementDigitalToAcoustic(digitalValue * -1, index);
        }

        public override double ConvertElementAcousticToDigital(double acousticValue, int index)
        {
            return base.ConvertElementAcousticToDigital(acousticValue, index) * -1;
        }
    }
}
