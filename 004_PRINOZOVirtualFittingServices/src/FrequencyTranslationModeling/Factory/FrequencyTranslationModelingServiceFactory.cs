/*
 * Supplies the frequency translation modeling service for a fitting context.
 * IsComponentSupportedFor accepts a context only when the feature is supported and speech spectrum
 * data for the firmware bandwidth is held. CreateComponent then picks the 10 kHz provider at 10000
 * Hz and above, or the 8 kHz one below that, and passes it to the new service.
 */
using System;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling.Factory 
{
	public class FrequencyTranslationModelingServiceFactory : VirtualFittingServiceFactory 
	{
		public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context) 
		{
			// Without the speech spectra of the aid's bandwidth there is nothing to model: no service, as its callers take none.
			return context.IsFeatureSupported<IFrequencyTranslationFeature>()
				&& HighFrequencySpeechInputSpectrumData.IsHeld(context.ChannelConfiguration.GetFirmwareBandwidthInHz() >= 10000 ? "10KSpeech" : "8KSpeech");
		}

		public override Type ComponentType => typeof(IFrequencyTranslationModelingService);

		public override object CreateComponent(VirtualFittingServiceFactoryContext context) 
		{
			// This uses the same 10000 Hz threshold as IsComponentSupportedFor: 9999 Hz gets the
			// 8K data and 10000 Hz gets the 10K data, so the two tests must change together.
			IHighFrequencySpeechInputSpectrumProvider highFrequencySpeechInputSpectrumProvider = context.ChannelConfiguration.GetFirmwareBandwidthInHz() >= 10000 ?
				HighFrequencySpeechInput10KSpectrumProvider.Common
				: (IHighFrequencySpeechInputSpectrumProvider)HighFrequencySpeechInput8KSpectrumProvider.Common;

				return new FrequencyTranslationModelingService(highFrequencySpeechInputSpectrumProvider);
		}
	}
}
