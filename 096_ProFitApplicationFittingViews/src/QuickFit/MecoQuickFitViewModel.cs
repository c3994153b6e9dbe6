/*
 * Specialises the QuickFit panel view model. It passes the base a MecoQuickFitAdjustmentSettings
 * built from the same context. While the panel is active it listens for memory-index and
 * memory-environment changes, and either change refreshes the labels. It wraps the fine-tuning
 * navigation command so that a tracking call runs before navigating. It also reports whether the
 * current memory is a dedicated music preset on any side the current fitting side includes.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.DataTracking;

namespace ProFit.Application.FittingViews.QuickFit
{
	/// <summary>View model for the QuickFit panel on the main tab of the FineTuning view.</summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class MecoQuickFitViewModel : QuickFitViewModel
	{
		/// <summary>
		/// Supplies the memory index that IsCurrentMemorySetToMusic reads, and raises the change
		/// event that is subscribed only while the panel is active.
		/// </summary>
		readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;
		readonly IMemoryEnvironmentProvider _memoryEnvironmentProvider;

		/// <summary>
		/// NonShared means each import gets its own instance. The settings object is built here
		/// from the same context instead of being imported.
		/// </summary>
		[ImportingConstructor]
		public MecoQuickFitViewModel(
			IFittingViewModelContext context,
			FineTuning.IVisualCuesMediatorService visualCuesMediatorService,
			ICurrentMemoryIndexProvider currentMemoryIndexProvider,
			IMemoryEnvironmentProvider memoryEnvironmentProvider)
			: base(context, visualCuesMediatorService, new MecoQuickFitAdjustmentSettings(context), false)
		{
			_currentMemoryIndexProvider = currentMemoryIndexProvider;
			_memoryEnvironmentProvider = memoryEnvironmentProvider;
		}

		/// <summary>
		/// Handlers are added on every activation and removed in SetInactive, so activation and
		/// deactivation must come in pairs or UpdateLabels would run once per extra subscription.
		/// </summary>
		protected override void SetActive()
		{
			base.SetActive();
			FireAlwaysTrueFalsePropertyChangedEvents();

			_currentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
			_memoryEnvironmentProvider.CurrentMemoryEnvironmentChanged += MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;

			// Re-raises the label and music properties so that bindings read them again now that
			// the panel is active.
			OnPropertyChanged(nameof(OcclusionSoftLabel));
			OnPropertyChanged(nameof(LowLabel));
			OnPropertyChanged(nameof(GainMidLabel));
			OnPropertyChanged(nameof(HighLabel));
			OnPropertyChanged(nameof(MaxOutputLoudLabel));
			OnPropertyChanged(nameof(IsCurrentMemorySetToMusic));
		}

		protected override void SetInactive()
		{
			base.SetInactive();

			// Removing the handlers stops the providers from holding a reference to this
			// per-import instance and refreshing its labels while it is hidden.
			_currentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
			_memoryEnvironmentProvider.CurrentMemoryEnvironmentChanged -= MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
		}

		/// <summary>
		/// An environment change and an index change both lead to the same label refresh.
		/// </summary>
		private void MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged(object sender, EventArgs e)
		{
			UpdateLabels();
		}

		private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
		{
			UpdateLabels();
		}

		/// <summary>
		/// Returns null when the context has no NavigateToFineTuning command. Otherwise the wrapper
		/// ignores its parameter and runs the original command with null.
		/// </summary>
		protected override ICommand CreateNavToFineTuningCommand()
		{
			ICommand originalCommand = ViewModelContext.NavigationServices.NavigateToFineTuning;
			return originalCommand != null
				       ? new WrappedCommand(
					       originalCommand,
					       param =>
					       {
						       // Tracking is recorded before navigation, and property
						       // notifications are raised after it.
						       TrackData.TrackQuickFitFTToggle(isModeFTForward: false, isFromListeningTest: false);
						       originalCommand.Execute(null);
						       FireAlwaysTrueFalsePropertyChangedEvents();
					       })
				       : null;
		}

		/// <summary>
		/// True when either included side has a hearing aid that marks the current memory as a
		/// dedicated music preset. For example, if only Right is included and the right aid is
		/// null, the result is false even when the left memory is a music preset.
		/// </summary>
		public override bool IsCurrentMemorySetToMusic
		{
			get
			{
				var leftVirtualHearingAid = LeftFI.VirtualHearingAid;
				var rightVirtualHearingAid = RightFI.VirtualHearingAid;
				var currentMemoryIndex = _currentMemoryIndexProvider.CurrentMemoryIndex;

				return (CurrentSide.IsSideIncluded(FittingSide.Left) && leftVirtualHearingAid != null && leftVirtualHearingAid.IsDedicatedMusicPreset(currentMemoryIndex)) ||
				       (CurrentSide.IsSideIncluded(FittingSide.Right) && rightVirtualHearingAid != null && rightVirtualHearingAid.IsDedicatedMusicPreset(currentMemoryIndex));
			}
		}
	}
}
