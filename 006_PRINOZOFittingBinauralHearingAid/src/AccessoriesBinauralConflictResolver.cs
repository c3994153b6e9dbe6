/*
 * Finds and resolves left/right mismatches in a hearing-aid pair's accessory settings: four
 * non-pairable BLE adjustments and six BLE accessory equalizer adjustments. Each adjustment is
 * reached through a private mapper that takes one virtual hearing aid and returns that aid's
 * adjustment. The mappers are handed to the shared BinauralConflictManager, which does the
 * comparing and writing for both aids. GetConflicts and Resolve walk the same ten mappers in the
 * same order, so an adjustment added to one list needs adding to the other.
 * IsConflictResolverSupportedBinaurally tells whether both aids carry the accessories feature at
 * all.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// IBinauralConflictResolver implementation, for Accessories.
    /// </summary>
    /// <remarks>
    /// This class is NOT thread safe.
    /// </remarks>
    public class AccessoriesBinauralConflictResolver : IBinauralConflictResolver, IBinauralConflictResolverSupport
    {
        /// <summary>
        /// Supplies both aids and does all comparing and copying. It is not null-checked here, so a
        /// null manager only fails at the first call into it.
        /// </summary>
        private readonly BinauralConflictManager _manager;

        public AccessoriesBinauralConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Builds a fresh list on each call; when no adjustment is reported as conflicting it
        /// returns an empty list, not null.
        /// </summary>
        public IEnumerable<Conflict> GetConflicts()
        {
            var conflicts = new List<Conflict>();
            Conflict conflict;

            // A null result means the manager reported no conflict for this adjustment. A non-null
            // conflict is labelled with the adjustment name and the pairing category before it is
            // added, so the list order follows the order of these checks.
            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<FavoriteButtonAction>(FavoriteButtonAction);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.FavoriteButtonAction;
                conflict.PairingConflictCategory = PairingConflictCategory.RemoteControl;
                conflicts.Add(conflict);
            }

            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<MicrophoneLevel>(AidMicrophoneLevelDuringStreaming);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.GlobalAccessoryStreamingMicAttenuation;
                // Two streaming microphone levels share the MicrophoneSettingsPerMemory category,
                // so a caller grouping by category sees both under one heading while
                // AdjustmentName still tells them apart.
                conflict.PairingConflictCategory = PairingConflictCategory.MicrophoneSettingsPerMemory;
                conflicts.Add(conflict);
            }

            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<MicrophoneLevel>(AidMicrophoneLevelDuringNuanceStreaming);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.NuanceTableMicStreamingMicAttenuation;
                conflict.PairingConflictCategory = PairingConflictCategory.MicrophoneSettingsPerMemory;
                conflicts.Add(conflict);
            }

            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<MicrophoneLevel>(AidMicrophoneLevelDuringPhoneStreaming);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.PhoneMicStreamingMicAttenuation;
                // The phone microphone level is filed under PhoneStreamingSound rather than with
                // the other two microphone levels.
                conflict.PairingConflictCategory = PairingConflictCategory.PhoneStreamingSound;
                conflicts.Add(conflict);
            }

            // From here on the adjustments are equalizer positions reached through BleAccessories
            // instead of BleNonPairableAccessories.
            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<AccessoryEqualizerPosition>(ApplePhoneCallStreamingEqualizerAdjustment);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.ApplePhoneCallStreamingEqualizerAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.ApplePhoneCallStreamingSound;
                conflicts.Add(conflict);
            }

            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<AccessoryEqualizerPosition>(MiniRemoteMicStreamingEqualizerAdjustment);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.MiniRemoteMicStreamingEqualizerAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.MiniRemoteMic;
                conflicts.Add(conflict);
            }

            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<AccessoryEqualizerPosition>(NuanceStreamingEqualizerAdjustment);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.NuanceStreamingEqualizerAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.NuanceTableMic;
                conflicts.Add(conflict);
            }

            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<AccessoryEqualizerPosition>(PhoneEqualizerAdjustment);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.PhoneEqualizerAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.PhoneEqualizer;
                conflicts.Add(conflict);
            }

            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<AccessoryEqualizerPosition>(RemoteMicStreamingEqualizerAdjustment);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.RemoteMicStreamingEqualizerAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.RemoteMicStreaming;
                conflicts.Add(conflict);
            }

            conflict = _manager.GetConflictBetweenTwoAdjustmentPositions<AccessoryEqualizerPosition>(TvStreamingEqualizerAdjustment);
            if (conflict != null)
            {
                conflict.AdjustmentName = AdjustmentName.TvStreamingEqualizerAdjustment;
                conflict.PairingConflictCategory = PairingConflictCategory.TVStreaming;
                conflicts.Add(conflict);
            }

            return conflicts;
        }

        /// <summary>
        /// Passes the chosen side to the manager for each of the ten adjustments listed in
        /// GetConflicts, one call per adjustment, whether or not GetConflicts reported a conflict
        /// for it. The calls run one after another and nothing here undoes earlier calls, so if one
        /// throws, the adjustments before it have already been handled and those after it are not
        /// reached.
        /// </summary>
        public void Resolve(Side sideChosen)
        {
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster<FavoriteButtonAction>(sideChosen, FavoriteButtonAction);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster<MicrophoneLevel>(sideChosen, AidMicrophoneLevelDuringStreaming);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster<MicrophoneLevel>(sideChosen, AidMicrophoneLevelDuringNuanceStreaming);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster<MicrophoneLevel>(sideChosen, AidMicrophoneLevelDuringPhoneStreaming);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster<AccessoryEqualizerPosition>(sideChosen, ApplePhoneCallStreamingEqualizerAdjustment);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster<AccessoryEqualizerPosition>(sideChosen, MiniRemoteMicStreamingEqualizerAdjustment);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster<AccessoryEqualizerPosition>(sideChosen, NuanceStreamingEqualizerAdjustment);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster<AccessoryEqualizerPosition>(sideChosen, PhoneEqualizerAdjustment);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster<AccessoryEqualizerPosition>(sideChosen, RemoteMicStreamingEqualizerAdjustment);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster<AccessoryEqualizerPosition>(sideChosen, TvStreamingEqualizerAdjustment);
        }

        /// <summary>
        /// True only when both the left and the right aid report IAccessoriesFeature as supported.
        /// The &amp;&amp; stops after the left aid, so the right aid is not queried when the left
        /// one lacks the feature. The false argument is passed through unchanged.
        /// </summary>
        public bool IsConflictResolverSupportedBinaurally()
        {
            return ((IComponentContainer)_manager.LeftAid).IsComponentSupported<IAccessoriesFeature>(false)
                   && ((IComponentContainer)_manager.RightAid).IsComponentSupported<IAccessoriesFeature>(false);
        }

        #region AdjustmentName to Adjustment mappers

        /// <summary>
        /// Mapper passed to the manager as a method group. It yields null when the feature's
        /// BleNonPairableAccessories is null; the three microphone-level mappers below follow the
        /// same shape.
        /// </summary>
        private static IAdjustment<FavoriteButtonAction> FavoriteButtonAction(IVirtualHearingAid aid)
        {
            return ((IComponentContainer)aid)
                .GetComponent<IAccessoriesFeature>()
                .BleNonPairableAccessories?.FavoriteButtonAction;
        }

        private static IAdjustment<MicrophoneLevel> AidMicrophoneLevelDuringStreaming(IVirtualHearingAid aid)
        {
            return ((IComponentContainer)aid)
                .GetComponent<IAccessoriesFeature>()
                .BleNonPairableAccessories?.AidMicrophoneLevelDuringStreaming;
        }

        private static IAdjustment<MicrophoneLevel> AidMicrophoneLevelDuringNuanceStreaming(IVirtualHearingAid aid)
        {
            return ((IComponentContainer)aid)
                .GetComponent<IAccessoriesFeature>()
                .BleNonPairableAccessories?.AidMicrophoneLevelDuringNuanceStreaming;
        }

        private static IAdjustment<MicrophoneLevel> AidMicrophoneLevelDuringPhoneStreaming(IVirtualHearingAid aid)
        {
            return ((IComponentContainer)aid)
                .GetComponent<IAccessoriesFeature>()
                .BleNonPairableAccessories?.AidMicrophoneLevelDuringPhoneStreaming;
        }

        /// <summary>
        /// Unlike the four mappers above, these equalizer mappers are instance methods and use
        /// null-conditional access at every step. A null aid, GetComponent returning null, or a
        /// null BleAccessories therefore each yield a null adjustment instead of an exception.
        /// </summary>
        private IAdjustment<AccessoryEqualizerPosition> ApplePhoneCallStreamingEqualizerAdjustment(
            IVirtualHearingAid vha)
        {
            return ((IComponentContainer)vha)
                ?.GetComponent<IAccessoriesFeature>()
                ?.BleAccessories?.ApplePhoneCallStreamingEqualizerAdjustment;
        }

        private IAdjustment<AccessoryEqualizerPosition> MiniRemoteMicStreamingEqualizerAdjustment(IVirtualHearingAid vha)
        {
            return ((IComponentContainer)vha)
                ?.GetComponent<IAccessoriesFeature>()
                ?.BleAccessories?.MiniRemoteMicStreamingEqualizerAdjustment;
        }

        private IAdjustment<AccessoryEqualizerPosition> NuanceStreamingEqualizerAdjustment(IVirtualHearingAid vha)
        {
            return ((IComponentContainer)vha)
                ?.GetComponent<IAccessoriesFeature>()
                ?.BleAccessories?.NuanceStreamingEqualizerAdjustment;
        }

        private IAdjustment<AccessoryEqualizerPosition> PhoneEqualizerAdjustment(IVirtualHearingAid vha)
        {
            return ((IComponentContainer)vha)
                ?.GetComponent<IAccessoriesFeature>()
                ?.BleAccessories?.PhoneEqualizerAdjustment;
        }

        private IAdjustment<AccessoryEqualizerPosition> RemoteMicStreamingEqualizerAdjustment(IVirtualHearingAid vha)
        {
            return ((IComponentContainer)vha)
                ?.GetComponent<IAccessoriesFeature>()
                ?.BleAccessories?.RemoteMicStreamingEqualizerAdjustment;
        }

        private IAdjustment<AccessoryEqualizerPosition> TvStreamingEqualizerAdjustment(IVirtualHearingAid vha)
        {
            // Paired with the TVStreaming category in GetConflicts and resolved last in Resolve.
            return ((IComponentContainer)vha)
                ?.GetComponent<IAccessoriesFeature>()
                ?.BleAccessories?.TvStreamingEqualizerAdjustment;
        }

        #endregion
    }
}
