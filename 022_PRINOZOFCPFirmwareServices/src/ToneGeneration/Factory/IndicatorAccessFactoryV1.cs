/*
 * Builds the indicator access component for a device, after first deciding from its firmware
 * commands and available parameters whether the device can support it. CreateComponent gathers
 * demo indicator groups keyed by name from three sources: a fixed set of event indicators, one
 * group per available memory index, and volume control groups whose shape depends on the firmware
 * configuration version. Each group pairs an optional tone indicator with an optional voice
 * indicator, and an indicator is kept only if it is valid against the device's available
 * parameters. The CreateDemoIndicatorGroup overloads chain into one another and derive parameter
 * identifiers from a name prefix. Groups left with no valid indicator are dropped before the
 * dictionary is handed to CommonIndicatorAccess.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Voice;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Factory
{
    /// <summary>
    /// Device component factory whose support check and component creation both read from the same
    /// IDeviceContext.
    /// </summary>
    public class IndicatorAccessFactoryV1 : DeviceComponentFactory
    {
        /// <summary>
        /// Returns true only when both checks pass: the firmware protocol supports
        /// IPlayIndicatorCommand, and the device offers the parameters that the demo indicator maps
        /// to. A protocol without that command returns false before any parameter lookup.
        /// </summary>
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            if (context.FirmwareProtocol.IsComponentSupported<IPlayIndicatorCommand>())
            {
                // Supported if the parameter corresponding to the demo indicator is available.
                var demoIndicatorParam = new DemoIndicatorParametersV1(i => 0)
                {
                    Tone = new Tone(0, 0.0)
                };
                // The serializer for DemoIndicatorParametersV1 turns the instance built above into
                // its parameter associations, and support depends on AvailableParameters
                // containing that result.
                return context.AvailableParameters.Contains(
                    context.SerializationMode.ParameterSerializerFor<DemoIndicatorParametersV1>()
                        .ParameterAssociations(demoIndicatorParam));
            }

            return false;
        }

        /// <summary>
        /// Also serves as the logger category in CreateComponent, so changing this type changes the
        /// log category too.
        /// </summary>
        public override Type ComponentType
        {
            get { return typeof (IIndicatorAccess); }
        }

        /// <summary>
        /// Builds every candidate group, allowing any of them to be null, and filters them only at
        /// the end. A group becomes null when neither of its indicators validates, so a device that
        /// lacks a feature's parameters simply has no entry under that key and creation still
        /// succeeds.
        /// </summary>
        public override object CreateComponent(IDeviceContext context)
        {
            // Falls back to the common logger when the context has none; every indicator created
            // below shares this category-bound logger.
            ICategorizedLogger logger = (context.Log ?? Logger.Common())
                .BindCategory(ComponentType);

            // Static demo indicator groups
            var demoIndicatorGroupDictionary = new Dictionary<string, IDemoIndicatorGroup>(14)
            {
                {
                    "FollowUpReminder", CreateDemoIndicatorGroup(
                        "FollowUpReminder",
                        toneParamId => new CommonToneDemoIndicatorV1(
                            Indicator.FollowUpReminderAlert, toneParamId,
                            true,
                            true,
                            0x04,
                            0x00,
                            logger),
                        Indicator.FollowUpReminderVoice,
                        PhrasePresentationType.SelfDiagFailAndReminder,
                        context,
                        logger)
                },
                {
                    "PowerOn", CreateDemoIndicatorGroup(
                        "PowerOn",
                        toneParamId => new CommonToneDemoIndicatorV1(
                            Indicator.PowerOnTone, toneParamId,
                            true,
                            false,
                            0x00,
                            0x00,
                            logger),
                        Indicator.PowerOnVoiceIndicator,
                        PhrasePresentationType.PowerOn,
                        context,
                        logger)
                },
                {
                    "Telecoil", CreateDemoIndicatorGroup(
                        new TelecoilToneDemoIndicator("MemoryChangeIndicatorToneLevel", logger),
                        null,
                        context)
                },
                {
                    "Standby", CreateDemoIndicatorGroup(
                        "StandBy",
                        () => new CommonToneDemoIndicatorV1(
                            Indicator.StandbyTone,
                            new ParameterIdentifier("StandbyIndicatorTone"),
                            true,
                            true,
                            0x02,
                            0x00,
                            logger),
                        Indicator.NoneVoice,
                        PhrasePresentationType.StandBy,
                        context,
                        logger)
                },
                {
                    "SelfDiagnosticsFailed", CreateDemoIndicatorGroup(
                        "SelfDiagFailure",
                        toneParamId => new CommonToneDemoIndicatorV1(
                            Indicator.SelfDiagnosticFailureTone, toneParamId,
                            true,
                            true,
                            0x04,
                            0x00,
                            logger),
                        Indicator.SelfDiagnosticFailureVoice,
                        PhrasePresentationType.SelfDiagFailAndReminder,
                        context,
                        logger)
                },
                {
                    "SelfDiagnosticsPassed", CreateDemoIndicatorGroup(
                        "SelfDiagSuccess",
                        toneParamId => new CommonToneDemoIndicatorV1(
                            Indicator.SelfDiagnosticPassTone, toneParamId,
                            true,
                            true,
                            0x03,
                            0x00,
                            logger),
                        Indicator.SelfDiagnosticPassVoice,
                        PhrasePresentationType.SelfDiagSuccess,
                        context,
                        logger)
                },
                {
                    "LowBatteryWarning", CreateDemoIndicatorGroup(
                        "LowBatteryWarning",
                        useIndicatorInfix: false,
                        createToneIndicator: () => new CommonToneDemoIndicatorV1(
                            Indicator.LowBatteryWarningTone,
                            new ParameterIdentifier("LowBatteryWarningIndicatorTone"),
                            true,
                            true,
                            0x00,
                            0x00,
                            logger),
                        Indicator.LowBatteryWarningVoice,
                        PhrasePresentationType.LowBattery,
                        context,
                        logger)
                },
                {
                    "LowBatteryShutdown", CreateDemoIndicatorGroup(
                        "PowerDown",
                        createToneIndicator: () => new CommonToneDemoIndicatorV1(
                            Indicator.PowerOffTone,
                            new ParameterIdentifier("LowBatteryShutdownIndicatorTone"),
                            true,
                            false,
                            0x05,
                            0x00,
                            logger),
                        Indicator.PowerOffVoice,
                        PhrasePresentationType.LowBattery,
                        context,
                        logger)
                },
                {
                    "PhoneAlert", CreateDemoIndicatorGroup(
                        new CommonToneDemoIndicatorV1(
                            Indicator.HearingAidCompanion,
                            new ParameterIdentifier("PhoneAlertIndicatorTone"),
                            true,
                            true,
                            0x01,
                            0x00,
                            logger),
                        null,
                        context)
                },
                {
                    "SpecialFeature", CreateDemoIndicatorGroup(
                        new CommonToneDemoIndicatorV1(
                            Indicator.HearingAidCompanionSpecialFeature,
                            new ParameterIdentifier("SpecialFeatureIndicatorTone"),
                            true,
                            true,
                            0x05,
                            0x00,
                            logger),
                        null,
                        context)
                },
                {
                    "DtmfUnlock", CreateDemoIndicatorGroup(
                        new CommonToneDemoIndicatorV1(
                            Indicator.HearingAidCompanionUnlockResponse,
                            new ParameterIdentifier("DTMFUnlockIndicatorTone"),
                            true,
                            true,
                            0x05,
                            0x00,
                            logger),
                        null,
                        context)
                },
                {
                    "ANCS_Email", CreateDemoIndicatorGroup(
                        new CommonToneDemoIndicatorV1(
                            Indicator.Alert,
                            new ParameterIdentifier("AlertIndicatorTone"),
                            new ParameterIdentifier("AlertIndicatorSineGeneratorEnable"),
                            new ParameterIdentifier("AlertIndicatorUniqueToneEnable"),
                            new ParameterIdentifier("AlertIndicatorToneIdx"),
                            0x00,
                            0x05,
                            logger),
                        voiceIndicator: null,
                        context: context)
                },
                {
                    "ANCS_Social", CreateDemoIndicatorGroup(
                        new CommonToneDemoIndicatorV1(
                            Indicator.Alert,
                            new ParameterIdentifier("AlertIndicatorTone"),
                            new ParameterIdentifier("AlertIndicatorSineGeneratorEnable"),
                            new ParameterIdentifier("AlertIndicatorUniqueToneEnable"),
                            new ParameterIdentifier("AlertIndicatorToneIdx"),
                            0x00,
                            0x03,
                            logger),
                        voiceIndicator: null,
                        context: context)
                },
                {
                    "ANCS_Schedule", CreateDemoIndicatorGroup(
                        new CommonToneDemoIndicatorV1(
                            Indicator.Alert,
                            new ParameterIdentifier("AlertIndicatorTone"),
                            new ParameterIdentifier("AlertIndicatorSineGeneratorEnable"),
                            new ParameterIdentifier("AlertIndicatorUniqueToneEnable"),
                            new ParameterIdentifier("AlertIndicatorToneIdx"),
                            0x00,
                            0x04,
                            logger),
                        voiceIndicator: null,
                        context: context)
                }
            };

            // Programmatically defined demo indicator groups (i.e. take available
            // memories and hydrate into a demo indicator)
            foreach (int memory in context.AvailableMemoryIndices)
            {
                // The voice indicator lambda below captures this local, so each memory's indicator
                // keeps its own index.
                int memoryIndexCopy = memory;
                // Keys are "Memory" followed by the index, so index 2 gives "Memory2".
                // Dictionary.Add throws on a repeated key, so AvailableMemoryIndices must not
                // repeat an index. All memory groups use the same MemoryChange parameter names and
                // differ only by memory index. The voice side goes through the cue-toggle retry in
                // CreateVoiceIndicator.
                demoIndicatorGroupDictionary.Add("Memory" + memoryIndexCopy.ToString(), CreateDemoIndicatorGroup(
                    new MemoryChangeToneDemoIndicator(memoryIndexCopy, "MemoryChangeIndicatorTone",
                        "MemoryChangeIndicatorSineGeneratorEnable", "MemoryChangeIndicatorUniqueToneEnable",
                        "MemoryChangeIndicatorToneIdx", logger),
                    CreateVoiceIndicator(allowCueToggle => new MemoryChangeVoiceDemoIndicator(memoryIndexCopy,
                        allowCueToggle, "MemoryChangeIndicatorSpeechIndex", "MemoryChangeIndicatorSpeechLevel",
                        "MemoryChangeIndicatorCueEnable", logger), context),
                    context));
            }

            // Appends the volume control groups to the fixed and memory groups. Any entry whose
            // value is null or holds neither indicator is then removed, so only usable groups
            // reach CommonIndicatorAccess.
            return new CommonIndicatorAccess(demoIndicatorGroupDictionary.Concat(GetVolumeControlIndicatorGroups(context, logger))
                .Where(kvp => IsIndicatorGroupValid(kvp.Value)).ToDictionary());
        }

        /// <summary>
        /// Returns five volume groups on firmware configurations that support Gen2 indicators and
        /// three otherwise. Entries may be null when their parameters are missing; the caller
        /// filters those out.
        /// </summary>
        private static Dictionary<string, IDemoIndicatorGroup> GetVolumeControlIndicatorGroups(
            IDeviceContext context, ICategorizedLogger logger)
        {
            // Both flags come from the SSI firmware configuration version. The Gen3 flag is only
            // passed to the Gen2-branch indicators and does not change which groups are built.
            var hasGen2Indicators = context.SsiFirmwareConfigurationVersion.SupportsGen2Indicators();
            var hasGen3Indicators = context.SsiFirmwareConfigurationVersion.SupportsGen3Indicators();

            // Each pair is a tone parameter and its matching index parameter, assigned from string
            // literals. The pairs are shared by both branches below.
            ParameterIdentifier maxIndicatorParamId = "VCMaxIndicatorTone",
                maxIndicatorGen2ParamId = "VCMaxIndicatorToneIdx",
                minIndicatorParamId = "VCMinIndicatorTone",
                minIndicatorGen2ParamId = "VCMinIndicatorToneIdx",
                positionIndicatorParamId = "VCPositionBeepTone",
                positionIndicatorGen2ParamId = "VCPositionIndicatorToneIndex";

            // In this branch every volume indicator is a VolumeControlToneDemoIndicator built from
            // a tone parameter, an index parameter and the Gen3 flag. The decrease and increase
            // groups exist only in this branch.
            if (hasGen2Indicators)
            {
                // From FCP: "The indicator assignments for these GEN2 indicators are:
                // 32(0X20): VCMaxIndicator GEN2
                // 33(0X21): VCMinIndicator GEN2
                // 36(0X24): VCDecreaseIndicator GEN2
                // 35(0X23): VCIncreaseIndicator GEN2
                // 9(0X09): VCPositionIndicator GEN2"
                return new Dictionary<string, IDemoIndicatorGroup>(5)
                {
                    {
                        "VCMax", CreateDemoIndicatorGroup(
                            new VolumeControlToneDemoIndicator(
                                Indicator.Gen2MaximumVolume,
                                maxIndicatorParamId,
                                maxIndicatorGen2ParamId,
                                hasGen3Indicators,
                                logger),
                            null,
                            context)
                    },
                    {
                        "VCMin", CreateDemoIndicatorGroup(
                            new VolumeControlToneDemoIndicator(
                                Indicator.Gen2MinimumVolume,
                                minIndicatorParamId,
                                minIndicatorGen2ParamId,
                                hasGen3Indicators,
                                logger),
                            null,
                            context)
                    },
                    {
                        "VCChange", CreateDemoIndicatorGroup(
                            new VolumeControlToneDemoIndicator(
                                Indicator.Gen2VolumeSetting,
                                positionIndicatorParamId,
                                positionIndicatorGen2ParamId,
                                hasGen3Indicators,
                                logger),
                            null,
                            context)
                    },
                    {
                        "VCDecrease", CreateDemoIndicatorGroup(
                            new VolumeControlToneDemoIndicator(
                                Indicator.Gen2VolumeControlDecrease,
                                "VCDecreaseIndicatorTone",
                                "VCDecreaseIndicatorToneIdx",
                                hasGen3Indicators,
                                logger),
                            null,
                            context)
                    },
                    {
                        "VCIncrease", CreateDemoIndicatorGroup(
                            new VolumeControlToneDemoIndicator(
                                Indicator.Gen2VolumeControlIncrease,
                                "VCIncreaseIndicatorTone",
                                "VCIncreaseIndicatorToneIdx",
                                hasGen3Indicators,
                                logger),
                            null,
                            context)
                    }
                };
            }

            // Without Gen2 indicators there are no increase or decrease groups. Each remaining
            // group uses CommonToneDemoIndicatorV1 with explicit sine generator enable, unique
            // tone enable and tone index parameters. VCChange reuses the
            // VCPositionIndicatorToneIndex identifier as its tone index, the same identifier the
            // Gen2 branch uses.
            return new Dictionary<string, IDemoIndicatorGroup>(3)
            {
                {
                    "VCMax", CreateDemoIndicatorGroup(
                        // 32 is the first indicator parameter
                        new CommonToneDemoIndicatorV1(
                            Indicator.Gen2MaximumVolume, maxIndicatorParamId,
                            "VCMaxIndicatorSineGeneratorEnable", "VCMaxIndicatorUniqueToneEnable",
                            "VCMaxIndicatorToneIdx", 0x00, logger: logger),
                        null,
                        context)
                },
                {
                    "VCChange", CreateDemoIndicatorGroup(
                        new CommonToneDemoIndicatorV1(
                            Indicator.Gen2VolumeSetting, positionIndicatorParamId,
                            "VCDefaultIndicatorSineGeneratorEnable", "VCDefaultIndicatorUniqueToneEnable",
                            positionIndicatorGen2ParamId, 0x00, logger: logger),
                        null,
                        context)
                },
                {
                    "VCMin", CreateDemoIndicatorGroup(
                        // 33 is the second indicator parameter
                        new CommonToneDemoIndicatorV1(
                            Indicator.Gen2MinimumVolume, minIndicatorParamId,
                            "VCMinIndicatorSineGeneratorEnable", "VCMinIndicatorUniqueToneEnable",
                            "VCMinIndicatorToneIdx", 0x00, logger: logger),
                        null,
                        context)
                }
            };
        }

        /// <summary>
        /// Outermost overload. It derives the tone parameter from the prefix and passes it to the
        /// supplied factory; for example, "PowerOn" gives "PowerOnIndicatorTone".
        /// </summary>
        private static CommonDemoIndicatorGroup CreateDemoIndicatorGroup(
            string indicatorPrefix,
            Func<ParameterIdentifier, CommonDemoIndicatorV1> createToneIndicator,
            Indicator voiceIndicator,
            PhrasePresentationType voicePhrasePresentationType,
            IDeviceContext context,
            ICategorizedLogger logger)
        {
            // Wrapping the call in a parameterless delegate routes it to the
            // Func<CommonDemoIndicatorV1> overload. As a result, the tone indicator is only
            // constructed further down the chain, after the voice indicator has been built.
            return CreateDemoIndicatorGroup(
                indicatorPrefix,
                () => createToneIndicator(new ParameterIdentifier(indicatorPrefix + "IndicatorTone")),
                voiceIndicator,
                voicePhrasePresentationType,
                context,
                logger);
        }

        /// <summary>
        /// Called directly by entries whose tone parameter name does not follow the prefix rule,
        /// such as Standby and LowBatteryShutdown. This overload always turns the "Indicator" infix
        /// on.
        /// </summary>
        private static CommonDemoIndicatorGroup CreateDemoIndicatorGroup(
            string indicatorPrefix,
            Func<CommonDemoIndicatorV1> createToneIndicator,
            Indicator voiceIndicator,
            PhrasePresentationType voicePhrasePresentationType,
            IDeviceContext context,
            ICategorizedLogger logger)
        {
            // Passing true puts "Indicator" between the prefix and suffix of the voice parameter
            // names. LowBatteryWarning is the only entry that calls the next overload with false.
            return CreateDemoIndicatorGroup(
                indicatorPrefix,
                true,
                createToneIndicator,
                voiceIndicator,
                voicePhrasePresentationType,
                context,
                logger);
        }

        // Allows us to selectively implement infixes per indicator
        private static CommonDemoIndicatorGroup CreateDemoIndicatorGroup(
            string indicatorPrefix,
            bool useIndicatorInfix,
            Func<CommonDemoIndicatorV1> createToneIndicator,
            Indicator voiceIndicator,
            PhrasePresentationType voicePhrasePresentationType,
            IDeviceContext context,
            ICategorizedLogger logger)
        {
            // Affects only the speech index and speech level names; the cue enable name never
            // takes the infix.
            var indicatorInfix = useIndicatorInfix ? "Indicator" : String.Empty;
            // With prefix "PowerOn" and the infix this yields "PowerOnIndicatorSpeechIndex". With
            // prefix "LowBatteryWarning" and no infix it yields "LowBatteryWarningSpeechIndex".
            var speechIndexParameterId = new ParameterIdentifier(String.Format(CultureInfo.InvariantCulture,
                "{0}{1}{2}", indicatorPrefix, indicatorInfix, "SpeechIndex"));
            // Follows the same pattern for the speech level, for example
            // "PowerOnIndicatorSpeechLevel" or "LowBatteryWarningSpeechLevel".
            var speechLevelParameId = new ParameterIdentifier(String.Format(CultureInfo.InvariantCulture,
                "{0}{1}{2}", indicatorPrefix, indicatorInfix, "SpeechLevel"));
            // Always the prefix plus "CueEnable", for example "PowerOnCueEnable" or
            // "LowBatteryWarningCueEnable".
            var cueEnableParameterId = new ParameterIdentifier(indicatorPrefix + "CueEnable");
            // Yields null when the voice indicator fails validation both with and without the cue
            // toggle. The group can still survive on its tone indicator alone.
            var voiceDemoIndicator = CreateVoiceIndicator(voiceIndicator, voicePhrasePresentationType,
                speechIndexParameterId, speechLevelParameId, cueEnableParameterId, context, logger);

            // The tone factory runs only here, after the voice indicator exists. Its result is
            // validated in the final overload like any other indicator.
            return CreateDemoIndicatorGroup(createToneIndicator(), voiceDemoIndicator, context);
        }

        /// <summary>
        /// Final overload that every path reaches. Either argument may be null, and several callers
        /// pass null for the voice indicator.
        /// </summary>
        private static CommonDemoIndicatorGroup CreateDemoIndicatorGroup(CommonDemoIndicatorV1 toneIndicator,
            CommonDemoIndicatorV1 voiceIndicator, IDeviceContext context)
        {
            // Each indicator is replaced by null unless it is valid for the device's available
            // parameters. The group therefore keeps only the indicators the device can back.
            var indicatorGroup = new CommonDemoIndicatorGroup(ValidateDemoIndicator(toneIndicator, context),
                ValidateDemoIndicator(voiceIndicator, context));
            // Returns null rather than an empty group when both slots end up null. CreateComponent
            // relies on its final filter to drop these null values.
            return IsIndicatorGroupValid(indicatorGroup) ? indicatorGroup : null;
        }

        /// <summary>
        /// Adapts the fixed-event voice case to the cue-toggle retry. The factory passed on builds
        /// a CommonVoiceDemoIndicatorV1 that includes the cue enable parameter only when
        /// allowCueToggle is true.
        /// </summary>
        private static CommonDemoIndicatorV1 CreateVoiceIndicator(
            Indicator indicator,
            PhrasePresentationType presentationType,
            ParameterIdentifier speechIndexParameterId,
            ParameterIdentifier speechLevelParameId,
            ParameterIdentifier cueEnableParameterId,
            IDeviceContext context,
            ICategorizedLogger logger)
        {
            // The cast to a nullable ParameterIdentifier gives both branches of the conditional
            // one type, so the false branch passes no cue parameter at all.
            return CreateVoiceIndicator(createVoiceIndicator: allowCueToggle => new CommonVoiceDemoIndicatorV1(
                indicator,
                presentationType,
                speechIndexParameterId,
                speechLevelParameId,
                allowCueToggle ? cueEnableParameterId : (ParameterIdentifier?)null,
                logger), context: context);
        }

        /// <summary>
        /// Calls the factory up to twice and creates a fresh indicator each time: first with the
        /// cue toggle, and, if that version is not valid, without it. Returns null when neither
        /// version validates.
        /// </summary>
        private static CommonDemoIndicatorV1 CreateVoiceIndicator(Func<bool, CommonDemoIndicatorV1> createVoiceIndicator,
            IDeviceContext context)
        {
            // Try validation with cue toggle enabled first
            return ValidateDemoIndicator(createVoiceIndicator(true), context) ??
                   ValidateDemoIndicator(createVoiceIndicator(false), context);
        }

        /// <summary>
        /// A group counts as valid when it exists and holds at least one of a tone indicator or a
        /// voice indicator. Both the final overload and CreateComponent's filter use this rule.
        /// </summary>
        private static bool IsIndicatorGroupValid(IDemoIndicatorGroup indicatorGroup)
        {
            return indicatorGroup != null &&
                   (indicatorGroup.ToneIndicator != null || indicatorGroup.VoiceIndicator != null);
        }

        /// <summary>
        /// Returns the indicator unchanged when IsValidFor accepts the available parameters, and
        /// null otherwise. A null input returns null without calling IsValidFor, so callers can
        /// pass null voice indicators straight through.
        /// </summary>
        private static CommonDemoIndicatorV1 ValidateDemoIndicator(CommonDemoIndicatorV1 demoIndicator,
            IDeviceContext context)
        {
            // Nullcheck is for easier indicator group construction
            return demoIndicator == null || !demoIndicator.IsValidFor(context.AvailableParameters) ? null : demoIndicator;
        }
    }
}
