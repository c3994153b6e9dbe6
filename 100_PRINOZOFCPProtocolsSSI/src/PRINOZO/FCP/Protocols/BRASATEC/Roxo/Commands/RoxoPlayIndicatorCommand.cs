/*
 * Plays stored indicator sequences on a Roxo device by turning an Indicator value into a one-byte
 * code and sending it as a burst-tone slave command. IsCommandAvailableForCapabilities both
 * reports availability and records which remapping applies. It therefore has to run before
 * GetIndicatorCode for any remapping to happen; until then the state is None and indicators go
 * straight to the table. PlayIndicator and StartPlayingIndicatorAsync send the same command
 * buffer, one blocking and one awaited.
 */
namespace PRINOZO.FCP.Protocols.BRASATEC.Roxo.Commands
{
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.SSI.Wired;
    using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    [HiddenCommand(Unsafe = true)]
    public class RoxoPlayIndicatorCommand : PlayIndicatorCommandBase
    {
        /// <summary>
        /// Selects which remapping GetIndicatorCode applies before the table lookup; only
        /// IsCommandAvailableForCapabilities changes it, choosing Late when RoxoEventDemo is
        /// present and Early otherwise.
        /// </summary>
        private enum CommandMappingState
        {
            /// <summary>
            /// No remapping at all; this holds until capabilities have been checked once.
            /// </summary>
            None,
            Early,
            Late,
        }

        /// <summary>
        /// Passed as the first argument to the formatting strategy by both play methods.
        /// </summary>
        public static readonly byte PlayBurstTonesCommandCode = 18;

        /// <summary>
        /// Codes fall in bands: tones 1 to 17, events 64 to 86 and voice indicators 128 to 147.
        /// Every value fits in a byte, which the byte casts in the play methods depend on. An
        /// indicator with no entry here makes GetIndicatorCode return null.
        /// </summary>
        private static readonly Dictionary<Indicator, int> IndicatorCodeMap = new Dictionary<Indicator, int>
        {
            { Indicator.Slow, 1 },
            { Indicator.Normal, 2 },
            { Indicator.Fast, 3 },
            { Indicator.Quick, 4 },
            { Indicator.LowBattWarning, 5 },
            { Indicator.Telecoil, 6 },
            { Indicator.LowBattShutDown, 7 },
            { Indicator.Standby, 8 },
            { Indicator.VCBeepTone, 9 },
            { Indicator.DiagPassedTone, 10 },
            { Indicator.DiagFailedTone, 11 },
            { Indicator.FollowUpReminderTone, 12 },
            { Indicator.CueTone, 13 },
            { Indicator.PowerOnTone, 14 },
            { Indicator.T2WakeTone, 15 },
            { Indicator.SpecialFeatureTone, 16 },
            { Indicator.PhoneAlertTone, 17 },
            { Indicator.Memory1Event, 64 },
            { Indicator.Memory2Event, 65 },
            { Indicator.Memory3Event, 66 },
            { Indicator.Memory4Event, 67 },
            { Indicator.LowBatteryWarningEvent, 68 },
            { Indicator.TelecoilEvent, 69 },
            { Indicator.LowBatteryShutdownEvent, 70 },
            { Indicator.StandbyEvent, 71 },
            { Indicator.SelfDiagPassedEvent, 72 },
            { Indicator.SelfDiagFailedEvent, 73 },
            { Indicator.FollowUpReminderEvent, 74 },
            { Indicator.CueEvent, 75 },
            { Indicator.VCUseGainEvent, 76 },
            { Indicator.Memory5Event, 77 },
            { Indicator.VCMaxEvent, 78 },
            { Indicator.VCMinEvent, 79 },
            { Indicator.VCDefaultEvent, 80 },
            { Indicator.VCIncrementEvent, 81 },
            { Indicator.VCDecrementEvent, 82 },
            { Indicator.PowerOnEvent, 83 },
            { Indicator.T2WakeEvent, 84 },
            { Indicator.SpecialFeatureEvent, 85 },
            { Indicator.PhoneAlertEvent, 86 },
            { Indicator.Memory1VoiceIndicator, 128 },
            { Indicator.Memory2VoiceIndicator, 129 },
            { Indicator.Memory3VoiceIndicator, 130 },
            { Indicator.Memory4VoiceIndicator, 131 },
            { Indicator.LowBatteryWarningVoiceIndicator, 132 },
            { Indicator.TelecoilVoiceIndicator, 133 },
            { Indicator.LowBatteryShutdownVoiceIndicator, 134 },
            { Indicator.StandbyVoiceIndicator, 135 },
            { Indicator.SelfDiagPassedVoiceIndicator, 136 },
            { Indicator.SelfDiagFailedVoiceIndicator, 137 },
            { Indicator.FollowUpReminderVoiceIndicator, 138 },
            { Indicator.CueVoiceIndicator, 139 },
            { Indicator.VCUseGainVoiceIndicator, 140 },
            { Indicator.Memory5VoiceIndicator, 141 },
            { Indicator.VCMaxVoiceIndicator, 142 },
            { Indicator.VCMinVoiceIndicator, 143 },
            { Indicator.VCDefaultVoiceIndicator, 144 },
            { Indicator.VCIncrementVoiceIndicator, 145 },
            { Indicator.VCDecrementVoiceIndicator, 146 },
            { Indicator.PowerOnVoiceIndicator, 147 },
        };

