/*
 * View model, exported through MEF, that publishes a snapshot of user-control gestures for a
 * report view. Activation switches the shared configuration panel on, subscribes to undo-stack and
 * wireless state changes, and rebuilds the snapshot. Each of those events, and every side change,
 * rebuilds it again. Deactivation undoes those steps. Each rebuild replaces Model with a new
 * instance, so bindings always get a property change.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.UserControls.Accordion;
using ProFit.Application.FittingViews.UserControls.Accordion.AdditionalConfigurationSection;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.UserControls.ReportControl;

[Export]
public class UserControlsReportControlViewModel : BinauralFittingViewModel
{
    private readonly ConfigurationPanelViewModel _configurationPanelViewModel;
    private bool _isReport;
    private UserControlsReportControlModel _model;

    [ImportingConstructor]
    public UserControlsReportControlViewModel(
        IFittingViewModelContext context,
        ConfigurationPanelViewModel configurationPanelViewModel)
        : base(context)
    {
        _configurationPanelViewModel = configurationPanelViewModel;
    }

    /// <summary>
    /// Base activation runs first, and Refresh runs last, so the first snapshot is built after the
    /// handlers are attached.
    /// </summary>
    protected override void SetActive()
    {
        base.SetActive();
        _configurationPanelViewModel.IsActive = true;
        GlobalFittingData.Instance.UndoMgr.UndoStackChanged += UndoManager_UndoStackChanged;
        ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged += WirelessFeatureStateProvider_ScifStateChanged;
        Refresh();
    }

    /// <summary>
    /// Detaches exactly what SetActive attached. Without this, a later activation would add the
    /// handlers a second time, and each event would trigger duplicate refreshes.
    /// </summary>
    protected override void SetInactive()
    {
        _configurationPanelViewModel.IsActive = false;
        GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= UndoManager_UndoStackChanged;
        ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged -= WirelessFeatureStateProvider_ScifStateChanged;
        base.SetInactive();
    }

    protected override void OnSideChanged(EventArgs e)
    {
        base.OnSideChanged(e);
        Refresh();
    }

    public UserControlsReportControlModel Model
    {
        get => _model;
        set => SetProperty(ref _model, value);
    }

    public bool IsReport
    {
        get => _isReport;
        set => SetProperty(ref _isReport, value);
    }

    /// <summary>
    /// Widens a one-sided view to binaural when the pair acts as a unit. For example, CurrentSide
    /// Left with both aids supporting E2E gives Binaural. The CurrentSide property itself is left
    /// unchanged.
    /// </summary>
    private void Refresh()
    {
        var currentSide = CurrentSide;
        if (currentSide is not FittingSide.Binaural)
        {
            // Both requires the condition on each instrument, and an instrument with no virtual
            // hearing aid fails it.
            if (Instruments.Both((fi, side) => fi.VirtualHearingAid is not null && fi.VirtualHearingAid.SupportsE2ECommunication()))
            {
                currentSide = FittingSide.Binaural;
            }
            else if (Instruments.Either((fi, side) => fi.VirtualHearingAid?.GetComponent<ICrosFeature>()?.CrosDeviceType == CrosDeviceType.Cros))
            {
                // One CROS-type device on either side is enough, and any missing aid or feature
                // compares as not CROS.
                currentSide = FittingSide.Binaural;
            }
        }

        // The gesture list is copied with ToList, so the model does not hold a lazy query over the
        // panel.
        Model = new UserControlsReportControlModel
        {
            Gestures = _configurationPanelViewModel.GetUserControlsByGesture(currentSide).ToList(),
            CurrentSide = currentSide
        };
    }

    private void UndoManager_UndoStackChanged(object sender, EventArgs e)
    {
        Refresh();
    }

    private void WirelessFeatureStateProvider_ScifStateChanged(object sender, EventArgs e)
    {
        Refresh();
    }
}
