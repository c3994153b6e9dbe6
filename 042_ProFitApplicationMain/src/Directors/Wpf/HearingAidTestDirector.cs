/*
 * Runs the hearing aid test screen on top of the main fitting director, with its view model
 * resolved from a child container. While the screen is shown, the state is flagged as in HAT,
 * memory balloons are shown, and the auto stream and custom memory buttons are explicitly
 * disabled; Hide undoes all of this. Show first moves off a custom preset by selecting preset 0.
 * Activation gives the view model callbacks for overriding the memory buttons' enabled state and
 * for auto-centering all sides. The director also narrows the available fitting features and
 * treats binaural as incompatible when the two aids have different preset counts.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingViews.HearingAidTest;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework.Data;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.MVC;
using System.Linq;
using ApplicationFittingLogicCore = ProFit.Application.FittingLogicCore;

namespace ProFit.Application.Main.Directors.Wpf
{
	public class HearingAidTestDirector : FittingMainDirector
	{
		UserControl _view;
		CompositionContainer _Container = null;

		public HearingAidTestDirector(ProFitFittingController controller)
			: base(controller)
		{
		}

		protected override string GetTitle()
		{
			return UITranslator.GetString((ProFitStringEnums.ProFitStringKeys)1726816);
		}

		protected override FrameworkElement CreateLowerContent()
		{
			_view = new HearingAidTestView();
			return _view;
		}

		protected override object CreateViewModel(IServiceProvider serviceProvider)
		{
			this._Container = _Controller.CreateFittingChildContainer();

			return _Container.GetExportedValue<HearingAidTestViewModel>();
		}

		HearingAidTestViewModel CurrentViewModel
		{
			get
			{
				return base.CurrentViewModel as HearingAidTestViewModel;
			}
		}

		protected override void ActivateCurrentViewModel()
		{
			if (this.CurrentViewModel == null) return;

			// The data context is set before activation; the two callbacks route the view model's
			// requests to the main graph decorator and to PerformAutoCenterAllSides.
			this._view.DataContext = CurrentViewModel;

			this.CurrentViewModel.IsActive = true;
			this.CurrentViewModel.SetMemoryStateOverride((side, enabledState, doOverride)
				=> { _MainGraphDecorator.SetOverrideEnabledStateOfAllMemoryButtons(side, enabledState, doOverride); });
			this.CurrentViewModel.SetPerformAutoCenterAllSides(() => { PerformAutoCenterAllSides(); });
			base.ActivateCurrentViewModel();
		}

		protected override void DeActivateCurrentViewModel()
		{
			// Returns early when there is no view model to deactivate.
			if (this.CurrentViewModel == null) return;
			this.CurrentViewModel.IsActive = false;
		}

		public override void Dispose()
		{
			if (CurrentViewModel is not null)
			{
				CurrentViewModel.Dispose();
			}

			base.Dispose();
		}

		public override void Show()
		{
			// Check to see if the current preset is a custom preset and select the first preset if so
			SelectFirstPresetIfCurrentIsCustom();
			// Memory balloons are switched on for each single side of the supported side.
			foreach (Side side in new SideHelper(State.SupportedSide).SingleDormerex2SideIterator)
			{
				_MainGraphDecorator.ChangeMemoryBalloonShowMode(side.ToFittingSide(), true);
			}

			// The extra button disabling applies only when the decorator is the WPF one; otherwise
			// it is skipped.
			WPFMainGraphDecorator mainGraphDecorator = this._MainGraphDecorator as WPFMainGraphDecorator;
			if (mainGraphDecorator is not null)
			{
				mainGraphDecorator.ExplicitlyDisableAutoStreamMemoryButton(true);
				mainGraphDecorator.ExplicitlyDisableCustomMemoryButton(true);
			}

			// IsInHAT is set before the base shows the screen; Hide clears it first.
			State.IsInHAT = true;
			base.Show();
		}

		private void SelectFirstPresetIfCurrentIsCustom()
		{
			// Check if any of the active sides has a custom preset
			bool currentIsCustomPreset = State.FittingInstruments.Either(
				(x, _) => PresetUtils.IsCustomPreset(x.VirtualHearingAid, x.CurrentPresetIndex));

			// If no instrument uses a custom preset, nothing changes.
			if (!currentIsCustomPreset)
			{
				return;
			}

			// Sets preset index 0 for the whole supported side through the mediated async call,
			// run synchronously so Show continues only after it completes.
			AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.SetCurrentPresetIndexWithMediationAsync(State.SupportedSide, 0));
		}

		public override void Hide()
		{
			State.IsInHAT = false;

			foreach (Side side in new SideHelper(State.SupportedSide).SingleDormerex2SideIterator)
			{
				_MainGraphDecorator.ChangeMemoryBalloonShowMode(side.ToFittingSide(), false);
				// Releases the memory button override for each side (enabled true, override
				// false).
				_MainGraphDecorator.SetOverrideEnabledStateOfAllMemoryButtons(side.ToFittingSide(), true, false);
			}

			WPFMainGraphDecorator mainGraphDecorator = this._MainGraphDecorator as WPFMainGraphDecorator;
			if (mainGraphDecorator is not null)
			{
				mainGraphDecorator.ExplicitlyDisableAutoStreamMemoryButton(false);
				mainGraphDecorator.ExplicitlyDisableCustomMemoryButton(false);
			}

			base.Hide();
		}

		protected override bool BinauralAndCircuitsAreIncompatible()
		{
			// Adds a check on top of the base: in binaural, aids whose preset configurations
			// differ in count, such as 4 on the right and 3 on the left, are incompatible.
			bool areIncompatible = base.BinauralAndCircuitsAreIncompatible();

			if (this.State.CurrentSide == FittingSide.Binaural && areIncompatible == false)
			{
				var rightPresetConfiguration = this.State.GetHostVirtualHearingAid(Side.Right).PresetConfiguration;
				var leftPresetConfiguration = this.State.GetHostVirtualHearingAid(Side.Left).PresetConfiguration;

				if (rightPresetConfiguration.Count != leftPresetConfiguration.Count)
				{
					areIncompatible = true;
				}
			}

			return areIncompatible;
		}

		public override bool IsFeatureAvailable(FittingFeatures feature)
		{
			// The Minimum Volume setting needs to be disabled, but to do that we are going to
			// remove it from the test through existing optional feature setting. Since
			// the Minimum Volume does not apply to non-StreamIT instruments, access to
			// Minimum Volume setting through HAT only needs to be removed for StreamIT instruments
			// where it is supported.
			if (feature == FittingFeatures.MinimumVolume && IsShowing)
			{
				return false;
			}

			// The listed features are unavailable here whatever the base says; all other features
			// defer to it.
			switch (feature)
			{
				case FittingFeatures.AcousticTraumaRelief:
				case FittingFeatures.AutomaticYourVoice:
				case FittingFeatures.BatteryPerformance:
				case FittingFeatures.Directionality:
				case FittingFeatures.FocusSettings:
				case FittingFeatures.HearingLossSimulator:
				case FittingFeatures.Modifications:
				case FittingFeatures.AsymmetricAidSimulation:
				case FittingFeatures.PhaseCancellationSimulation:
				case FittingFeatures.ListeningScenarios:
				case FittingFeatures.MemoryCustomization:
				case FittingFeatures.SelfCheck:
				case FittingFeatures.SelfCheckAdjustment:
					return false; //overriding base since these features are unavailable in the HAT's context.
				default:
					return base.IsFeatureAvailable(feature);
			}
		}
	}
}
