/*
 * Abstract base for quick-fit view models that exposes nine binaural up/down adjustments, labels
 * whose text changes when the current memory is a music memory, and hover highlighting.
 * RefreshAdjustmentViewModels rebuilds each adjustment from the getters supplied by
 * QuickFitAdjustmentSettings. Derived classes supply IsCurrentMemorySetToMusic and the fine-tuning
 * command. Labels are computed on every read, so the view only sees new text when SetActive or a
 * side change raises their notifications. Hover methods turn an adjustment into band keys and
 * channel indices and pass them to the visual cues mediator for the current side.
 */
using ProFitStringEnums;

using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;

using System.Linq;


using System.Windows.Input;


namespace ProFit.Application.FittingViews.QuickFit
{
	public abstract class QuickFitViewModel : AdjustmentFittingViewModel
	{
		private readonly IVisualCuesMediatorService _visualCuesMediatorService;
		/// <summary>
		/// Supplies the getter for each adjustment. Only the occlusion getter is treated as
		/// optional.
		/// </summary>
		private readonly QuickFitAdjustmentSettings _adjustmentSettings;

		public abstract bool IsCurrentMemorySetToMusic { get; }

		protected QuickFitViewModel(IFittingViewModelContext context, IVisualCuesMediatorService visualCuesMediatorService, QuickFitAdjustmentSettings adjustmentSettings, bool isStreaming)
			: base(context)
		{
			_visualCuesMediatorService = visualCuesMediatorService;
			_adjustmentSettings = adjustmentSettings;
			IsStreaming = isStreaming;
		}
		public bool IsStreaming { get; }

		public string InformationText
		{
			// The translated text carries a "{0}" placeholder, and every occurrence is replaced
			// with a line break.
			get { return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Information_CompatibilityInfo).Replace("{0}", Environment.NewLine); }
		}

		#region Adjustment Object Properties

		/// <summary>
		/// These properties are set only by RefreshAdjustmentViewModels and are null before its
		/// first run. OcclusionControlAdjustment keeps its previous value when the settings give no
		/// occlusion getter.
		/// </summary>
		public UpDownBinauralAdjustmentViewModel OcclusionControlAdjustment { get; private set; }
		public UpDownBinauralAdjustmentViewModel LowFrequencyGainAdjustment { get; private set; }
		public UpDownBinauralAdjustmentViewModel HighFrequencyGainAdjustment { get; private set; }
		public UpDownBinauralAdjustmentViewModel OverallGainAdjustment { get; private set; }
		public UpDownBinauralAdjustmentViewModel MaxOutputAdjustment { get; private set; }
		public UpDownBinauralAdjustmentViewModel GainForSoftMusicAdjustment { get; private set; }
		public UpDownBinauralAdjustmentViewModel BassAdjustment { get; private set; }
		public UpDownBinauralAdjustmentViewModel MidAdjustment { get; private set; }
		public UpDownBinauralAdjustmentViewModel TrebleAdjustment { get; private set; }
		#endregion
		#region Label Properties
		/// <summary>
		/// Each label reads IsCurrentMemorySetToMusic at the moment it is read, so it picks music
		/// wording or standard quick-fit wording.
		/// </summary>
		public string OcclusionSoftLabel
		{
			get { return IsCurrentMemorySetToMusic ? UITranslator.GetString(ProFitStringKeys.Opal2_Labels_LF_Music) : UITranslator.GetString(ProFitStringKeys.QuickFit_OcclusionControlSoft); }
		}
		public string LowLabel
		{
			get { return IsCurrentMemorySetToMusic ? UITranslator.GetString(ProFitStringKeys.Opalx_Music_label_low) : UITranslator.GetString(ProFitStringKeys.QuickFit_LowFreqGain); }
		}
		public string GainMidLabel
		{
			get { return IsCurrentMemorySetToMusic ? UITranslator.GetString(ProFitStringKeys.QuickFit_Label_Gain_Mid_Frequency) : UITranslator.GetString(ProFitStringKeys.QuickFit_GainMid); }
		}
		public string HighLabel
		{
			get { return IsCurrentMemorySetToMusic ? UITranslator.GetString(ProFitStringKeys.Opalx_Music_label_high) : UITranslator.GetString(ProFitStringKeys.QuickFit_HighFreqGain); }
		}
		public string MaxOutputLoudLabel
		{
			get { return IsCurrentMemorySetToMusic ? UITranslator.GetString(ProFitStringKeys.Opal2_Labels_HF_Music) : UITranslator.GetString(ProFitStringKeys.QuickFit_MaxOutputLoud); }
		}
		#endregion

		#region Commands

