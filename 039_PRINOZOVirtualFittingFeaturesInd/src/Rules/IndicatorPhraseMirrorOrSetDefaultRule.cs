/*
 * Mirrors an indicator phrase to the other side. When the other side is busy setting its own
 * default phrase, this side's phrase is derived from its environment instead. The checks run in
 * order. A session connect on either side stops everything. An other-side preset movement that is
 * not a copy from an external source stops it, and so does a forced skip of synchronization.
 * Mirroring then follows the same test as the frequency rule. Only if mirroring did not run, and
 * the conditions allow, is the fallback environment update applied.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class IndicatorPhraseMirrorOrSetDefaultRule : IAdjustmentPositionDependencyRule<IndicatorPhrase, IndicatorPhrase>
    {
        private readonly IAdjustmentPositionDependencyRule<IndicatorPhrase, IndicatorPhrase> _baseRule;

        private readonly IEnvironmentsFeaturePreset _otherSideEnvironmentsFeaturePreset;
        private readonly IIndicatorPhraseChanging _otherSideIndicatorPhraseChanging;
        private readonly IPresetMovementListener _otherSidePresetMovementListener;

        private readonly IPresetMovementListener _presetMovementListener;
        private readonly ISessionConnectListener _otherSideSessionConnectListener;
        private readonly ISessionConnectListener _sessionConnectListener;
        private readonly int? _presetIndex;
        private readonly bool _sidesCanHaveDifferentEnvironments;

        /// <summary>
        /// Kept apart from the base rule because the fallback update in Apply checks it directly.
        /// </summary>
        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;

        public IndicatorPhraseMirrorOrSetDefaultRule
        (
            IEnvironmentsFeaturePreset otherSideEnvironmentsFeaturePreset,
            IIndicatorPhraseChanging otherSideIndicatorPhraseChanging,
            IPresetMovementListener otherSidePresetMovementListener,
            IPresetMovementListener presetMovementListener,
            ISessionConnectListener sessionConnectListener,
            ISessionConnectListener otherSideSessionConnectListener,
            int? presetIndex,
            bool sidesCanHaveDifferentEnvironments,
            IMirrorChangesSuppressor mirrorChangesSuppressor
        )
        {
            _baseRule = new MirrorPositionRule<IndicatorPhrase>(mirrorChangesSuppressor)
                .IgnoreWhenAffectedAdjustmentDisabled();

            _otherSideEnvironmentsFeaturePreset = otherSideEnvironmentsFeaturePreset;
            _otherSideIndicatorPhraseChanging = otherSideIndicatorPhraseChanging;
            _otherSidePresetMovementListener = otherSidePresetMovementListener.ThrowIfNull(nameof(otherSidePresetMovementListener));
            _presetMovementListener = presetMovementListener.ThrowIfNull(nameof(presetMovementListener));
            _otherSideSessionConnectListener = otherSideSessionConnectListener.ThrowIfNull(nameof(otherSideSessionConnectListener));
            _sessionConnectListener = sessionConnectListener.ThrowIfNull(nameof(sessionConnectListener));
            _presetIndex = presetIndex;
            _sidesCanHaveDifferentEnvironments = sidesCanHaveDifferentEnvironments;
            _mirrorChangesSuppressor = mirrorChangesSuppressor;
        }

        /// <summary>
        /// Set after construction. When null, the fallback update in Apply is skipped without
        /// notice.
        /// </summary>
        public UpdatePhraseByEnvironmentRule UpdatePhraseByEnvironmentRule { get; set;}
        
        public void Apply(IReadOnlyAdjustment<IndicatorPhrase> changingAdjustment, PositionChangedEventArgs<IndicatorPhrase> positionChangeInfo, IAdjustment<IndicatorPhrase> affectedAdjustment)
        {
            if (_sessionConnectListener.IsSessionConnectInProgress
                || _otherSideSessionConnectListener.IsSessionConnectInProgress)
                return;

            // A copy from an external source on the other side lets the rule continue, while any
            // other preset movement there stops it.
            if ((_otherSidePresetMovementListener.IsPresetMovementInProgress && !_otherSidePresetMovementListener.IsCopyFromExternal)
                || (_otherSideEnvironmentsFeaturePreset as IHasEnvironmentBinauralSyncStatus)?.ForceSkipSynchronization == true)
                return;

            // By this point any movement still in progress is either on this side or an external
            // copy on the other side.
            var presetMovementInProgress = _presetMovementListener.IsPresetMovementInProgress
                                           ||
                                           _otherSidePresetMovementListener.IsPresetMovementInProgress;

            if (presetMovementInProgress
                  || _otherSideIndicatorPhraseChanging?.SettingDefaultIndicatorPhrase(_presetIndex) != true)
            {
                // Update indicator only when not setting new default, since the other side will handle it
                _baseRule.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
                // Returning here keeps the environment-based fallback below from running after a
                // mirror.
                return;
            }

            // Reached only when the other side is setting its default phrase and no movement is in
            // progress. A null other-side preset makes the comparison false and skips the update.
            if (!positionChangeInfo.IsDeserializing
                && _sidesCanHaveDifferentEnvironments
                && _otherSideEnvironmentsFeaturePreset?.Environment.Position.IsDisabledEnvironment == false)
            {
                // We are changing environments individually on both sides, but the other side was previously
                // not updated because it was already setting its own default indicator phrase,
                // we will now update our side
                if (_mirrorChangesSuppressor?.AreMirrorChangesSuppressed != true)
                    UpdatePhraseByEnvironmentRule?.Apply(true, false);
            }
        }
    }
}
