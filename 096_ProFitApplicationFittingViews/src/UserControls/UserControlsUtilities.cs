/*
 * Builds the rows of the user-controls report from a configuration panel's gestures.
 * GetUserControlsByFeature collects the right and/or left gestures, groups them by name, and
 * stores each side's selected function and E2E flags. GetUserControlsByGesture turns each group
 * into a row of localized function text per side and can append one extra T2 row. Function text
 * comes from GetBaseString, which uses the first function check that matches. The T2 cells use the
 * fixed "true", "false" and "n/a" strings.
 */
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.UserControls;

public static class UserControlsUtilities
{
    /// <summary>
    /// Cell texts for the extra T2 row, chosen in GetAdditionalUserControlOptionText.
    /// </summary>
    public static readonly string TrueValue = "true";

    public static readonly string FalseValue = "false";

    public static readonly string NotAvailableValue = "n/a";

    /// <summary>
    /// Side defaults to Binaural; right gestures are gathered before left ones, each only when the
    /// side helper includes that side.
    /// </summary>
    public static IEnumerable<FeatureBasedUserControlModel> GetUserControlsByFeature(ConfigurationPanelViewModel configurationPanelViewModel, FittingSide side = FittingSide.Binaural)
    {
        var gesturesByFeature = new Dictionary<string, FeatureBasedUserControlModel>();
        var sideHelper = new SideHelper(side);

        var gestures = new List<IGestureViewModel>();
        if (sideHelper.IsSideIncluded(FittingSide.Right))
        {
            gestures.AddRange(configurationPanelViewModel.RightGestures);
        }

        if (sideHelper.IsSideIncluded(FittingSide.Left))
        {
            gestures.AddRange(configurationPanelViewModel.LeftGestures);
        }

        // Null gestures and gestures with blank names are skipped, so neither produces a group.
        foreach (var item in gestures.Where(x => x != null))
        {
            if (string.IsNullOrWhiteSpace(item.Name))
            {
                continue;
            }

            // Gestures sharing a name fold into one group, so a feature present on both ears
            // yields one model with a right entry and a left entry.
            if (!gesturesByFeature.TryGetValue(item.Name, out var feature))
            {
                feature = new FeatureBasedUserControlModel(item.Name);
                gesturesByFeature.Add(item.Name, feature);
            }

            // Keyed by the gesture's own side; a second gesture with the same name and side
            // overwrites the earlier function.
            feature.Gestures.SetValue(item.Side, item.SelectedFunction);

            // note: e2E should be set exactly once per feature per side -- either if the feature only ever gets added once per side, or if the same e2E data is always applied.
            var earToEarData = feature.EarToEarData.GetValue(item.Side);
            earToEarData.IsE2EEnabled = item.IsE2EEnabled;
            earToEarData.IsE2ESelected = item.IsE2ESelected;
            earToEarData.IsE2ESupported = item.IsE2ESupported;
        }

        return gesturesByFeature.Values.ToList();
    }

