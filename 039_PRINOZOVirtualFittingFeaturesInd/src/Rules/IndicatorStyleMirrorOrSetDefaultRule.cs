using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// Rule for mirroring VR indication changes between binaural sides.
    /// </summary>
    public class IndicatorStyleMirrorOrSetDefaultRule: IIndicatorStyleMirrorRule
    {
        /// <summary>Helper rule</summary>
        private readonly IAdjustmentPositionDependencyRule<IndicatorStyle, IndicatorStyle> _baseRule;

        /// <summary>
        /// Environment feature preset of the other side
        /// </summary>
        private readonly IEnvironmentsFeaturePreset _otherSideEnvironmentsFeaturePreset;

        /// <summary>
        /// Helper class for detecting changes in Other Side phrase indication.
        /// If Other Side phrase changing is in progress, we should avoid setting a default indicator style on this side as well.
        /// This is because indicator style change is requested only for the indicator there is currently editing in Other Side.
        /// Phrase indication can be changed by UI editing or by indicator style mirroring from Other Side.
        /// </summary>
        private readonly IIndicatorPhraseChanging _otherSideIndicatorPhraseChanging;

        /// <summary>Helper class for detecting movements.</summary>
        private readonly IPresetMovementListener _otherSidePresetMovementListener;

        /// <summary>Helper class for detecting movements.</summary>
        private readonly IPresetMovementListener _presetMovementListener;

        /// <summary>Index of a preset of which side this rule instance is bound to.</summary>
        private readonly int? _presetIndex;

        /// <summary>
        /// Indicates if sides can have different environments.
        /// If so, setting a default is to be skipped when indication is set on this side but, other side has, e.g. Telephone environment enabled.
        /// </summary>
        private readonly bool _sidesCanHaveDifferentEnvironments;

        /// <summary>Helper class for disallowing executing certain functionality that depends on changes that are result of executing MirrorPositionRule.</summary>
        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;

        /// <summary>
        /// True if is within Apply method.
        /// Used by other classes to detect when they should ignore events (e.g. LocalizationService) related to mirroring.
        /// </summary>
        public bool IsIndicatorStyleMirrorRunning { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="otherSideEnvironmentsFeaturePreset">Environment feature preset of the other side</param>
        /// <param name="otherSideIndicatorPhraseChanging">Helper class for detecting changes in Other Side phrase indication.</param>
        /// <param name="otherSidePresetMovementListener">Helper class for detecting movements.</param>
        /// <param name="presetMovementListener">Helper class for detecting movements.</param>
        /// <param name="presetIndex">Index of a preset of which side this rule instance is bound to.</param>
        /// <param name="sidesCanHaveDifferentEnvironments">
        /// Indicates if sides can have different environments.
        /// If so, setting a default is to be skipped when indication is set on this side but, other side has, e.g. Telephone environment enabled.
        /// </param>
        /// <param name="mirrorChangesSuppressor">Helper class for disallowing executing certain functionality that depends on changes that are result of executing MirrorPositionRule.</param>
        public IndicatorStyleMirrorOrSetDefaultRule(
            IEnvironmentsFeaturePreset otherSideEnvironmentsFeaturePreset, 
            IIndicatorPhraseChanging otherSideIndicatorPhraseChanging,
            IPresetMovementListener otherSidePresetMovementListener,
            IPresetMovementListener presetMovementListener,
            int? presetIndex,
            bool sidesCanHaveDifferentEnvironments,
            IMirrorChangesSuppressor mirrorChangesSuppressor)
        {

            // Unlike the non-memory rule, deserializing is not filtered here; Apply checks
            // IsDeserializing itself and only on the set-default branch, so plain mirroring still
            // runs during load.
            _baseRule =
                (new MirrorPositionRule<IndicatorStyle>(mirrorChangesSuppressor))
                    .IgnoreWhenAffectedAdjustmentDisabled();
            _otherSideEnvironmentsFeaturePreset = otherSideEnvironmentsFeaturePreset;
            _otherSideIndicatorPhraseChanging = otherSideIndicatorPhraseChanging;
            _otherSidePresetMovementListener = otherSidePresetMovementListener.ThrowIfNull("otherSidePresetMovementListener");
            _presetMovementListener = presetMovementListener.ThrowIfNull("presetMovementListener");
            _presetIndex = presetIndex;
            _sidesCanHaveDifferentEnvironments = sidesCanHaveDifferentEnvironments;
            _mirrorChangesSuppressor = mirrorChangesSuppressor;
        }

        /// <summary> Applies the rule. </summary>
        /// <param name="changingAdjustment"> Adjustment which has new position. </param>
        /// <param name="positionChangeInfo"> Event args with info about position change. </param>
        /// <param name="affectedAdjustment"> Adjustment affected by position change. </param>
        public void Apply(IReadOnlyAdjustment<IndicatorStyle> changingAdjustment, PositionChangedEventArgs<IndicatorStyle> positionChangeInfo, IAdjustment<IndicatorStyle> affectedAdjustment)
        {
            // When the other side's environment preset asks to skip binaural sync, neither
            // mirroring nor defaulting happens, and the running flag is never raised.
            if ((_otherSideEnvironmentsFeaturePreset as IHasEnvironmentBinauralSyncStatus)?.ForceSkipSynchronization == true)
            {
                return;
            }

            // The flag is reset in finally so that an exception thrown by the base rule or by
            // TrySetPosition cannot leave it stuck at true.
            try
            {
                // Other classes poll this flag during the call to ignore events caused by the
                // mirror.
                IsIndicatorStyleMirrorRunning = true;
                // Mirroring is the normal path. The default is set only when no preset movement is
                // running on either side and the other side reports that it is setting a default
                // phrase for this preset index. A null phrase helper, or any answer other than
                // true, falls back to mirroring.
                if (_presetMovementListener.IsPresetMovementInProgress || _otherSidePresetMovementListener.IsPresetMovementInProgress ||
                    _otherSideIndicatorPhraseChanging?.SettingDefaultIndicatorPhrase(_presetIndex) != true)
                {
                    // A movement on either side means presets are being rearranged, so the style
                    // is copied rather than defaulted.
                    _baseRule.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
                }
                else if (!_mirrorChangesSuppressor.AreMirrorChangesSuppressed && !positionChangeInfo.IsDeserializing)
                {
                    // If the sides cannot differ in environment, nothing is set here, and
                    // mirroring is skipped too on this branch.
                    if (_sidesCanHaveDifferentEnvironments)
                    {
                        // The default is set only when the other side's environment is known and
                        // not disabled; a null preset gives null, which is not false, so it is
                        // skipped.
                        if (_otherSideEnvironmentsFeaturePreset?.Environment.Position.IsDisabledEnvironment == false)
                        {
                            // TrySetPosition is used, so a target that cannot take Speech is left
                            // unchanged instead of failing.
                            affectedAdjustment.TrySetPosition(IndicatorStyle.Speech);
                        }
                    }
                }
            }
            finally
            {
                IsIndicatorStyleMirrorRunning = false;
            }
        }
    }
}