        private readonly ISlaveCommandFormattingStrategy _formattingStrategy;

        /// <summary>
        /// Kept per instance and overwritten on each capability check, so the remapping follows the
        /// capabilities set passed in most recently.
        /// </summary>
        private CommandMappingState _mappingState = CommandMappingState.None;

        public RoxoPlayIndicatorCommand(ISlaveCommandFormattingStrategy strategy)
        {
            _formattingStrategy = strategy;
        }

        /// <summary>
        /// Remaps at most once and then looks up the table; a remapped value is not remapped again.
        /// For example, in Early FollowUpReminderTone becomes DiagFailedTone and yields 11, while
        /// in Late DiagFailedTone becomes SelfDiagFailedEvent and yields 73.
        /// </summary>
        protected override int? GetIndicatorCode(Indicator indicator)
        {
            if (_mappingState == CommandMappingState.Early)
            {
                if (indicator == Indicator.FollowUpReminderTone)
                {
                    // There was a mistake in the firmware during the legacy demo period.  Fix it.
                    indicator = Indicator.DiagFailedTone;
                }
            }
            else if (_mappingState == CommandMappingState.Late)
            {
                // In Late, FollowUpReminderTone yields 74, VCBeepTone and VCUseGainVoiceIndicator
                // both yield Normal's 2, and DiagPassedTone, DiagFailedTone and CueTone yield
                // their event codes 72, 73 and 75.
                if (indicator == Indicator.FollowUpReminderTone)
                {
                    // There was a mistake in the firmware during the legacy demo period.  Fix it.
                    indicator = Indicator.FollowUpReminderEvent;
                }
                else if ((indicator == Indicator.VCBeepTone) || (indicator == Indicator.VCUseGainVoiceIndicator))
                {
                    // The VC beep was changed from a single-pulse tone to a three-pulse pattern, so VC indications
                    // play the three-pulse pattern.
                    indicator = Indicator.Normal;
                }
                else if (indicator == Indicator.DiagPassedTone)
                {
                    // The event tones were added while the old tones were left in, so the old tones play the
                    // corresponding events.
                    indicator = Indicator.SelfDiagPassedEvent;
                }
                else if (indicator == Indicator.DiagFailedTone)
                {
                    indicator = Indicator.SelfDiagFailedEvent;
                }
                else if (indicator == Indicator.CueTone)
                {
                    indicator = Indicator.CueEvent;
                }
            }

            // An unmapped indicator gives null instead of throwing.
            if (!IndicatorCodeMap.TryGetValue(indicator, out var code))
            {
                return null;
            }

            return code;
        }

        /// <summary>
        /// Builds the slave command buffer with the burst-tone code first and the indicator code as
        /// the last byte, then runs it synchronously.
        /// </summary>
        protected override void PlayIndicator(int indicatorCode)
        {
            var buffer = _formattingStrategy.CreateSlaveCommandBuffer(
                PlayBurstTonesCommandCode, 0, 2u, 0, (byte)indicatorCode);
            Connection.ExecuteSlaveCommand(buffer, true);
            Logger.Debug("Play Stored Indicator Sequence");
        }

        /// <summary>
        /// Builds the same buffer as PlayIndicator but sends it with the async call;
        /// ConfigureAwait(false) lets the continuation run off the caller's context.
        /// </summary>
        protected override async Task StartPlayingIndicatorAsync(int indicatorCode, int repeatCount)
        {
            var buffer = _formattingStrategy.CreateSlaveCommandBuffer(
                PlayBurstTonesCommandCode, 0, 2u, 0, (byte)indicatorCode);
            await Connection.ExecuteSlaveCommandAsync(buffer, true).ConfigureAwait(false);
            Logger.Debug("Start Playing Stored Indicator Sequence");
        }

        /// <summary>
        /// Has a side effect: besides answering availability, it picks the mapping state used by
        /// later GetIndicatorCode calls.
        /// </summary>
        public override bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            if (capabilities.Contains(Capability.RoxoEventDemo))
            {
                _mappingState = CommandMappingState.Late;
            }
            else
            {
                _mappingState = CommandMappingState.Early;
            }

            // Availability depends only on RoxoPulseTones, and RoxoEventDemo affects only the
            // mapping state, so the state is updated even when false is returned.
            return capabilities.Contains(Capability.RoxoPulseTones);
        }
    }
}
