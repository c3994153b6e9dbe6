/*
 * Creates a voice language service only when the version-1 indicator access factory reports
 * support and all nine named speech-set parameters are available. The service is built with a
 * fresh parameter provider, the platform's voice phrase generation and a logger bound to
 * IVoiceLanguageService.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Factory
{
    public class VoiceLanguageServiceFactory : DeviceComponentFactory
    {
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            // A V1 indicator access factory is built here only for its support check. It is cast
            // to ComponentFactory<IDeviceContext> to reach that overload. If it reports no
            // support, the && short-circuits and the parameter check is skipped.
            return (new IndicatorAccessFactoryV1() as ComponentFactory<IDeviceContext>).IsComponentSupportedFor(context) && AreRequiredParametersAvailable(context);
        }

        public override Type ComponentType
        {
            get { return typeof(IVoiceLanguageService); }
        }

        public override object CreateComponent(IDeviceContext context)
        {
            var language = context.FirmwarePlatform.GetVoicePhraseGenerationForPlatform();

            // The phrase generation comes from the firmware platform; the parameter provider is
            // created fresh for each service.
            return new VoiceLanguageService(new VoiceLanguageParameterProvider(), language, logger: context.Log.BindCategory(ComponentType));
        }

        private static bool AreRequiredParametersAvailable(IDeviceContext context)
        {
            // All nine parameters must be present; if any one is missing, the service is reported
            // as unsupported.
            return context.AvailableParameters.Contains(new ParameterIdentifier("MDA_ProductFamilyId"))
                   && context.AvailableParameters.Contains(new ParameterIdentifier("SpeechSetIdentifier"))
                   && context.AvailableParameters.Contains(new ParameterIdentifier("SpeechSetEEPROMAddress"))
                   && context.AvailableParameters.Contains(new ParameterIdentifier("SpeechSetEEPROMAddressByteOffset"))
                   && context.AvailableParameters.Contains(new ParameterIdentifier("SpeechSetSyllabusID"))
                   && context.AvailableParameters.Contains(new ParameterIdentifier("SpeechSetSyllabusLength"))
                   && context.AvailableParameters.Contains(new ParameterIdentifier("SpeechSetSyllabusLengthInBytes"))
                   && context.AvailableParameters.Contains(new ParameterIdentifier("SpeechSetCueCorrFactor"))
                   && context.AvailableParameters.Contains(new ParameterIdentifier("EEPROM_VoiceNotificationWaveData"));
        }
    }
}
