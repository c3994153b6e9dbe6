/*
 * View model for the power-on delay setting. MEF exports it and shares one instance. Each time the
 * adjustment view models are refreshed, it rebuilds the binaural composite for PowerOnDelayLength.
 * For each fitting instrument, it reads the PowerOnDelay adjustment from the instrument's power
 * management feature and attaches undo text and session-notes details to it.
 */
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews.AdjustmentBinding;
using PRINOZO.VirtualFitting.Features.PowerManagement;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UserControls.PowerOnDelaySection
{
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class PowerOnDelayViewModel : AdjustmentFittingViewModel
  {
    private BinauralOptionAdjustmentCompositeViewModel _powerOnDelayAdjustmentViewModel;

    [ImportingConstructor]
    public PowerOnDelayViewModel(IFittingViewModelContext context)
      : base(context)
    {
    }

    public BinauralOptionAdjustmentCompositeViewModel PowerOnDelayAdjustmentViewModel
    {
      get { return _powerOnDelayAdjustmentViewModel; }
      set { SetProperty(ref _powerOnDelayAdjustmentViewModel, value); }
    }

    protected override void RefreshAdjustmentViewModels()
    {
      base.RefreshAdjustmentViewModels();

      // The base refresh runs first. The existing composite is then passed back in, together with
      // a factory and a per-instrument getter, and the result replaces the property so bindings
      // are notified.
      PowerOnDelayAdjustmentViewModel =
        RefreshAdjustmentViewModel(PowerOnDelayAdjustmentViewModel,
                                   new VisibilityEnabledOptionAdjustmentViewModelFactory<PowerOnDelayLength>(),
                                   GetPowerOnDelayLengthAdjustment);
    }

    private AdjustmentInfo<PowerOnDelayLength> GetPowerOnDelayLengthAdjustment(IFittingInstrument fi)
    {
      // If the instrument has no virtual hearing aid or no power management feature, the
      // null-conditional chain passes null to CreateAdjustmentInfo.
      return CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IPowerManagementFeature>()?.PowerOnDelay,
                                  new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TextPowerOnDelayChangedUndoEntry)),
                                  SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.PowerOnDelay));
    }
  }
}
