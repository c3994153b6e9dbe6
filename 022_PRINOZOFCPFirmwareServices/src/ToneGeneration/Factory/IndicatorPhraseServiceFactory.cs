/*
 * Builds the indicator phrase service with one of two parameter providers. Piccolo contexts are
 * always supported; other contexts need three named SSI parameters. When the protocol implements
 * IPiccoloProtocol, the provider calls the programming service's version-1 AFS operations and uses
 * the platform's voice phrase generation. Otherwise the provider reads from the EEPROM bank found
 * in the SSI firmware metadata.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Factory
{
    public class IndicatorPhraseServiceFactory : DeviceComponentFactory
    {
        /// <summary>
        /// Passed to the service only on the Piccolo path.
        /// </summary>
        private readonly bool _isMobileApplication;

        public IndicatorPhraseServiceFactory(bool isMobileApplication = false)
        {
            _isMobileApplication = isMobileApplication;
        }

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            // For Piccolo contexts, support is granted without checking parameters.
            return context.IsPiccolo || AreRequiredSsiParametersAvailable(context);
        }

        public override Type ComponentType
        {
            get { return typeof(IIndicatorPhraseService); }
        }

        public override object CreateComponent(IDeviceContext context)
        {
            var log = context.Log ?? Logger.Common();

            var language = context.FirmwarePlatform.GetVoicePhraseGenerationForPlatform();
            // The path is chosen by the protocol's runtime type, not by IsPiccolo. A context
            // flagged Piccolo whose protocol is not an IPiccoloProtocol takes the SSI path and
            // looks up the EzairoEeprom bank name.
            var piccoloProtocol = context.FirmwareProtocol as Protocols.Piccolo.IPiccoloProtocol;

            var bank = (MemoryBank)null;

            if (piccoloProtocol != null)
            {
                ICategorizedLogger factoryLogger = log.BindCategory(ComponentType);

                var provider = piccoloProtocol.Services.Programming.Afs;
                
                // The AFS operations are passed as method-group delegates, so the provider calls
                // them on demand.
                IIndicatorPhraseParameterProvider paramProvider = new IndicatorPhraseParameterProviderPiccolo(
                    afsCheck: provider.CheckV1,
                    afsRead: provider.ReadV1,
                    afsWrite: provider.WriteV1,
                    afsGetAttributes: provider.GetAttributesV1,
                    indicatorPhraseParameterIdentifierProvider: new IndicatorPhraseParameterIdentifierProviderPiccolo(),
                    phraseGeneration: language,
                    log: factoryLogger
                    );

                return new IndicatorPhraseService(paramProvider, factoryLogger, context.FirmwarePlatform, _isMobileApplication);
            }

            var firmwareMetadata = context.SsiMetadataProvider.GetFirmwareMetadata(context.SsiFirmwareConfigurationVersion, log.BindCategory(this));
            var eepromMemoryIdentifier = (context.IsPiccolo) ? MemoryIdentifier.EzairoEeprom : MemoryIdentifier.Eeprom;
            // Bank names are compared exactly; when no bank matches, an exception is thrown.
            bank = firmwareMetadata.MemoryBanks.FirstOrDefault(memoryBank => memoryBank.Name == eepromMemoryIdentifier.Name);
            if (bank == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The firmware definition for version {context.SsiFirmwareConfigurationVersion} does not have an EEPROM bank."));
            }

            // Like the Piccolo path, this uses the context log, with a fallback to the
            // common logger.
            ICategorizedLogger logger = log.BindCategory(ComponentType);

            IIndicatorPhraseParameterProvider paramProviderOld = new IndicatorPhraseParameterProviderSsi(
                new IndicatorPhraseParameterIdentifierProviderSsi(),
                bank);

            // The mobile-application flag is always false on this path, whatever the constructor
            // was given.
            return new IndicatorPhraseService(paramProviderOld, logger, context.FirmwarePlatform, false);
        }

        private static bool AreRequiredSsiParametersAvailable(IDeviceContext context)
        {
            // All three parameters must be present.
            return context.AvailableParameters.Contains(new ParameterIdentifier("IndicatorLength"))
                   && context.AvailableParameters.Contains(new ParameterIdentifier("IndicatorID"))
                   && context.AvailableParameters.Contains(new ParameterIdentifier("EEPROM_VoiceIndicatorCompressedData"));
        }
    }
}