    /// <summary>
    /// Extension form that gives one row per named feature, with the right and left function text
    /// computed using the panel's accessory-volume support flag.
    /// </summary>
    public static IEnumerable<GestureBasedUserControlModel> GetUserControlsByGesture(this ConfigurationPanelViewModel configurationPanelViewModel, FittingSide side = FittingSide.Binaural)
    {
        var gesturesByFeatureModels = GetUserControlsByFeature(configurationPanelViewModel, side);
        var supportsAccessoryVolume = configurationPanelViewModel.SupportsAccessoryVolumeFunction;

        var userControls = gesturesByFeatureModels.Select(gesturesModel => new GestureBasedUserControlModel
        {
            GestureName = gesturesModel.Name,
            RightEarToEarData = gesturesModel.EarToEarData.GetValue(FittingSide.Right),
            LeftEarToEarData = gesturesModel.EarToEarData.GetValue(FittingSide.Left),
            RightGesture = ConvertUserControlFunctionToString(gesturesModel.Gestures.GetValue(FittingSide.Right), supportsAccessoryVolume),
            LeftGesture = ConvertUserControlFunctionToString(gesturesModel.Gestures.GetValue(FittingSide.Left), supportsAccessoryVolume),
        })
        .ToList();

        // When T2 support is reported, one extra row is appended after the feature rows; its name
        // follows the remote type, with None leaving it null and any unlisted type throwing
        // NotImplementedException.
        if (configurationPanelViewModel.EitherT2Supported)
        {
            // Each side's cell is "n/a", "true" or "false" from that side's T2 flags, and both E2E
            // entries report not supported.
            userControls.Add(new()
            {
                GestureName = configurationPanelViewModel.SupportedT2RemoteType switch
                {
                    T2RemoteControlType.None => null,
                    T2RemoteControlType.TwoButtonEntry => UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_TwoButtonLowerT2),
                    T2RemoteControlType.ThreeButtonEntry => UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_ThreeButtonT2),
                    _ => throw new NotImplementedException($"Unhandled {nameof(T2RemoteControlType)}: {configurationPanelViewModel.SupportedT2RemoteType}."),
                },
                RightGesture = GetAdditionalUserControlOptionText(configurationPanelViewModel.RightT2Supported, configurationPanelViewModel.RightT2Enabled, configurationPanelViewModel.RightT2Checked),
                LeftGesture = GetAdditionalUserControlOptionText(configurationPanelViewModel.LeftT2Supported, configurationPanelViewModel.LeftT2Enabled, configurationPanelViewModel.LeftT2Checked),
                RightEarToEarData = new UserControlEarToEarData { IsE2ESupported = false },
                LeftEarToEarData = new UserControlEarToEarData { IsE2ESupported = false },
            });
        }

        return userControls;
    }

    /// <summary>
    /// Unsupported or disabled wins over the checked state: (true, false, true) gives "n/a", and
    /// (true, true, false) gives "false".
    /// </summary>
    private static string GetAdditionalUserControlOptionText(bool isSupported, bool isEnabled, bool isChecked)
    {
        if (!isSupported || !isEnabled)
        {
            return NotAvailableValue;
        }

        return isChecked ? TrueValue : FalseValue;
    }

    /// <summary>
    /// Delegates to GetBaseString with no further handling.
    /// </summary>
    public static string ConvertUserControlFunctionToString(UserControlFunction function, bool supportsAccessoryVolume)
    {
        return GetBaseString(function, supportsAccessoryVolume);
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins, so a function matching both balance
    /// control and disabled shows the balance-control text.
    /// </summary>
    private static string GetBaseString(UserControlFunction function, bool supportsAccessoryVolume)
    {
        if (function.IsBalanceControl())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_SuggestProgram_BalanceControl);
        }

        if (function.IsDisabled())
        {
            // Literal placeholder, not a translated string.
            return "---";
        }

        if (function.IsMemoryChange())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_MemoryChange);
        }

        if (function.IsMuteToggle())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_MuteToggle);
        }

        if (function.IsTinnitusLevelControl())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_TinnitusLevel);
        }

        // Volume-control text depends on accessory-volume support: with it, the master audio
        // volume label; without it, the plain volume label.
        if (function.IsVolumeControl() && supportsAccessoryVolume)
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_MasterAudioVolume);
        }

        if (function.IsVolumeControl() && !supportsAccessoryVolume)
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_Volume);
        }

        if (function.IsPowerOff())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_PowerOff);
        }

        if (function.IsAccessoryStreamStartStop())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_StartStop);
        }

        if (function.IsAccessoryVolume())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_Accessories);
        }

        if (function.IsManualEmergencyAlert())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_EmergencyAlert);
        }

        if (function.IsPersonalVoiceAssistant())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_PVA);
        }

        if (function.IsAdaptiveTuningAssistant())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_ATA);
        }

        if (function.IsOfflineMode())
        {
            return UITranslator.GetString(ProFitStringKeys.VirtualFitting_UserControls_OfflineMode);
        }

        // Functions matching none of the checks produce an empty cell.
        return string.Empty;
    }
}
