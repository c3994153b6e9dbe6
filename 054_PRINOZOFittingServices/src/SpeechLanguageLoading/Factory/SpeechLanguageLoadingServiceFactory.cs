/*
 * Picks a speech language loading service for any non-simulated device, testing conditions in a
 * fixed order. If the EEPROM_VoiceNotificationWaveData parameter is present, it returns the
 * pre-napa service. Otherwise a Piccolo platform gets the Piccolo service, and every remaining
 * device falls through to the post-napa service with Ssi identifier providers.
 */
using System;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading.Factory
{
    /// <summary>
    /// Factory that generates the correct implementation of ISpeechLanguageLoadingService
    /// depending upon the specific firmware features supported by the aid.
    /// </summary>
    public class SpeechLanguageLoadingServiceFactory : FittingServiceFactory
    {
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Speech language not supported for simulated devices
            return !context.IsSimulated;
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(ISpeechLanguageLoadingService);
            }
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // This check runs first, so a Piccolo device that also exposes the wave data parameter
            // still gets the pre-napa service; swapping the checks would change that outcome.
            if(context.LiveParameterMetadataProvider.Contains(new ParameterIdentifier("EEPROM_VoiceNotificationWaveData")))
            {
                return new Implementation.PreNapaSpeechLanguageLoadingService(new IndicatorPhraseParameterIdentifierProviderSsi(), context.Logger);
            }
            
            if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            { 
                // The last argument is true only when the virtual hearing aid has no
                // electro-acoustic model.
                return 
                    new Implementation.PiccoloSpeechLanguageLoadingService(new SpeechLanguageLoadingParameterIdentifierProviderPiccolo(),new IndicatorPhraseParameterIdentifierProviderPiccolo(), 
                        context.Logger, context.VirtualHearingAid.ElectroAcousticModel == null);
            }

            // This is reached for a non-simulated device that lacks the wave data parameter and is
            // not on the Piccolo platform.
            return 
                new Implementation.PostNapaSpeechLanguageLoadingService(new SpeechLanguageLoadingParameterIdentifierProviderSsi(),new IndicatorPhraseParameterIdentifierProviderSsi(), context.Logger);
        }
    }
}
