/*
 * Support is granted only when the device is not Piccolo, offers the play-indicator command, and
 * exposes every parameter that the DemoIndicatorParametersV2 serializer maps. Creation looks up
 * the firmware's EEPROM bank and takes each memory block whose name starts with the indicator
 * prefix. For each block it builds a demo group keyed by the rest of the name, holding a tone
 * indicator and a voice indicator. The voice indicator gets a presentation type chosen from that
 * suffix, and the whole dictionary is wrapped in a CommonIndicatorAccess.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Voice;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Factory
{
    /// <summary>
    /// A factory that instantiates a <see cref="IIndicatorAccess"/> object based on a device
    /// context. It checks whether the voice and indicator host commands are supported
    /// and whether the indicator demo audio parameters are present and attempts to 
    /// populate indicator blocks.
    /// </summary>
    public class IndicatorAccessFactoryV2 : DeviceComponentFactory
    {
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            // Since this interface is used only to get the indicator info from the device for
            // demo purposes, the absence of these params indicates that demo audio from an
            // indicator should not be supported.
            bool requiredParamsExist = false;
            
            // For Piccolo devices, the && short-circuits, so the command check is skipped and
            // false is returned.
            if (!context.IsPiccolo && context.FirmwareProtocol.IsComponentSupported<IPlayIndicatorCommand>())
            {
                // A default DemoIndicatorParametersV2 instance is used only to obtain the
                // parameter associations from its serializer. All of them must be available.
                requiredParamsExist = context.AvailableParameters
                    .Contains(context.SerializationMode
                    .ParameterSerializerFor<DemoIndicatorParametersV2>()
                    .ParameterAssociations(new DemoIndicatorParametersV2()));
            }

            return requiredParamsExist;
        }

        public override Type ComponentType
        {
            get { return typeof(IIndicatorAccess); }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public override object CreateComponent(IDeviceContext context)
        {
            // Falls back to the common logger when the context has none. Indicators log under the
            // IIndicatorAccess category, while the metadata lookup logs under this factory's
            // category.
            var log = context.Log ?? Logger.Common();

            var logger = log.BindCategory(ComponentType);

            var eepromModel = context.SsiMetadataProvider
                .GetFirmwareMetadata(context.SsiFirmwareConfigurationVersion, log.BindCategory(this))
                .MemoryBanks.FirstOrDefault(bank => bank.Name == "EEPROM");
            // The bank name must match "EEPROM" exactly, including case; otherwise an exception is
            // thrown.
            if (eepromModel == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The firmware definition for version {context.SsiFirmwareConfigurationVersion} does not have an EEPROM bank. Something is wrong."));
            }

            // The prefix match ignores case.
            var indicatorBlocks = eepromModel.MemoryBlocks.Where(block => block.Name.StartsWith("EEPROM_Indicator_", StringComparison.OrdinalIgnoreCase)).ToList();

            // Keys ignore case, so two blocks whose suffixes differ only in case make Add throw
            // ArgumentException.
            Dictionary<string, IDemoIndicatorGroup> groups = new Dictionary<string, IDemoIndicatorGroup>(
                indicatorBlocks.Count,
                StringComparer.OrdinalIgnoreCase
            );

            foreach (var b in indicatorBlocks)
            {
                // For example, "EEPROM_Indicator_LowBattery2" gives the suffix "LowBattery2",
                // which gets the LowBattery type through StartsWith. "Standby" and "PowerOn" need
                // an exact match, ignoring case, so "PowerOn2" falls through to the untyped case.
                var suffix = b.Name.Substring("EEPROM_Indicator_".Length);
                if (suffix.StartsWith("MemoryChangeTo", StringComparison.OrdinalIgnoreCase))
                {
                    groups.Add(suffix, CreateDemoIndicatorGroup(suffix, PhrasePresentationType.MemoryChange, logger));
                }
                else if (suffix.StartsWith("LowBattery", StringComparison.OrdinalIgnoreCase))
                {
                    groups.Add(suffix, CreateDemoIndicatorGroup(suffix, PhrasePresentationType.LowBattery, logger));
                }
                else if (suffix.Equals("Standby", StringComparison.OrdinalIgnoreCase))
                {
                    groups.Add(suffix, CreateDemoIndicatorGroup(suffix, PhrasePresentationType.StandBy, logger));
                }
                else if (suffix.Equals("PowerOn", StringComparison.OrdinalIgnoreCase))
                {
                    groups.Add(suffix, CreateDemoIndicatorGroup(suffix, PhrasePresentationType.PowerOn, logger));
                }
                else
                {
                    // Any other suffix gets a voice indicator with no presentation type.
                    groups.Add(suffix, CreateDemoIndicatorGroup(suffix, null, logger));
                }
            }

            return new CommonIndicatorAccess(groups);
        }

        /// <summary>
        /// Both indicators are named by the block suffix and share the same logger.
        /// </summary>
        private static IDemoIndicatorGroup CreateDemoIndicatorGroup(string memoryBlockSuffix, PhrasePresentationType? presentationType = null, ICategorizedLogger logger = null)
        {
            return new CommonDemoIndicatorGroup(
                toneIndicator: new CommonToneDemoIndicatorV2(
                    indicatorName: memoryBlockSuffix,
                    logger: logger
                ),
                voiceIndicator: new CommonVoiceDemoIndicatorV2(
                    indicatorName: memoryBlockSuffix,
                    logger: logger,
                    presentationType: presentationType
                )
            );
        }
    }
}
