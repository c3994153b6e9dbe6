/*
 * Decides whether a device gets an indicator phrase loading service, and builds one with an
 * identifier provider that matches the firmware platform. A device qualifies only if it is not
 * simulated and either exposes the compressed voice indicator EEPROM parameter or runs on Piccolo
 * firmware.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading.Factory
{
    public class IndicatorPhraseLoadingServiceFactory : FittingServiceFactory
    {
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            return !context.IsSimulated && // Voice indicators not supported for simulated devices
                (context.LiveParameterMetadataProvider.Contains(new ParameterIdentifier("EEPROM_VoiceIndicatorCompressedData")) || // EEPROM_VoiceIndicatorCompressedData indicates post napa
                context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo()); // Or piccolo
        }
        public override System.Type ComponentType
        {
            get
            {
                return typeof(IIndicatorPhraseLoadingService);
            }
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {

            // A Piccolo device gets the Piccolo provider even when it also exposes the
            // compressed-data parameter; every other supported device gets the Ssi provider.
            if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                return new Implementation.IndicatorPhraseLoadingService(new IndicatorPhraseParameterIdentifierProviderPiccolo(), context.Logger);
            }
            else
            {
                return new Implementation.IndicatorPhraseLoadingService(new IndicatorPhraseParameterIdentifierProviderSsi(), context.Logger);
            }
        }
    }
}
