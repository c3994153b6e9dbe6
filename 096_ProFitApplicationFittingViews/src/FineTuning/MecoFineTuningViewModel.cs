/*
 * Runs the Meco fine-tuning view. The view is disabled while the current memory holds a dedicated
 * music preset, and in that case it sends navigation to the music fine-tuning tables. SetActive
 * subscribes to memory-index and memory-environment change events, re-raises IsEnabled and
 * IsDedicatedMusic, and queues a redirect check on the dispatcher; SetInactive unsubscribes. The
 * mode-button commands record tracking data, store the tables-versus-sliders default in hidden
 * user preferences, commit pending preference updates and navigate, then refresh the
 * navigation-related properties.
 */
using System;
using System.ComponentModel.Composition;
using PRINOZO.Common.EAModel;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Utils;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FineTuning;

[Export]
[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
public class MecoFineTuningViewModel : FineTuningViewModel
{
	/// <summary>
	/// Holds the tables-versus-sliders default that the two mode-button commands write.
	/// </summary>
	private readonly HiddenUserPreferencesFacade _hiddenUserPreferences = new HiddenUserPreferencesFacade();

	[Import]
	public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; private set; }

	[Import]
	public IMemoryEnvironmentProvider MemoryEnvironmentProvider { get; private set; }

	public override bool IsEnabled => !IsDedicatedMusic;

	/// <summary>
	/// Evaluated on every read against the current memory index and never cached, so code that
	/// changes the memory must raise the property changes itself.
	/// </summary>
	private bool IsDedicatedMusic => GetACurrentFittingInstrument().VirtualHearingAid.IsDedicatedMusicPreset(CurrentMemoryIndexProvider.CurrentMemoryIndex);

	[ImportingConstructor]
	public MecoFineTuningViewModel(IVisualCuesMediatorService visualCuesMediatorService, IFittingViewModelContext context, INavigationServices navCommands)
		: base(visualCuesMediatorService, context, new MecoFineTuningAdjustmentSettings(context), isStreaming: false)
	{
	}

	protected override MecoModelInputSource GetModelInputSource()
	{
		return CurrentMemoryIndexProvider.CurrentMemoryIndex.ToMecoModelInputSource();
	}

	/// <summary>
	/// IsEnabled depends on IsDedicatedMusic, so both names are raised before the possible
	/// redirect; the environment handler below repeats the same steps.
	/// </summary>
	private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
	{
		RaisePropertyChanged("IsEnabled");
		RaisePropertyChanged("IsDedicatedMusic");
		NavigateToAlternateViewIfNeeded();
	}

	private void MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged(object sender, EventArgs e)
	{
		RaisePropertyChanged("IsEnabled");
		RaisePropertyChanged("IsDedicatedMusic");
		NavigateToAlternateViewIfNeeded();
	}

	protected override void SetActive()
	{
		CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
		MemoryEnvironmentProvider.CurrentMemoryEnvironmentChanged += MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
		RaisePropertyChanged("IsDedicatedMusic");
		RaisePropertyChanged("IsEnabled");
		// BeginInvoke queues the redirect instead of running it here, so it runs after activation,
		// including base.SetActive, has returned.
		System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)delegate
		{
			NavigateToAlternateViewIfNeeded();
		});
		base.SetActive();
	}

	protected override void SetInactive()
	{
		// Without unsubscribing, an inactive view would still react to memory changes and could
		// redirect navigation.
		CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
		MemoryEnvironmentProvider.CurrentMemoryEnvironmentChanged -= MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
		base.SetInactive();
	}

	protected override DelegateCommand CreateNavigateToQuickFitCommand()
	{
		return new DelegateCommand(delegate
		{
			TrackData.TrackQuickFitFTToggle(quickFitFT: true);
			ViewModelContext.NavigationServices.NavigateToQuickFit.Execute(null);
			FireIntegratedNavigationPropertyChangedEvents();
		});
	}

	protected override DelegateCommand CreateLeftModeButtonCommand()
	{
		return new DelegateCommand(delegate
		{
			TrackData.TrackFineTuningModeToggle(showTable: true);
			// The value false stores tables as the default; the right button stores true for
			// sliders. CommitPendingUpdates saves the value before navigation happens.
			_hiddenUserPreferences.DefaultFineTuningForOpal2TablesVsSliders = false;
			UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
			ViewModelContext.NavigationServices.NavigateToFineTuningTables.Execute(null);
			FireIntegratedNavigationPropertyChangedEvents();
		});
	}

	protected override DelegateCommand CreateRightModeButtonCommand()
	{
		return new DelegateCommand(delegate
		{
			TrackData.TrackFineTuningModeToggle(showTable: false);
			_hiddenUserPreferences.DefaultFineTuningForOpal2TablesVsSliders = true;
			UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
			ViewModelContext.NavigationServices.NavigateToFineTuningSliders.Execute(null);
			FireIntegratedNavigationPropertyChangedEvents();
		});
	}

	private void NavigateToAlternateViewIfNeeded()
	{
		if (IsDedicatedMusic)
		{
			ViewModelContext.NavigationServices.NavigateToMusicFineTuningTables.Execute(null);
		}
	}
}