		private ICommand _navToFineTuningCommand;
		public ICommand NavToFineTuningCommand
		{
			// Created on first read through the derived factory and then cached, so later reads
			// return the same instance.
			get { return _navToFineTuningCommand ?? (_navToFineTuningCommand = CreateNavToFineTuningCommand()); }
		}
		/// <summary>
		/// AlwaysFalse and AlwaysTrue are constants. NullCommand and
		/// FireAlwaysTrueFalsePropertyChangedEvents raise change notifications for them so that
		/// bindings re-read them.
		/// </summary>
		public bool AlwaysFalse
		{
			get { return false; }
		}
		public bool AlwaysTrue
		{
			get { return true; }
		}
		private DelegateCommand _nullCommand = null;
		public DelegateCommand NullCommand
		{
			// Created lazily on first read. Executing it does nothing but re-raise the AlwaysFalse
			// and AlwaysTrue notifications.
			get { return _nullCommand ?? (_nullCommand = new DelegateCommand(obj => FireAlwaysTrueFalsePropertyChangedEvents())); }
		}

		protected void FireAlwaysTrueFalsePropertyChangedEvents()
		{
			RaisePropertyChanged("AlwaysFalse");
			RaisePropertyChanged("AlwaysTrue");
		}

		protected abstract ICommand CreateNavToFineTuningCommand();
		#endregion

		#region QuickFit Methods

		protected override void RefreshAdjustmentViewModels()
		{
			// The base refresh runs first, then each adjustment is rebuilt and announced in turn.
			base.RefreshAdjustmentViewModels();

			// Occlusion control is optional. It is rebuilt and announced only when a getter
			// exists, while the other getters are passed without a null check.
			GetFittingAdjustment<int> occlusionControl = _adjustmentSettings.GetOcclusionControlAdjustment;
			if (occlusionControl != null)
			{
				// The previous view model is passed in together with a factory that uses
				// transactional commands. The lambda supplies the label text.
				OcclusionControlAdjustment = RefreshAdjustmentViewModel(OcclusionControlAdjustment, new MultiAdjustmentUpDownAdjustmentViewModelFactory { UseTransactionalCommands = true}, occlusionControl, () => UITranslator.GetString(ProFitStringKeys.QuickFit_OcclusionControlSoft), true);
				OnPropertyChanged("OcclusionControlAdjustment");
			}

			LowFrequencyGainAdjustment = RefreshAdjustmentViewModel(LowFrequencyGainAdjustment, new MultiAdjustmentUpDownAdjustmentViewModelFactory { UseTransactionalCommands = true }, _adjustmentSettings.GetLowFrequencyGainAdjustment, () => UITranslator.GetString(ProFitStringKeys.QuickFit_LowFreqGain), true);
			OnPropertyChanged("LowFrequencyGainAdjustment");
			HighFrequencyGainAdjustment = RefreshAdjustmentViewModel(HighFrequencyGainAdjustment, new MultiAdjustmentUpDownAdjustmentViewModelFactory { UseTransactionalCommands = true }, _adjustmentSettings.GetHighFrequencyGainAdjustment, () => UITranslator.GetString(ProFitStringKeys.QuickFit_HighFreqGain), true);
			OnPropertyChanged("HighFrequencyGainAdjustment");
			OverallGainAdjustment = RefreshAdjustmentViewModel(OverallGainAdjustment, new MultiAdjustmentUpDownAdjustmentViewModelFactory { UseTransactionalCommands = true }, _adjustmentSettings.GetOverallGainAdjustment, () => UITranslator.GetString(ProFitStringKeys.QuickFit_OverallGain), true);
			OnPropertyChanged("OverallGainAdjustment");
			MaxOutputAdjustment = RefreshAdjustmentViewModel(MaxOutputAdjustment, new MultiAdjustmentUpDownAdjustmentViewModelFactory { UseTransactionalCommands = true }, _adjustmentSettings.GetMaxOutputAdjustment, () => UITranslator.GetString(ProFitStringKeys.QuickFit_MaxOutputLoud), true);
			OnPropertyChanged("MaxOutputAdjustment");

			// The music adjustments (soft gain, bass, mid and treble) are refreshed on every call,
			// whatever the current memory type.
			GainForSoftMusicAdjustment = RefreshAdjustmentViewModel(GainForSoftMusicAdjustment, new MultiAdjustmentUpDownAdjustmentViewModelFactory { UseTransactionalCommands = true }, _adjustmentSettings.GetSoftGainAdjustment, () => UITranslator.GetString(ProFitStringKeys.QuickFit_GainSoft), true);
			OnPropertyChanged("GainForSoftMusicAdjustment");
			BassAdjustment = RefreshAdjustmentViewModel(BassAdjustment, new MultiAdjustmentUpDownAdjustmentViewModelFactory { UseTransactionalCommands = true }, _adjustmentSettings.GetBassGainAdjustment, () => UITranslator.GetString(ProFitStringKeys.Opalx_Music_label_low), true);
			OnPropertyChanged("BassAdjustment");
			MidAdjustment = RefreshAdjustmentViewModel(MidAdjustment, new MultiAdjustmentUpDownAdjustmentViewModelFactory { UseTransactionalCommands = true }, _adjustmentSettings.GetMidGainAdjustment, () => UITranslator.GetString(ProFitStringKeys.QuickFit_Label_Gain_Mid_Frequency), true);
			OnPropertyChanged("MidAdjustment");
			TrebleAdjustment = RefreshAdjustmentViewModel(TrebleAdjustment, new MultiAdjustmentUpDownAdjustmentViewModelFactory { UseTransactionalCommands = true }, _adjustmentSettings.GetTrebleGainAdjustment, () => UITranslator.GetString(ProFitStringKeys.Opalx_Music_label_high), true);
			OnPropertyChanged("TrebleAdjustment");			
		}

