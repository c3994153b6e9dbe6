/*
 * Extends the Tesla parameter set with the directional high-frequency max stable gain curves for
 * the canceller off and on, both marked Required = false, unlike the inherited fields.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    public class FeedbackCancellationParametersTeslaWithHighFrequency : FeedbackCancellationParametersTesla
    {
        [ParameterAssociation("FBCMSGHFDirOff", Required = false)]
        public double[] FBCMSGHFDirOff;

        [ParameterAssociation("FBCMSGHFDirOn", Required = false)]
        public double[] FBCMSGHFDirOn;
    }
}
