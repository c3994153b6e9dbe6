/*
 * Decides whether an SSI device supports product-aware firmware update and builds a
 * RecoverableFirmwareUpdateDetector for it. The support check gathers missing commands, a non-SSI
 * protocol, a missing IInstrumentConfigurationProvider and a missing MDA_FirmwareUpdateStatus
 * parameter into one message, logs it, and returns false if anything was gathered. CreateComponent
 * wires a chain in which a style selector factory feeds an image-conditions factory, which feeds
 * the target image provider. From Platform8 on, a second conditions factory using the LizardBrain
 * key provider feeds a LizardBrain image provider. One HearingAidConfigurationFactory instance is
 * shared by the parameter-set value provider factory and the detector.
 */
using System;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation;
using HearingAidConfigurationFactory = PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.HearingAidConfigurationFactory;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Factory
{
    public class ProductAwareFirmwareUpdateFactory : DeviceComponentFactory
    {
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            IProtocol protocol = context.FirmwareProtocol;
            var sb = new StringBuilder();

            AppendInfoIfMissingCommands(sb, protocol, typeof(IRebootCommand), typeof(IReadDataCommand), typeof(IWriteDataCommand), typeof(IDspRunningStatusToggle), typeof(IFirmwareConfigurationCommand));

            if (!(protocol is SsiProtocol))
            {
                sb.AppendLine("Firmware update requires an SSI protocol.");
            }

            AppendInfoIfMissingComponent<IInstrumentConfigurationProvider>(sb, context.DataAccess);
            // The parameter identifier is built by an explicit cast from the string
            // "MDA_FirmwareUpdateStatus".
            AppendInfoIfMissingParameters(sb, context.AvailableParameters, (ParameterIdentifier)"MDA_FirmwareUpdateStatus");

            bool toReturn = true;
            // Any text from the command, protocol, component or parameter checks makes the factory
            // unsupported, and all of it is logged together under "Firmware Update".
            if (sb.Length > 0)
            {
                toReturn = false;
                context.Log.Info("Firmware Update", sb.ToString());
            }

            return toReturn;
        }

        /// <summary>
        /// ComponentType is the concrete detector class, and CreateComponent binds its logger
        /// category to this type.
        /// </summary>
        public override Type ComponentType { get; } = typeof(RecoverableFirmwareUpdateDetector);

        public override object CreateComponent(IDeviceContext context)
        {
            var log = context.Log.BindCategory(ComponentType);

            // The cast relies on the SsiProtocol requirement from IsComponentSupportedFor; with
            // any other protocol type it throws InvalidCastException.
            var protocol = (SsiProtocol)context.FirmwareProtocol;

            FirmwareUpdateStateProvider firmwareUpdateStateProvider = new FirmwareUpdateStateProvider(log);

            // The factory is built with a null argument, and this same instance is later handed to
            // both ParameterSetValueProviderFactory and the detector.
            HearingAidConfigurationFactory hearingAidConfigurationFactory = new HearingAidConfigurationFactory(null);

            // A single selector factory is passed to both conditions factories, so target and
            // LizardBrain images choose styles from the same FWI style to circuit code map data.
            IFirmwareImageStyleSelectorFactory firmwareImageStyleSelectorFactory = new ProductAwareFirmwareImageStyleSelectorFactory(
                new FwiStyleToCircuitCodeMapDataProvider(),
                log);

            IFirmwareImageConditionsFactory firmwareImageConditionsFactory = new FirmwareImageConditionsFactory(
                protocol,
                TargetFirmwareImageKeyProvider.Common,
                firmwareImageStyleSelectorFactory);

            IFirmwareImageProvider firmwareImageProvider = new TargetFirmwareImageProvider(
                protocol,
                firmwareImageConditionsFactory);

            // The firmware platform read here decides the Platform8 branch below and is also
            // passed straight to the detector.
            var firmwareConfigVersion = protocol.GetComponent<IFirmwareConfigurationCommand>().GetFirmwareConfigurationVersion();

            log.Info("Creating product-aware firmware update detector.");

            // Stays null below Platform8, and the detector receives null as its
            // latestLizardBrainImageProvider in that case.
            IBluetoothFirmwareImageProvider lizardBrainFirmwareImageProvider = null;
            if (firmwareConfigVersion.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Platform8))
            {
                IFirmwareImageConditionsFactory lizardBrainFirmwareImageConditionsFactory = new FirmwareImageConditionsFactory(
                    protocol,
                    LizardBrainFirmwareImageKeyProvider.Common,
                    firmwareImageStyleSelectorFactory);

                // The LizardBrain image collection is read with an encrypting XmlSerializer, and
                // the fourth argument is passed as null.
                lizardBrainFirmwareImageProvider = new LizardBrainFirmwareImageProvider(
                    protocol,
                    lizardBrainFirmwareImageConditionsFactory,
                    new XmlSerializer<FwiLizardBrainCollectionEntity>().WithEncryption(),
                    null,
                    LizardBrainFirmwareImageKeyProvider.Common);
            }

            ParameterSetValueProviderFactory parameterSetValueProviderFactory = new ParameterSetValueProviderFactory(hearingAidConfigurationFactory);

            // The detector receives the unbound context.Log rather than the category-bound log,
            // and the repository lookup throws when IInstrumentConfigurationProvider is absent,
            // which the support check reports in advance.
            return new RecoverableFirmwareUpdateDetector(
                protocol,
                context.Log,
                firmwareConfigVersion.FirmwarePlatform,
                firmwareUpdateStateProvider,
                firmwareImageProvider,
                context.DataAccess.GetRepositoryOrThrowIfMissing<IInstrumentConfigurationProvider>(),
                parameterSetValueProviderFactory,
                latestLizardBrainImageProvider: lizardBrainFirmwareImageProvider,
                hearingAidConfigurationFactory: hearingAidConfigurationFactory);
        }
    }
}
