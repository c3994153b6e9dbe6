/*
 * Locks the Personal Voice Assistant indicator on by setting IsForceEnabled whenever the wireless
 * feature provider reports IsScifEnabled as false. While the view model is active, it listens to
 * ScifStateChanged and recomputes the lock on each change. SetInactive removes that handler, so
 * SetActive and SetInactive have to be paired to avoid duplicate subscriptions. The property
 * setter raises AvailabilityChanged only when the stored value actually changes.
 */
using System;
using System.Runtime.CompilerServices;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.Indicators;

namespace ProFit.Application.FittingViews.Indicators
{
	/// <summary>
	/// Model for the Personal Voice Assistant indicator.
	/// </summary>
	public class PersonalVoiceAssistantIndicatorViewModel : CanBeForceEnabledCompositeMultiIndicatorViewModel
	{
		bool _isForceEnabled;

		public PersonalVoiceAssistantIndicatorViewModel(
			PersonalVoiceAssistantIndicatorModel model, 
			IGenerateToneSequenceProvider generateToneSequenceProvider, 
			IMediaPlayerService mediaPlayerService, 
			IFittingViewModelContext context)
			: base(model, generateToneSequenceProvider, mediaPlayerService, context)
		{
		}

		#region Active / Inactive

		protected override void SetActive()
		{
			// See if we need to lock the feature
			IsForceEnabled = !ViewModelContext.WirelessFeatureStateProvider.IsScifEnabled;

			// Monitor changes to scif state
			ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged += WirelessFeaturesManager_ScifStateChanged;

			// IsForceEnabled is already current when the base activation runs.
			base.SetActive();
		}

		protected override void SetInactive()
		{
			// Stop monitoring scif state
			ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged -= WirelessFeaturesManager_ScifStateChanged;

			base.SetInactive();
		}

		#endregion

		#region EventHandlers

		void WirelessFeaturesManager_ScifStateChanged(object sender, EventArgs e)
		{
			// See if we need to lock the feature
			IsForceEnabled = !ViewModelContext.WirelessFeatureStateProvider.IsScifEnabled;
			// This explicit notification is raised even when the setter found no change.
			OnPropertyChanged(nameof(IsForceEnabled));
		}

		#endregion

		#region Properties

		public override bool IsForceEnabled
		{
			get
			{
				return _isForceEnabled;
			}
			set
			{
				// AvailabilityChanged fires only when SetProperty reports that the stored value
				// changed.
				if (this.SetProperty(ref _isForceEnabled, value, nameof(IsForceEnabled)))
				{
					AvailabilityChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		#endregion
	}
}