		protected override void SetActive()
		{
			base.SetActive();
			// Activation re-announces the constant flags, the five labels and the music flag,
			// because their values may differ from the last time the view was active.
			FireAlwaysTrueFalsePropertyChangedEvents();
			OnPropertyChanged("OcclusionSoftLabel");
			OnPropertyChanged("LowLabel");
			OnPropertyChanged("GainMidLabel");
			OnPropertyChanged("HighLabel");
			OnPropertyChanged("MaxOutputLoudLabel");
			OnPropertyChanged("IsCurrentMemorySetToMusic");
		}

		/// <summary>
		/// A side change can alter the current memory's type, so the labels are re-announced after
		/// the base handling.
		/// </summary>
		protected override void OnSideChanged(EventArgs e) 
		{
			base.OnSideChanged(e);
			UpdateLabels();
		}

		protected void UpdateLabels()
		{
			// Same label set as SetActive, but without the AlwaysTrue and AlwaysFalse
			// notifications.
			OnPropertyChanged("IsCurrentMemorySetToMusic");
			OnPropertyChanged("OcclusionSoftLabel");
			OnPropertyChanged("LowLabel");
			OnPropertyChanged("GainMidLabel");
			OnPropertyChanged("HighLabel");
			OnPropertyChanged("MaxOutputLoudLabel");
		}

		/// <summary>
		/// The same index list is sent for every band. For example, hovering
		/// LowFrequencyGainAdjustment sends the Low quick-fit channel indices under GainSoft,
		/// GainAverage and GainLoud for CurrentSide.
		/// </summary>
		internal void UpdateHoverState(UpDownBinauralAdjustmentViewModel adj) 
		{			
			List<String> bandKeys = GetBandsFromAdjustment(adj);
			List<int> indices = GetIndicesFromAdjustment(adj);
			bandKeys.ForEach(band => { _visualCuesMediatorService.SetHoveredAdjustmentIndices(band, CurrentSide, indices); });
		}

		private List<string> GetBandsFromAdjustment(UpDownBinauralAdjustmentViewModel adj) 
		{
			// Comparison is by reference. Every adjustment except MaxOutputAdjustment, including
			// null and the music adjustments, maps to the three gain bands.
			return adj != MaxOutputAdjustment ? new List<string>() { "GainSoft", "GainAverage", "GainLoud" } : new List<string>() { "MaxOutput" };
		}

		private List<int> GetIndicesFromAdjustment(UpDownBinauralAdjustmentViewModel adj) 
		{
			IChannelConfiguration channelConfiguration = GetACurrentFittingInstrument().VirtualHearingAid.ChannelConfiguration;
			if (adj == OcclusionControlAdjustment) 
			{
				return channelConfiguration.QuickFitChannels[QuickFitChannelType.OCSoft].Select(o => o.Index).ToList();
			}
			if (adj == LowFrequencyGainAdjustment)
			{
				return channelConfiguration.QuickFitChannels[QuickFitChannelType.Low].Select(o => o.Index).ToList();
			}
			if (adj == HighFrequencyGainAdjustment)
			{
				return channelConfiguration.QuickFitChannels[QuickFitChannelType.High].Select(o => o.Index).ToList();
			}
			if (adj == OverallGainAdjustment)
			{
				// Overall gain and max output both use the first firmware channel index of each
				// product channel.
				return channelConfiguration.MecoProductChannels.Select(c => c.FirmwareChannelIndexes[0]).ToList();
			}
			if (adj == MaxOutputAdjustment)
			{
				return channelConfiguration.MecoProductChannels.Select(c => c.FirmwareChannelIndexes[0]).ToList();
			}
			// Adjustments with no branch here, such as bass, mid, treble and soft gain, get an
			// empty list, so hovering them highlights no indices.
			return new List<int>();
		}

		internal void ClearHoverState() 
		{
			// Clearing sends an empty index list under the "Opal2All" key for the current side
			// rather than under each band key.
			_visualCuesMediatorService.SetHoveredAdjustmentIndices("Opal2All", CurrentSide, new List<int>());
		}
		#endregion
	}
}
