/*
 * Finds and resolves per-preset environment mismatches between the left and right aid.
 * GetConflicts gives the shared manager two delegates: the per-side environment lookup and a test
 * that flags only pairs that are incompatible in both directions. It then tags every returned
 * conflict as an environment-name memory conflict. Resolve lets the manager copy the chosen side's
 * values, visiting presets in the order GetPresetCustomIndexesToProcess builds, inside a
 * mirror-change suppression transaction opened on the chosen aid. Binaural support requires the
 * environments feature on both aids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public partial class EnvironmentsBinauralConflictResolver : IBinauralConflictResolver, IBinauralConflictResolverSupport
    {
        /// <summary>
        /// Supplies both aids and the generic compare and resolve routines, which this class drives
        /// with its static delegates.
        /// </summary>
        private readonly BinauralConflictManager _manager;

        public EnvironmentsBinauralConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        public IEnumerable<Conflict> GetConflicts()
        {
            // Conflicts come back with no category; the loop below fills in the
            // environment-specific fields.
            IList<Conflict> conflicts = _manager.GetConflictBetweenTwoPresetAdjustmentPositions(Environment, EnvironmentsAreToBeResolved);

            foreach (Conflict conflict in conflicts)
            {
                SetUpPresetConflictParameters(conflict);
            }

            return conflicts;
        }

        public void Resolve(Side sideChosen)
        {
            // The transaction comes from the chosen side's aid and is disposed only after the
            // manager has finished resolving.
            using ((sideChosen == Side.Left ? _manager.LeftAid : _manager.RightAid).GetComponent<IMirrorChangesSuppressor>().BeginSuppressMirrorChangesTransaction())
            {
                _manager.ResolveConflictBetweenTwoPresetAdjustmentPositionsByRules(sideChosen, ResolvePresetConflicts, GetPresetCustomIndexesToProcess);
            }
        }

        private static readonly IReadOnlyList<EnvironmentName> _defaultTelephoneEnvironmentNames = new List<EnvironmentName>
        {
            EnvironmentName.AutomaticTelecoil,
            EnvironmentName.Telecoil,
            EnvironmentName.AutomaticTelephone,
            EnvironmentName.Telephone
        };

        /// <summary>
        /// Orders presets for resolution: the master's Normal preset first, then the common presets
        /// that are neither offset nor receive-streaming, then the master's offset and
        /// receive-streaming presets. Example: master {0,1,2,3}, slave {0,1,2}, Normal at 0, offset
        /// at 3 gives 0,1,2,3. Offset and receive presets are appended even when they lie outside
        /// the common set.
        /// </summary>
        private static IReadOnlyList<int> GetPresetCustomIndexesToProcess(IVirtualHearingAid masterAid, IVirtualHearingAid slaveAid)
        {
            IEnvironmentsFeature masterEnvironmentsFeature = masterAid.GetComponent<IEnvironmentsFeature>();
            IReadOnlyCollection<int> masterPresets = masterAid.PresetConfiguration.ProductPresets;
            IReadOnlyCollection<int> slavePresets = slaveAid.PresetConfiguration.ProductPresets;

            // First throws if the master has no preset whose environment is Normal.
            int masterNormalPreset = masterEnvironmentsFeature.FeaturePresets.First(p => p.Environment.Position == EnvironmentName.Normal).PresetIndex;

            // The smaller collection is taken as the common range; when the counts are equal, the
            // master's list is used.
            IReadOnlyCollection<int> commonPresetIndexes = masterPresets.Count > slavePresets.Count ? slavePresets : masterPresets;

            // This is a deferred query, so it is evaluated again for each Contains check in the
            // filter and once more when appended.
            IEnumerable<int> offsetAndReceivePresets = masterEnvironmentsFeature.FeaturePresets
                .Where(p => p.Environment.Position.IsReceiveStreaming || p.Environment.Position.EnvironmentType == EnvironmentType.Offset)
                .Select(p => p.PresetIndex);

            var presetsToProcess = new List<int> { masterNormalPreset };
            presetsToProcess.AddRange(commonPresetIndexes.Where(p => p != masterNormalPreset && !offsetAndReceivePresets.Contains(p)));
            presetsToProcess.AddRange(offsetAndReceivePresets);

            return presetsToProcess;
        }


        private static void SetUpPresetConflictParameters(Conflict conflict)
        {
            conflict.AdjustmentName = AdjustmentName.EnvironmentName;
            conflict.PairingConflictCategory = PairingConflictCategory.Memories;
        }

        /// <summary>
        /// True means a conflict. That happens only when both environments exist and neither
        /// ordering passes AreEnvironmentsCompatible. A missing environment on either side never
        /// counts as a conflict.
        /// </summary>
        private static bool EnvironmentsAreToBeResolved(IAdjustment<EnvironmentName> leftSideEnvironment, IAdjustment<EnvironmentName> rightSideEnvironment,
            IVirtualHearingAid leftAid, IVirtualHearingAid rightAid, int presetIndex)
        {
            if (leftSideEnvironment == null || rightSideEnvironment == null)
            {
                return false;
            }
            // The mode stays null when the aid or its audio input feature is null, or when the
            // preset has no phone-streaming adjustment.
            PhoneStreamingMode leftEnvironmentPhoneStreamingMode = leftAid?.GetComponent<IAudioInputFeature>()?.FeaturePresets[presetIndex].Ear2EarPhoneStreamingMode?.Position;
            PhoneStreamingMode rightEnvironmentPhoneStreamingMode = rightAid?.GetComponent<IAudioInputFeature>()?.FeaturePresets[presetIndex].Ear2EarPhoneStreamingMode?.Position;

            return !AreEnvironmentsCompatible(leftSideEnvironment.Position, rightSideEnvironment.Position, leftEnvironmentPhoneStreamingMode, rightEnvironmentPhoneStreamingMode) &&
                   !AreEnvironmentsCompatible(rightSideEnvironment.Position, leftSideEnvironment.Position, rightEnvironmentPhoneStreamingMode, leftEnvironmentPhoneStreamingMode);

        }

        /// <summary>
        /// The check is one-directional, so the caller tests both orders. A pair is compatible when
        /// the other side is Offset and this side is ReceiveStreaming. It is also compatible when
        /// the other side is Offset and this side is TelecoilReceiveStreaming, the other side's
        /// mode is transmitter or null, and this side's mode is a receiver mode or null. Finally,
        /// this side TelecoilLoop against the other side Normal is compatible.
        /// </summary>
        private static bool AreEnvironmentsCompatible(EnvironmentName otherSideEnvironment, EnvironmentName thisSideEnvironment,
            PhoneStreamingMode otherSidePhoneStreamingMode, PhoneStreamingMode thisSidePhoneStreamingMode)
        {
            if (otherSideEnvironment.EnvironmentType == EnvironmentType.Offset &&
                (thisSideEnvironment.EnvironmentType == EnvironmentType.ReceiveStreaming ||
                 thisSideEnvironment.EnvironmentType == EnvironmentType.TelecoilReceiveStreaming &&
                 (otherSidePhoneStreamingMode == null || otherSidePhoneStreamingMode == PhoneStreamingMode.Transmitter ) &&
                 (thisSidePhoneStreamingMode == null || thisSidePhoneStreamingMode.IsAnyOf(PhoneStreamingMode.ReceiverMicrophoneOff, PhoneStreamingMode.ReceiverMicrophoneOn))))
            {
                return true;
            }

            if (thisSideEnvironment == EnvironmentName.TelecoilLoop && otherSideEnvironment == EnvironmentName.Normal)
            {
                return true;
            }

            return false;
        }

        public bool IsConflictResolverSupportedBinaurally()
        {
            return _manager.LeftAid.IsComponentSupported<IEnvironmentsFeature>(false) && _manager.RightAid.IsComponentSupported<IEnvironmentsFeature>(false);
        }

        /// <summary>
        /// Returns null when the aid lacks the environments feature or the preset entry is null.
        /// </summary>
        private static IAdjustment<EnvironmentName> Environment(Int32 presetIndex, IVirtualHearingAid aid)
        {
            return aid.GetComponent<IEnvironmentsFeature>()?.FeaturePresets[presetIndex]?.Environment;
        }
    }
}
