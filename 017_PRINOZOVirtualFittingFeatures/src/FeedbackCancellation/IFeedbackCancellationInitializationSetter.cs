/*
 * Lets initialization code set the Fbc initialization state and read the parameter identifiers. It
 * can also store the Fbc off omni 120-point spectrum and supply the max stable gain model input.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation
{
    public interface IFeedbackCancellationInitializationSetter
    {
        FeedbackCancellerInitializationState FeedbackCancellerInitializationState { get; set; }

        IFeedbackCancellationFeatureParameterIdentifierProvider FeedbackCancellationFeatureParameterIdentifierProvider { get; }

        Spectrum FbcOffOmni120PointSpectrum { get; }
        /// <summary>
        /// Takes raw values, while the property above returns them as a Spectrum.
        /// </summary>
        void SetFbcOffOmni120PointSpectrum(IEnumerable<double> fbcOffOmni120PointValues);

        void SetMaxStableGainModelInput(IModelInputFBCMaxStableGain modelInputFBCMaxStableGain);
    }
}
