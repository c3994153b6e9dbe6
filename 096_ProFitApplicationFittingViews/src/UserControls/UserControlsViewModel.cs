/*
 * View model for the user controls fitting page. It holds injected sub-view models for volume,
 * tinnitus, configuration, contextual UI and power-on delay. Each activation rebuilds an accordion
 * whose sections depend on which features the connected instruments expose, and a static field
 * chooses which section starts selected. When the demo manager supports demo mode, its change
 * event locks accordion selection and highlights the user control settings section. The page also
 * exposes per-side labels describing the physical controls, along with flags that decide whether
 * side switching is allowed.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRINOZO.App.Resources.Main;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.PowerManagement;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.UserControls.Accordion;
using ProFit.Application.FittingViews.UserControls.Accordion.AdditionalConfigurationSection;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.UserControls.Accordion.ContextualUISection;
using ProFit.Application.FittingViews.UserControls.PowerOnDelaySection;
using ProFit.Application.FittingViews.UserControls.TinnitusSection;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.UserControls;

[Export]
public class UserControlsViewModel : AdjustmentFittingViewModel
{
    [ImportingConstructor]
    public UserControlsViewModel(IFittingViewModelContext context,
        DualMonauralVolumeControlViewModel volumeControlViewModel,
        TinnitusLevelViewModel tinnitusLevelViewModel,
        ConfigurationPanelViewModel configurationViewModel,
        AdditionalConfigurationViewModel additionalConfigurationViewModel,
        ContextualUIPanelViewModel contextualUIPanelViewModel,
        PowerOnDelayViewModel powerOnDelayViewModel)
        : base(context)
    {
        VolumeControlViewModel = volumeControlViewModel;
        TinnitusLevelViewModel = tinnitusLevelViewModel;

        ConfigurationViewModel = configurationViewModel;
        AdditionalConfigurationViewModel = additionalConfigurationViewModel;
        ContextualUIPanelViewModel = contextualUIPanelViewModel;
        PowerOnDelayViewModel = powerOnDelayViewModel;
    }

    /// <summary>
    /// Static, so every instance shares it, and it is read at each SetupAccordion to mark the
    /// initially selected section. If it is null, none of the equality checks match and no section
    /// is preselected through it.
    /// </summary>
    public static UserControlAccordionSectionType? AccordionSectionType { get; set; } = UserControlAccordionSectionType.UserControlSettings;

    public VolumeControlViewModel VolumeControlViewModel { get; }
    public TinnitusLevelViewModel TinnitusLevelViewModel { get; }
    public ConfigurationPanelViewModel ConfigurationViewModel { get; }
    public AdditionalConfigurationViewModel AdditionalConfigurationViewModel { get; }
    public ContextualUIPanelViewModel ContextualUIPanelViewModel { get; }
    public PowerOnDelayViewModel PowerOnDelayViewModel { get; }

    /// <summary>
    /// The accordion is rebuilt on every activation, so its sections reflect the instruments
    /// present at that moment.
    /// </summary>
    protected override void SetActive()
    {
        SetupAccordion();
        OnPropertyChanged(nameof(BinauralAndCircuitsAreIncompatible));
        if (FittingDataManager.UserControlDemoManager?.SupportsUserControlDemoMode ?? false)
        {
            // Attached only when demo mode is supported. SetInactive detaches it whenever a
            // manager exists.
            FittingDataManager.UserControlDemoManager.IsInDemoModeChanged += UserControlDemoManager_IsInDemoModeChanged;
        }
        base.SetActive();
    }

    protected override void SetInactive()
    {
        // Removing a handler that was never attached is harmless; a null manager is skipped.
        if (FittingDataManager.UserControlDemoManager != null)
        {
            FittingDataManager.UserControlDemoManager.IsInDemoModeChanged -= UserControlDemoManager_IsInDemoModeChanged;
        }
        base.SetInactive();
    }

    protected override void OnSideChanged(EventArgs e)
    {
        // BinauralAndCircuitsAreIncompatible depends on CurrentSide, so bindings must be told it
        // changed whenever the side changes.
        OnPropertyChanged(nameof(BinauralAndCircuitsAreIncompatible));
        base.OnSideChanged(e);
    }

    /// <summary>
    /// Selection is blocked while in demo mode and allowed again when demo mode ends.
    /// </summary>
    private void UserControlDemoManager_IsInDemoModeChanged(object sender, EventArgs e)
    {
        AccordionViewModel.AllowSelectionChange(!FittingDataManager.UserControlDemoManager.IsInDemoMode);

        // If the user control settings section was left out of the accordion, nothing is
        // highlighted.
        if (AccordionViewModel.Items.FirstOrDefault(x => x is UserControlsAccordionSectionViewModel vm && vm.SectionType == UserControlAccordionSectionType.UserControlSettings) is { } firstItem)
        {
            firstItem.HighlightBorder = FittingDataManager.UserControlDemoManager.IsInDemoMode;
        }
    }

    #region AccordionViewModel

    private AccordionViewModel _accordionViewModel;

    /// <summary>
    /// SetupAccordion replaces the whole instance rather than clearing it, so bindings receive a
    /// property change.
    /// </summary>
    public AccordionViewModel AccordionViewModel
    {
        get => _accordionViewModel;
        set => SetProperty(ref _accordionViewModel, value);
    }

    /// <summary>
    /// Sections appear in the order they are added. The last constructor argument of each section
    /// decides whether it starts selected, based on AccordionSectionType.
    /// </summary>
    private void SetupAccordion()
    {
        AccordionViewModel = new AccordionViewModel();
        if (Instruments.Any(x => x.VirtualHearingAid?.GetComponent<IUserControlsFeature>() is not null))
        {
            // The section is built before the check because the check reads configuration data
            // from its own ViewModel.
            var userControlSettingsSection = new UserControlsAccordionSectionViewModel(UITranslator.GetString(ProFitStringKeys.Global_UserControls), "Section_UserControlSettings", UserControlAccordionSectionType.UserControlSettings, this, AccordionSectionType == UserControlAccordionSectionType.UserControlSettings);
            var configViewModel = userControlSettingsSection.ViewModel.ConfigurationViewModel;
            // The section is added only if there is at least one function, or if either side
            // supports E2E autophone or T2.
            if (configViewModel.UserControlFunctions.Count > 0 || configViewModel.RightE2EAutophoneSupported || configViewModel.RightT2Supported || configViewModel.LeftE2EAutophoneSupported || configViewModel.LeftT2Supported)
            {
                AccordionViewModel.AddItem(userControlSettingsSection);
            }
        }

        // The power-on delay section needs a non-null PowerOnDelay on any supported instrument.
        if (SupportedInstruments.Any(f => f.VirtualHearingAid.GetComponent<IPowerManagementFeature>()?.PowerOnDelay != null))
        {
            AccordionViewModel.AddItem(new UserControlsAccordionSectionViewModel(UITranslator.GetString(ProFitStringKeys.FineTuning_PowerOnDelay_Header), "Section_PowerOnDelayUIItem", UserControlAccordionSectionType.PowerOnDelay, this, AccordionSectionType == UserControlAccordionSectionType.PowerOnDelay));
        }

        // A non-null nullable IsPhoneCallContextualUIEnabled means the instrument reports that
        // setting, whatever its value.
        if (SupportedInstruments.Any(instrument => instrument.VirtualHearingAid.GetComponent<IUserControlsFeature>()?.IsPhoneCallContextualUIEnabled is not null))
        {
            AccordionViewModel.AddItem(new UserControlsAccordionSectionViewModel(UITranslator.GetString(ProFitStringKeys.UserControls_ContextualUIAdjustments),
                "Section_ContextualUIAdjustments", UserControlAccordionSectionType.ContextualUIAdjustments, this, AccordionSectionType == UserControlAccordionSectionType.ContextualUIAdjustments));
        }

        // This section is always added. Because && binds tighter than ||, it also starts selected
        // when the stored choice is UserControlSettings but no instrument has the user controls
        // feature. In that case the settings section was skipped, so this section takes its place.
        AccordionViewModel.AddItem(
            new UserControlsAccordionSectionViewModel(VolumeControlReserveGainHeader,
                "Section_VCReserveGain",
                UserControlAccordionSectionType.VCReserveGainStepSize,
                this,
                AccordionSectionType == UserControlAccordionSectionType.VCReserveGainStepSize || AccordionSectionType == UserControlAccordionSectionType.UserControlSettings && Instruments.All(x => x.VirtualHearingAid?.GetComponent<IUserControlsFeature>() is null)));

        // Requires tinnitus support together with either a gesture that supports tinnitus step
        // size or a T2 remote of tinnitus type.
        if (Instruments.Any(x => x.TinnitusManager.IsTinnitusSupported && (x.VirtualHearingAid.GetComponent<IUserControlsFeature>().Gestures.Any(gesture => gesture.Value.Supports(UserControlFunctionType.TinnitusReserveOutputStepSize))
                                                                           || x.VirtualHearingAid.GetComponent<IUserControlsFeature>().SupportedT2RemoteType == T2RemoteControlType.Tinnitus)))
        {
            // The header depends on whether the tinnitus view model supports adjustable
            // attenuation.
            string header = TinnitusLevelViewModel.SupportsAdjustableAttenuation ? UITranslator.GetString(ProFitStringKeys.UserControls_TinnitusSettings) : UITranslator.GetString(ProFitStringKeys.Global_Tinnitus);
            AccordionViewModel.AddItem(new UserControlsAccordionSectionViewModel(header, "Section_Tinnitus", UserControlAccordionSectionType.TinnitusReserveOutputStepSize, this, AccordionSectionType == UserControlAccordionSectionType.TinnitusReserveOutputStepSize));
        }

        // Added when any volume control feature reports the reset-volume-on-preset-change setting.
        if (Instruments.Any(x => x.VirtualHearingAid?.GetComponent<IVolumeControlFeature>()?.IsResetVolumeOnPresetChangeEnabled is not null))
        {
            var item = new UserControlsAccordionSectionViewModel(UITranslator.GetString(ProFitStringKeys.UserControl_AdditionalConfiguration), 
                "Section_AdditionalConfiguration", 
                UserControlAccordionSectionType.AdditionalConfigurationOptions, 
                this, 
                AccordionSectionType == UserControlAccordionSectionType.AdditionalConfigurationOptions);
            AccordionViewModel.AddItem(item);
            // if item is the only item, we need to select it
            // #B-114463: If we remove all the applicable items after the "Additional configuration" has been selected, it will be empty since it was selected earlier when it was
            // the only item in the list. Selecting it prevents the blank content.
            if (AccordionViewModel.Items.Count == 1)
            {
                item.IsSelected = true;
            }
        }
    }

    #endregion
        
    #region Bindings

    
    /// <summary>
    /// Each side's label is computed on every read from that side's instrument configuration.
    /// </summary>
    public string LeftUserControlLabel => GetUserControlString(Side.Left);
    public string RightUserControlLabel => GetUserControlString(Side.Right);

    /// <summary>
    /// Side switching is allowed when E2E communication is absent. Incompatible circuits re-enable
    /// it even when E2E is supported.
    /// </summary>
    public override bool AllowSideChange => !SupportsE2eCommunication || CircuitsAreIncompatible;

    public string VolumeControlReserveGainHeader
    {
        get
        {
            // Without step size, the header is reserve gain alone, whatever the range
            // availability.
            if (!VolumeControlViewModel.VCStepSizeAvailable)
            {
                return UITranslator.GetString(ProFitStringKeys.UserControls_ReserveGain);
            }

            // Step size without a range gives the step-size header; step size with a range gives
            // the combined reserve gain, output and step size header.
            return !VolumeControlViewModel.VCRangeAvailable ? UITranslator.GetString(ProFitStringKeys.UserControls_StepSize) : UITranslator.GetString(ProFitStringKeys.UserControls_ReserveGainOutputStepSize);
        }
    }

    private bool _circuitsAreIncompatible = false;

    public bool CircuitsAreIncompatible
    {
        get => _circuitsAreIncompatible;
        // There is no equality check, so every assignment notifies both this property and the
        // combined binaural flag.
        set
        {
            _circuitsAreIncompatible = value;
            OnPropertyChanged(nameof(CircuitsAreIncompatible));
            OnPropertyChanged(nameof(BinauralAndCircuitsAreIncompatible));
        }
    }

    /// <summary>
    /// True only on the binaural side when the circuits are incompatible, and it is re-notified
    /// from SetActive, OnSideChanged and the CircuitsAreIncompatible setter.
    /// </summary>
    public bool BinauralAndCircuitsAreIncompatible => CurrentSide == FittingSide.Binaural && CircuitsAreIncompatible;

    /// <summary>
    /// Returns an empty string when the side has no instrument or hearing aid, and "None" when the
    /// aid has no recognised control.
    /// </summary>
    private string GetUserControlString(Side side)
    {
        string userControlString = string.Empty;
        var fittingInstrument = GetInstrument(side);
        var hearingAid = fittingInstrument?.VirtualHearingAid;
        if (hearingAid != null)
        {
            /* Get the user control string(s) from the hearing aid */
            if ((PhysicalVolumeControlType)hearingAid.HearingAidConfiguration.CircuitConfiguration.PhysicalVolumeControlType == PhysicalVolumeControlType.DigitalRotary)
            {
                // A digital rotary control takes priority over the program-button check.
                userControlString = UITranslator.GetString(ProFitStringKeys.Global_VolumeAndPushButton);
            }
            else if (hearingAid.HearingAidConfiguration.CircuitConfiguration.SwitchType == SwitchType.ProgramButton)
            {
                userControlString = UITranslator.GetString(ProFitStringKeys.Global_PushButton);
            }

            if (hearingAid.HearingAidConfiguration.CircuitConfiguration.SwitchType == SwitchType.BluetoothButton && userControlString != UITranslator.GetString(ProFitStringKeys.Global_Unknown))
            {
                if (userControlString.Length > 0)
                {
                    // For example, a digital rotary aid with a Bluetooth button yields the
                    // volume-and-push-button text, then " + ", then the Bluetooth-button text.
                    userControlString += " + ";
                }

                userControlString += UITranslator.GetString(ProFitStringKeys.Global_BluetoothButton);
            }

            /* Adjust for the case of no user controls on the HA */
            if (userControlString.Length == 0)
            {
                // Reached when the aid has neither a rotary control nor a program or Bluetooth
                // button.
                userControlString = UITranslator.GetString(ProFitStringKeys.Global_None);
            }
        }

        return userControlString;
    }

    #endregion
}
