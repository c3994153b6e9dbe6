/*
 * Finds and settles left/right mismatches in the LE Audio accessory settings of a pair of hearing
 * aids. The per-aid lookup, comparison and copying are left to the shared BinauralConflictManager.
 * Each adjustment is named by a small static selector that reads one property off the aid's
 * IAccessoriesLEAudioFeature, and these selectors are handed to the manager. Nine adjustments take
 * the reported path: GetConflicts labels each mismatch, and Resolve passes the chosen side to the
 * manager's slave-to-master copy. The broadcast equalizer and sleep-monitor mic reduction are
 * never reported; ResolveAutomatically merges them through the two private rule methods.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using Data = PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class LEAudioAccessoriesBinauralConflictResolver : IBinauralConflictResolver, IBinauralConflictResolverSupport, IBinauralAutomaticConflictResolver
    {
        /// <summary>
        /// Supplies both aids and the generic detect, copy and auto-resolve routines used by the
        /// instance methods.
        /// </summary>
        private readonly BinauralConflictManager _manager;

        public LEAudioAccessoriesBinauralConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Builds a new list on each call, so if every adjustment already matches, the result is an
        /// empty list rather than null. Each of the nine adjustments is checked once. When the
        /// manager returns a non-null conflict, the conflict is tagged with its adjustment name and
        /// pairing category and then added. The order of the checks sets the order of the returned
        /// entries.
        /// </summary>
        public IEnumerable<Conflict> GetConflicts()
        {
            var conflicts = new List<Conflict>();

            // Zenrovio Unicast Microphone reduction
            var conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<MicrophoneLevel>(ZenrovioUnicastAttenuationLevelAction);
            if (conflict != null)
            {
                // Labelling is what tells entries apart: three checks share the MicrophoneLevel
                // type and four share AccessoryEqualizerPosition, so the type argument alone does
                // not identify the setting.
                conflict.AdjustmentName = AdjustmentName.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.ZenrovioUnicastAccessoryMicReduction;
                conflicts.Add(conflict);
            }

            // Zenrovio Unicast Equalizer
            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<AccessoryEqualizerPosition>(ZenrovioUnicastEqualizerAction);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.ZenrovioUnicastEqualizerAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.ZenrovioUnicastAccessoryEqualizer;
                conflicts.Add(conflict);
            }

            // Favorite Button Action
            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<FavoriteButtonAction>(FavoriteButtonAction);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.FavoriteButtonAction;
                conflict.PairingConflictCategory = PairingConflictCategory.RemoteControl;
                conflicts.Add(conflict);
            }

            // Broadcast Audio Microphone Reduction.
            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<MicrophoneLevel>(BroadcastAttenuationLevelAction);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.BroadcastMicrophoneAttenuationLevelAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.BroadcastAccessoryMicReduction;
                conflicts.Add(conflict);
            }

            // TV Streamer Equalizer
            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<AccessoryEqualizerPosition>(TvStreamerEqualizerAction);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.TvStreamerBroadcastEqualizerAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.TvStreamerAccessoryEqualizer;
                conflicts.Add(conflict);
            }

            // Broadcast Audio Auto Start/Stop
            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<BroadcastAutoStartStopPosition>(BroadcastAutoStartStopAction);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.BroadcastAutoStartStopAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.BroadcastAccessoryAutoStart;
                conflicts.Add(conflict);
            }

            // Other Microphone Reduction.
            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<MicrophoneLevel>(OtherMicrophoneAttenuationLevelAction);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.OtherMicrophoneAttenuationLevelAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.OtherAccessoryMicReduction;
                conflicts.Add(conflict);
            }

            // Other Equalizer
            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<AccessoryEqualizerPosition>(OtherEqualizerAction);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.OtherEqualizerAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.OtherAccessoryEqualizer;
                conflicts.Add(conflict);
            }

            // Phone Streaming Equalization
            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<AccessoryEqualizerPosition>(PhoneStreamingEqualizerAction);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.PhoneEqualizerAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.PhoneStreamingEqualizer;
                conflicts.Add(conflict);
            }

            return conflicts;
        }

        /// <summary>
        /// Covers the same nine adjustments that GetConflicts inspects, in a different order. The
        /// broadcast equalizer and sleep-monitor mic reduction are absent because
        /// ResolveAutomatically handles them. An adjustment added to GetConflicts but not here
        /// would be reported yet never touched by Resolve.
        /// </summary>
        public void Resolve(Data.Side sideChosen)
        {
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, FavoriteButtonAction);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, BroadcastAutoStartStopAction);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, BroadcastAttenuationLevelAction);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, TvStreamerEqualizerAction);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, OtherMicrophoneAttenuationLevelAction);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, OtherEqualizerAction);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, ZenrovioUnicastAttenuationLevelAction);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, ZenrovioUnicastEqualizerAction);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, PhoneStreamingEqualizerAction);
        }

        /// <summary>
        /// Runs the equalizer rule and then the mic-reduction rule, passing each a selector and the
        /// optional side. The rule receives both aids' adjustments and a nullable master side.
        /// </summary>
        public void ResolveAutomatically(Data.Side? sideToCopyIntoFirstFitDevice)
        {
            _manager.AutoResolveVhaAdjustmentPositionsBySpecialRule<AccessoryEqualizerPosition>(ResolveBroadcastEqualizerConflicts, BroadcastEqualizerAction, sideToCopyIntoFirstFitDevice);
            _manager.AutoResolveVhaAdjustmentPositionsBySpecialRule<MicrophoneLevel>(ResolveSleepMonitorMicReductionConflicts, SleepMonitorAttenuationLevelAction, sideToCopyIntoFirstFitDevice);
        }

        /// <summary>
        /// Merges the two broadcast equalizer settings into one value written to both aids. A null
        /// adjustment on either side, or positions that are already equal, ends the method with no
        /// writes. With a side given, Right selects the left aid's position and any other side
        /// selects the right aid's position. Without a side, Equalized gives way to the other
        /// side's value.
        /// </summary>
        private static void ResolveBroadcastEqualizerConflicts(IAdjustment<AccessoryEqualizerPosition> leftAdjustment, IAdjustment<AccessoryEqualizerPosition> rightAdjustment, Data.Side? masterSide)
        {
            if (leftAdjustment == null || rightAdjustment == null || leftAdjustment.Position == rightAdjustment.Position)
            {
                return;
            }

            AccessoryEqualizerPosition desiredEqualizerPosition;
            if (masterSide != null)
            {
                // Example: masterSide Right, left Equalized, right any other position, so both
                // aids end up Equalized.
                desiredEqualizerPosition = (masterSide == Data.Side.Right) ? leftAdjustment.Position : rightAdjustment.Position;
            }
            else
            {
                // The positions differ here, so the result is never Equalized. For example, left
                // Equalized and right X gives X on both, and two different non-Equalized values
                // keep the left one.
                desiredEqualizerPosition = (leftAdjustment.Position == AccessoryEqualizerPosition.Equalized) ? rightAdjustment.Position : leftAdjustment.Position;
            }

            // Both sides are written, including the one that already holds the value, through
            // SetPositionEvenIfDisabled rather than the Position setter.
            leftAdjustment.SetPositionEvenIfDisabled(desiredEqualizerPosition);
            rightAdjustment.SetPositionEvenIfDisabled(desiredEqualizerPosition);
        }

        /// <summary>
        /// Follows the same shape as the equalizer rule for the sleep-monitor mic reduction level.
        /// It exits early on a null adjustment or equal levels. With a side given, Right picks the
        /// left level. Without a side, Off gives way to the other side's level.
        /// </summary>
        private static void ResolveSleepMonitorMicReductionConflicts(IAdjustment<MicrophoneLevel> leftAdjustment, IAdjustment<MicrophoneLevel> rightAdjustment, Data.Side? masterSide)
        {
            if (leftAdjustment == null || rightAdjustment == null || leftAdjustment.Position == rightAdjustment.Position)
            {
                return;
            }

            MicrophoneLevel desiredMicrophoneLevel;
            if (masterSide != null)
            {
                desiredMicrophoneLevel = (masterSide == Data.Side.Right) ? leftAdjustment.Position : rightAdjustment.Position;
            }
            else
            {
                // Example: left Off and right level L gives L on both. Two different non-Off
                // levels keep the left one, so Off can only result when a side is given.
                desiredMicrophoneLevel = (leftAdjustment.Position != MicrophoneLevel.Off) ? leftAdjustment.Position : rightAdjustment.Position;
            }

            leftAdjustment.SetPositionEvenIfDisabled(desiredMicrophoneLevel);
            rightAdjustment.SetPositionEvenIfDisabled(desiredMicrophoneLevel);
        }

        /// <summary>
        /// Both aids must support the LE Audio accessories component; support on one side alone
        /// returns false.
        /// </summary>
        public bool IsConflictResolverSupportedBinaurally()
        {
            return _manager.LeftAid.IsComponentSupported<IAccessoriesLEAudioFeature>() && _manager.RightAid.IsComponentSupported<IAccessoriesLEAudioFeature>();
        }

        /// <summary>
        /// Each selector's return type must match the type argument it is used with in GetConflicts
        /// or in the automatic rules.
        /// </summary>
        private static IAdjustment<FavoriteButtonAction> FavoriteButtonAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().FavoriteButtonActionAdjustment;
        }

        private static IAdjustment<BroadcastAutoStartStopPosition> BroadcastAutoStartStopAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().BroadcastAutoStartStopAdjustment;
        }

        private static IAdjustment<MicrophoneLevel> BroadcastAttenuationLevelAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().BroadcastMicrophoneAttenuationLevelAdjustment;
        }

        private static IAdjustment<MicrophoneLevel> OtherMicrophoneAttenuationLevelAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().OtherMicrophoneAttenuationLevelAdjustment;
        }

        private static IAdjustment<MicrophoneLevel> ZenrovioUnicastAttenuationLevelAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().ZenrovioUnicastMicrophoneAttenuationLevelAdjustment;
        }

        /// <summary>
        /// Used only by ResolveAutomatically; GetConflicts and Resolve never look at this
        /// adjustment.
        /// </summary>
        private static IAdjustment<MicrophoneLevel> SleepMonitorAttenuationLevelAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().SleepMonitorMicReductionAdjustment;
        }

        /// <summary>
        /// Used only by ResolveAutomatically, with the special broadcast equalizer rule rather than
        /// the reported-conflict path.
        /// </summary>
        private static IAdjustment<AccessoryEqualizerPosition> BroadcastEqualizerAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().BroadcastEqualizerAdjustment;
        }

        private static IAdjustment<AccessoryEqualizerPosition> OtherEqualizerAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().OtherEqualizerAdjustment;
        }

        private static IAdjustment<AccessoryEqualizerPosition> PhoneStreamingEqualizerAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().PhoneStreamingEqualizerAdjustment;
        }

        private static IAdjustment<AccessoryEqualizerPosition> ZenrovioUnicastEqualizerAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().ZenrovioUnicastEqualizerAdjustment;
        }

        private static IAdjustment<AccessoryEqualizerPosition> TvStreamerEqualizerAction(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IAccessoriesLEAudioFeature>().TVStreamerEqualizerAdjustment;
        }
    }
}
