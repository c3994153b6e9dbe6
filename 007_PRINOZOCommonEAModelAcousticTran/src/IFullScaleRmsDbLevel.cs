using System.Collections.Generic;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    /// <summary>
    /// What a translator needs to compute the acoustic level of a digital full-scale signal spread
    /// over the given frequencies (see IFullScaleRmsDbLevelExtension).
    /// </summary>
    public interface IFullScaleRmsDbLevel
    {
        IEnumerable<int> Frequencies { get; }

        double AdjustedReceiverSpecs { get; }

        ExtendedReceiverCalibrationData ExtendedReceiverCalibrationData { get; }

        IModelInputReceiverData Receiver { get; }

        IConstantSet ConstantSet { get; }

        IModelInputAcousticPlumbingData AcousticPlumbingGain { get; }

        IModelInputCircuitData Circuit { get; }
    }
}
