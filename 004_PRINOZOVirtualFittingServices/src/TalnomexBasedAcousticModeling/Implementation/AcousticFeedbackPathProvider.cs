/*
 * Computes a modeled feedback path on the SpectrumDefinition.Broadband100 grid. The injected
 * setter's FbcOffOmni120PointSpectrum is interpolated onto that grid. At each grid frequency, the
 * model's Feedback_ConditionalGain response to a 0-level tone is added to that spectrum. The sums
 * are returned negated.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;

namespace PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling.Implementation
{
    public class AcousticFeedbackPathProvider : IAcousticFeedbackPathProvider 
	{
		[NeedsDependency]
		private readonly IFeedbackCancellationInitializationSetter _feedbackCancellationInitializationSetter;
	    
	    [NeedsDependency]
	    private readonly IElectroAcousticModel _electroAcousticModel;
	    
		public IReadOnlyList<double> GetModeledFeedbackPath()
		{
			// With no spectrum from the setter, the caller gets null rather than an empty list.
			if (this._feedbackCancellationInitializationSetter.FbcOffOmni120PointSpectrum == null) 
			{
				return null;
			}

			// Interpolating the FbcOffOmni120PointSpectrum to the 100 Hz Spectrum

			var InterpolatedFbcOffOmni120PointSpectrum = this._feedbackCancellationInitializationSetter.FbcOffOmni120PointSpectrum
				.AdaptWithInterpolation(SpectrumDefinition.Broadband100);

			// Applying the feedback path with FbcOffOmni resulting in a 100 spectrum 

			List<Tone> FeedbackPathComponents = new List<Tone>();
			
			for (int i = 0; i < SpectrumDefinition.Broadband100.Count; i++) 
			{
				int freq = SpectrumDefinition.Broadband100[i];

				// Each grid frequency gets its own 0-level tone, so the model calculation runs
				// once per grid point.
				Tone feedbackTone = new Tone(freq, 0);
				var intermediateOutput = new IntermediateModelData();
				Spectrum feedbackPathSpectrum = this._electroAcousticModel.GetComponent<IModelCalculations>()
					.GetModelCalculation(ModelCalculationType.Feedback_ConditionalGain)
					.ProcessTowardsEar(new Spectrum(feedbackTone), MecoModelInputSource.RawAcousticStimulus, ref intermediateOutput);
				// For example, an interpolated level of 10 and a model level of -3 sum to 7, which
				// the final negation returns as -7.
				var feedbackPathLevel = InterpolatedFbcOffOmni120PointSpectrum[freq] + feedbackPathSpectrum[freq];
				{
					FeedbackPathComponents.Add(new Tone(freq, feedbackPathLevel));
				}
			}
			
			Spectrum feedbackPathGainSpectrum = new Spectrum(FeedbackPathComponents, SpectrumDefinition.Broadband100);
			
			// Inverting the feedback GainSpectrum to obtain a feedback path
			// convert feedback path level to negative values
		
			return feedbackPathGainSpectrum.Levels.Select(x => -x).ToList();
		}
	}
}
