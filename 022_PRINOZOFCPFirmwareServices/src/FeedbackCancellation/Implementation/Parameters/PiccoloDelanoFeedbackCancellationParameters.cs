/*
 * Extends the Piccolo parameter set with the inward microphone feedback signal and its
 * normalization, both read from the FbcCalibrationResults group like the omni and directional
 * microphone signals in the base class.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization.Parameters.Attributes;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    public class PiccoloDelanoFeedbackCancellationParameters : PiccoloFeedbackCancellationParameters, IPiccoloFeedbackCancellationParameters
    {
        [ParameterAssociation("FbcCalibrationResults", "InwardMicFeedbackSignal")]
        public IList<double> InwardMicFeedbackSignal { get; set; }

        [ParameterAssociation("FbcCalibrationResults", "InwardMicFeedbackSignalNormalization")]
        public int InwardMicFeedbackSignalNormalization { get; set; }
    }
}
