/*
 * Drives a fitting-graph indicator button that is available when the instrument's max stable gain
 * provider reports directional-only status. Clicking it records a tracking event and then runs the
 * navigation to the sound manager. While active, it listens for directional status changes and
 * re-announces IsAvailable so the button appears or disappears.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.FittingViews.FittingGraphs.ViewModels;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DirectionalGraphIndicatorButtonViewModel : GraphIndicatorButtonViewModelBase
    {
        private readonly ICommand _navigationCommand;

        [ImportingConstructor]
        public DirectionalGraphIndicatorButtonViewModel(IFittingViewModelContext vmContext) : base(vmContext)
        {
            // When no navigation command is found, _navigationCommand stays null and Command
            // returns null.
            ICommand navCommand = GetNavigationCommand(navServices => navServices.NavigateToSoundManager);

            if (navCommand != null)
            {
                // The wrapper's action records the click first and then runs the original
                // navigation command with the same parameter.
                _navigationCommand = new WrappedCommand(
                    navCommand,
                    obj =>
                    {
                        TrackData.TrackDirectionalGraphLinkClicked();
                        navCommand.Execute(obj);
                    });
            }
        }

        /// <summary>
        /// A null answer from the provider is treated as false.
        /// </summary>
        public bool IsAnyMemoryDirectionalOnly => FittingInstrument.MaxStableGainDataProvider.IsAnyMemoryDirectionalOnly ?? false;
        public override ICommand Command => _navigationCommand;
        /// <summary>
        /// All three conditions must hold: base availability, a virtual hearing aid present, and
        /// directional-only status.
        /// </summary>
        public override bool IsAvailable => base.IsAvailable && FittingInstrument.VirtualHearingAid != null && FittingInstrument.MaxStableGainDataProvider.IsDirectionalOnly;
        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.uiDirectionalIndicatorTooltip);
        public override string AutomationId => "FittingGraph_DirectionalIndicator";

        protected override void SetActive()
        {
            base.SetActive();
            FittingInstrument.MaxStableGainDataProvider.DirectionalStatusChanged += MaxStableGainDataProvider_DirectionalStatusChanged;
        }

        protected override void SetInactive()
        {
            FittingInstrument.MaxStableGainDataProvider.DirectionalStatusChanged -= MaxStableGainDataProvider_DirectionalStatusChanged;
            base.SetInactive();
        }

        private void MaxStableGainDataProvider_DirectionalStatusChanged(object sender, EventArgs args)
        {
            // Only IsAvailable is re-announced; the other properties are not refreshed by this
            // event.
            OnPropertyChanged(nameof(IsAvailable));
        }
    }
}
