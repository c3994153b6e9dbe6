using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// Enables the indicators of the user control functions other than volume, balance, tinnitus and memory (those have
    /// rules of their own) when something can trigger them: a gesture with the function, the other side's function, the
    /// touch tone remote or a BLE accessory, as <see cref="EnableUserControlIndicatorsRule"/> weighs them. The touch
    /// tone remote's beep tones are the DTMF lock indicator; the offline mode indicator is always on.
    /// </summary>
    public class UserControlIndicatorsDependOnMethodOfControlRule
    {
        private readonly IIndicatorsFeature _indicatorsFeature;
        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        private readonly IUserControlsFeature _userControlsFeature;
        private readonly IBleAccessoriesFeature _bleAccessoriesFeature;

        public UserControlIndicatorsDependOnMethodOfControlRule(
            IIndicatorsFeature indicatorsFeature,
            IHearingAidConfiguration hearingAidConfiguration,
            IUserControlsFeature userControlsFeature,
            IBleAccessoriesFeature bleAccessoriesFeature)
        {
            _indicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _userControlsFeature = userControlsFeature;
            _bleAccessoriesFeature = bleAccessoriesFeature;
        }

        /// <summary>
        /// The function types a gesture or the other side can hold whose indicators this rule sets.
        /// </summary>
        public static IReadOnlyCollection<UserControlFunctionType> RelevantUserControlFunctions { get; } = new[]
        {
            UserControlFunctionType.Mute,
            UserControlFunctionType.PowerOff,
            UserControlFunctionType.AccessoryStream,
            UserControlFunctionType.AccessoryVolume,
            UserControlFunctionType.PersonalVoiceAssistant,
            UserControlFunctionType.TuningAssistant,
        };

        private static readonly IReadOnlyCollection<UserControlFunctionType> _defaultedFunctions =
            RelevantUserControlFunctions.Concat(new[] { UserControlFunctionType.ChangeBeepTones, UserControlFunctionType.AlwaysOn }).ToList();

        /// <summary>
        /// Requests that are already satisfied, or that disagree with what the controls allow, are ignored.
        /// </summary>
        public void ApplyUserControl(bool enable, UserControlFunctionType userControlFunctionType, bool isDeserializing)
        {
            var indicators = GetIndicators(userControlFunctionType).ToList();
            if (!indicators.Any() || enable == indicators.Any(i => i.Enabled.Enabled))
                return;

            if (enable != CanEnableIndicators(userControlFunctionType))
                return;

            Apply(indicators, enable, isDeserializing);
        }

        /// <summary>
        /// Sets the indicators of one function type, or of all with <see cref="UserControlFunctionType.All"/>, to what
        /// the controls allow, regardless of their present state.
        /// </summary>
        public void ApplyForceDefaults(UserControlFunctionType userControlFunctionType = UserControlFunctionType.All)
        {
            foreach (var functionType in _defaultedFunctions.Where(f => userControlFunctionType == UserControlFunctionType.All || f == userControlFunctionType))
            {
                Apply(GetIndicators(functionType), CanEnableIndicators(functionType), false);
            }
        }

        private static void Apply(IEnumerable<IIndicator> indicators, bool enable, bool isDeserializing)
        {
            foreach (var indicator in indicators)
            {
                indicator.SetEnabledAdjustmentPositionAndState(enable, isDeserializing);
            }
        }

        private IEnumerable<IIndicator> GetIndicators(UserControlFunctionType userControlFunctionType)
        {
            return GetIndicatorEvents(userControlFunctionType)
                .Where(indicatorEvent => _indicatorsFeature.Indicators.ContainsKey(indicatorEvent))
                .Select(indicatorEvent => _indicatorsFeature.Indicators[indicatorEvent]);
        }

        private IEnumerable<IndicatorEvent> GetIndicatorEvents(UserControlFunctionType userControlFunctionType)
        {
            switch (userControlFunctionType)
            {
                case UserControlFunctionType.Mute:
                    return new[] { IndicatorEvent.Mute };
                case UserControlFunctionType.PowerOff:
                    return new[] { IndicatorEvent.PowerOff };
                case UserControlFunctionType.ChangeBeepTones:
                    return new[] { IndicatorEvent.DtmfLock };
                case UserControlFunctionType.AccessoryStream:
                    return new[] { IndicatorEvent.AccessoryStreamStartStream };
                case UserControlFunctionType.AccessoryVolume:
                    return new[] { IndicatorEvent.AccessoryStreamVolumeMax, IndicatorEvent.AccessoryStreamVolumeMin, IndicatorEvent.AccessoryStreamVolumeSteps };
                case UserControlFunctionType.PersonalVoiceAssistant:
                    return new[] { IndicatorEvent.PersonalAssistantReadyToAssist, IndicatorEvent.PersonalAssistantCommunicationFailure };
                case UserControlFunctionType.TuningAssistant:
                    // Only set for non BLE aids, as the user control rule of the other platforms does.
                    return _hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile)
                        ? Enumerable.Empty<IndicatorEvent>()
                        : new[] { IndicatorEvent.TuningAssistantActivateODAT };
                case UserControlFunctionType.AlwaysOn:
                    return new[] { IndicatorEvent.OfflineMode };
                default:
                    return Enumerable.Empty<IndicatorEvent>();
            }
        }

        private bool CanEnableIndicators(UserControlFunctionType userControlFunctionType)
        {
            var isTouchToneRemoteControlEnabled = _userControlsFeature?.IsTouchToneRemoteControlEnabled?.Position == true;
            var isUserControlEnabled = _userControlsFeature?.IsUserControlTypeEnabled(userControlFunctionType) == true;
            switch (userControlFunctionType)
            {
                case UserControlFunctionType.Mute:
                    return isUserControlEnabled || IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Mute) || isTouchToneRemoteControlEnabled || _bleAccessoriesFeature != null;
                case UserControlFunctionType.PowerOff:
                    return isUserControlEnabled || IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.PowerOff) || isTouchToneRemoteControlEnabled;
                case UserControlFunctionType.ChangeBeepTones:
                    return isTouchToneRemoteControlEnabled;
                case UserControlFunctionType.AccessoryStream:
                    return isUserControlEnabled || IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.AccessoryStreamStartStop);
                case UserControlFunctionType.AlwaysOn:
                    return true;
                default:
                    return isUserControlEnabled;
            }
        }

        private bool IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction function) => _userControlsFeature?.IsOtherSideE2EFunctionEnabled(function) == true;
    }
}
