/*
 * Exposes touch tone on demand as an adjustment, mirrors whether any touch tone is enabled, and
 * stores a two-digit remote lock code in two key-index parameters. The getter turns each stored
 * index into a digit through a switch, and the setter runs the reverse switch, so a code that is
 * written reads back unchanged. After dependency resolution, a rule for the any-touch-tone
 * adjustment is reapplied whenever the on-demand switch or the optional user-control remote
 * setting changes position.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.TouchToneOnDemand.Rules;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.TouchToneOnDemand.Implementation
{
    /// <summary>
    /// Exposes the ability to enable Touch Tone on demand, to enable any Touch Tone at all (i.e. enable TV
    /// acc port input), and to manage the touch tone remote Lock Code.
    /// </summary>
    public class TouchToneOnDemandFeature : ITouchToneOnDemandFeature, IFeature, IDependencyResolutionListener
    {
        /// <summary>
        /// Backing adjustment for IsAnyTouchToneEnabled. It is null when no position map was given,
        /// and then no rule is wired up.
        /// </summary>
        private readonly IAdjustment<bool> _isTouchToneEnabled;
        private readonly IParameterValueProvider<int> _dtmfRemoteProgInitFirstKeyIndexParameterValueProvider;
        private readonly IParameterValueProvider<int> _dtmfRemoteProgInitSecondKeyIndexParameterValueProvider;

        /// <summary>
        /// Optional dependency that may stay null, which is why every use goes through a
        /// null-conditional access.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IUserControlsFeature _userControlsFeature;

        public TouchToneOnDemandFeature(IPositionMap<bool> touchToneOnDemandEnabledPositionMap, IPositionMap<bool> touchToneEnabledPositionMap,
            IParameterValueProvider<int> dtmfRemoteProgInitFirstKeyIndexParameterValueProvider,
            IParameterValueProvider<int> dtmfRemoteProgInitSecondKeyIndexParameterValueProvider,
            IAdjustmentFactory adjustmentFactory, Common.Logging.Logger logger)
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            var categorizedLogger = logger.BindCategory(nameof(TouchToneOnDemandFeature));

            // Either map may be null, which leaves the matching adjustment null instead of
            // throwing.
            if (touchToneOnDemandEnabledPositionMap != null)
            {
                IsTouchToneOnDemandEnabled = adjustmentFactory.CreateAdjustment(
                    touchToneOnDemandEnabledPositionMap, nameof(ITouchToneOnDemandFeature), nameof(IsTouchToneOnDemandEnabled), null, categorizedLogger);
            }

            if (touchToneEnabledPositionMap != null)
            {
                _isTouchToneEnabled = adjustmentFactory.CreateAdjustment(
                    touchToneEnabledPositionMap, nameof(ITouchToneOnDemandFeature), "IsAnyTouchToneEnabled", null,
                    categorizedLogger);
            }

            _dtmfRemoteProgInitFirstKeyIndexParameterValueProvider = dtmfRemoteProgInitFirstKeyIndexParameterValueProvider;
            _dtmfRemoteProgInitSecondKeyIndexParameterValueProvider = dtmfRemoteProgInitSecondKeyIndexParameterValueProvider;
        }

        public IAdjustment<bool> IsTouchToneOnDemandEnabled { get; }

        public IReadOnlyAdjustment<bool> IsAnyTouchToneEnabled { get { return _isTouchToneEnabled; } }

        public int TouchToneLockCode
        {
            get
            {
                var first = GetTouchToneKeyFromParameterValue(_dtmfRemoteProgInitFirstKeyIndexParameterValueProvider.ParameterValue, true);
                var second = GetTouchToneKeyFromParameterValue(_dtmfRemoteProgInitSecondKeyIndexParameterValueProvider.ParameterValue, false);

                // The first index decodes to 5..9 and the second to 0..9, so the code read back
                // always lies in 50..99. For example, indexes 5 and 2 give 5*10+7 = 57.
                return first * 10 + second;
            }
            set
            {
                // The equality test runs before the range check, so setting the current code again
                // writes nothing and raises no event.
                if (TouchToneLockCode == value) return;

                if (value < 50 || value > 99)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "value should be in the [50,99] range.");
                }

                // Tens and units are encoded separately: 57 writes index 5 for the first key and
                // index 2 for the second, and the getter decodes these back to 57.
                _dtmfRemoteProgInitFirstKeyIndexParameterValueProvider.ParameterValue = GetParameterValueFromTouchToneKey(value / 10, true);
                _dtmfRemoteProgInitSecondKeyIndexParameterValueProvider.ParameterValue = GetParameterValueFromTouchToneKey(value % 10, false);

                TouchToneLockCodeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TouchToneLockCodeChanged;

        /// <summary>
        /// Maps a stored index to a key digit. For the first key, several listed indexes and any
        /// unlisted value such as 3 all give 9. For the second key, each listed index gives its own
        /// digit.
        /// </summary>
        private static int GetTouchToneKeyFromParameterValue(int value, bool isFirst)
        {
            switch (value)
            {
                case 0:
                    return isFirst ? 9 : 1;
                case 1:
                    return isFirst ? 9 : 4;
                case 2:
                    return 7;
                case 4:
                    return isFirst ? 9 : 2;
                case 5:
                    return 5;
                case 6:
                    return 8;
                case 7:
                    return isFirst ? 9 : 0;
                case 8:
                    return isFirst ? 9 : 3;
                case 9:
                    return 6;
                default:
                    return 9;
            }
        }

        /// <summary>
        /// Reverses the decoder for the digits the setter can pass. First-key digits 5..9 give
        /// indexes 5, 9, 2, 6 and 10. Units 0..9 each get their own index, with 9 falling to the
        /// default 10.
        /// </summary>
        private static int GetParameterValueFromTouchToneKey(int key, bool isFirst)
        {
            switch (key)
            {
                case 0:
                    return isFirst ? 10 : 7;
                case 1:
                    return isFirst ? 10 : 0;
                case 2:
                    return isFirst ? 10 : 4;
                case 3:
                    return isFirst ? 10 : 8;
                case 4:
                    return isFirst ? 10 : 1;
                case 5:
                    return 5;
                case 6:
                    return 9;
                case 7:
                    return 2;
                case 8:
                    return 6;
                default:
                    return 10;
            }
        }

        public void OnDependenciesResolved()
        {
            // Without the any-touch-tone adjustment there is nothing for the rule to set, so no
            // handlers are attached.
            if (IsAnyTouchToneEnabled != null)
            {
                var setT2EnabledRule = new SetT2EnabledRule(
                    _isTouchToneEnabled, IsTouchToneOnDemandEnabled, _userControlsFeature?.IsTouchToneRemoteControlEnabled);

                if (IsTouchToneOnDemandEnabled != null)
                {
                    // The handlers are attached here, not in the constructor, because the
                    // user-controls dependency is injected into a field instead of being passed to
                    // the constructor.
                    IsTouchToneOnDemandEnabled.PositionChanged += (sender, args) =>
                    {
                        setT2EnabledRule.Apply();
                    };
                }
                if (_userControlsFeature?.IsTouchToneRemoteControlEnabled != null)
                {
                    _userControlsFeature.IsTouchToneRemoteControlEnabled.PositionChanged += (sender, args) =>
                    {
                        setT2EnabledRule.Apply();
                    };
                }
            }
        }
    }
}
