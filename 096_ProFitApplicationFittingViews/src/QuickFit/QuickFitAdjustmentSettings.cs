/*
 * Builds the QuickFit adjustment getters. Each takes a fitting instrument and returns null when it
 * has no virtual hearing aid. Otherwise it groups controls from the subclass's GetMecoControls
 * into a MultiUpDownAdjustment for the instrument's current preset. Band getters keep the gains
 * whose position in the control sequence matches a channel index from the aid's QuickFit or music
 * QuickFit configuration. Every adjustment carries session-notes details whose kind and memory
 * index depend on SessionNotesFeature, which subclasses may override.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;

namespace ProFit.Application.FittingViews.QuickFit
{
	public abstract class QuickFitAdjustmentSettings : AdjustmentFittingViewModel
	{
		protected QuickFitAdjustmentSettings(IFittingViewModelContext context) : base(context)
		{
		}

		/// <summary>
		/// When a subclass returns MECO_EarInformationForm here, several getters switch their
		/// session-notes kind and the notes lose their memory index.
		/// </summary>
		protected virtual SessionNotesFeature SessionNotesFeature => SessionNotesFeature.QuickFit;

		/// <summary>
		/// Groups the gains from AllGains at positions listed as Low channels. For example, with
		/// Low channel indices 0 and 1 and four gains, only the first two gains are grouped.
		/// </summary>
		public GetFittingAdjustment<int> GetLowFrequencyGainAdjustment => fi =>
		{
			if (fi.VirtualHearingAid == null) return null;

			var lowFrequencyGainChannels = fi.VirtualHearingAid.ChannelConfiguration.QuickFitChannels[QuickFitChannelType.Low].Select(o => o.Index).ToList();

			var lowFrequencyMultiUp = new List<IAdjustment<int>>();

			var control = GetMecoControls(fi);

			// Position counter for AllGains. The post-increment compares each gain with its own
			// zero-based position. Channel indices beyond the sequence add nothing, and an empty
			// channel list still yields a wrapped, empty adjustment instead of null.
			var i = 0;
			foreach (var gain in control.AllGains)
			{
				if (lowFrequencyGainChannels.Contains(i++))
				{
					lowFrequencyMultiUp.Add(gain);
				}
			}

			// The note kind is GainMid under the ear-information form and Low otherwise.
			return CreateAdjustmentInfo(new MultiUpDownAdjustment(lowFrequencyMultiUp, fi), fi.CurrentPresetIndex, string.Empty, CreateSessionNotesAdjustmentDetails(fi, SessionNotesFeature == SessionNotesFeature.MECO_EarInformationForm ? SessionNotesAdjustment.GainMid : SessionNotesAdjustment.Low));
		};

		/// <summary>
		/// Same approach as the low band, using the High channels. The note kind is High under the
		/// ear-information form and Gain otherwise.
		/// </summary>
		public GetFittingAdjustment<int> GetHighFrequencyGainAdjustment => fi =>
		{
			if (fi.VirtualHearingAid == null) return null;

			var highFrequencyGainChannels = fi.VirtualHearingAid.ChannelConfiguration.QuickFitChannels[QuickFitChannelType.High].Select(o => o.Index).ToList();

			var highFrequencyMultiUp = new List<IAdjustment<int>>();

			var control = GetMecoControls(fi);

			var i = 0;
			foreach (var gain in control.AllGains)
			{
				if (highFrequencyGainChannels.Contains(i++))
				{
					highFrequencyMultiUp.Add(gain);
				}
			}

			return CreateAdjustmentInfo<int>(new MultiUpDownAdjustment(highFrequencyMultiUp, fi), fi.CurrentPresetIndex, string.Empty, CreateSessionNotesAdjustmentDetails(fi, SessionNotesFeature == SessionNotesFeature.MECO_EarInformationForm ? SessionNotesAdjustment.High : SessionNotesAdjustment.Gain));
		};

		/// <summary>
		/// Groups every gain in AllGains with no channel filter. The note kind is MaxOutputQuiet
		/// under the ear-information form and OverallGainQuiet otherwise.
		/// </summary>
		public GetFittingAdjustment<int> GetOverallGainAdjustment =>
			fi => fi.VirtualHearingAid == null ? null : CreateAdjustmentInfo(new MultiUpDownAdjustment(GetMecoControls(fi).AllGains.ToList(), fi), fi.CurrentPresetIndex, string.Empty, CreateSessionNotesAdjustmentDetails(fi, SessionNotesFeature == SessionNotesFeature.MECO_EarInformationForm ? SessionNotesAdjustment.MaxOutputQuiet : SessionNotesAdjustment.OverallGainQuiet));

		public GetFittingAdjustment<int> GetMaxOutputAdjustment =>
			fi => fi.VirtualHearingAid == null ? null : CreateAdjustmentInfo(new MultiUpDownAdjustment(GetMecoControls(fi).MaxOutput.ToList(), fi), fi.CurrentPresetIndex, string.Empty, CreateSessionNotesAdjustmentDetails(fi, SessionNotesFeature == SessionNotesFeature.MECO_EarInformationForm ? SessionNotesAdjustment.MaxOutputLoud : SessionNotesAdjustment.MaxOutput));

		/// <summary>
		/// Groups all unconstrained soft gains. The note kind is OcclusionSoft whatever
		/// SessionNotesFeature is.
		/// </summary>
		public GetFittingAdjustment<int> GetSoftGainAdjustment =>
			fi => fi.VirtualHearingAid == null ? null : CreateAdjustmentInfo(new MultiUpDownAdjustment(GetMecoControls(fi).UnconstrainedGainSoft.ToList(), fi), fi.CurrentPresetIndex, string.Empty, CreateSessionNotesAdjustmentDetails(fi, SessionNotesAdjustment.OcclusionSoft));

		/// <summary>
		/// Unlike the speech bands, this filters UnconstrainedGainSoft rather than AllGains, using
		/// the music Bass channels.
		/// </summary>
		public GetFittingAdjustment<int> GetBassGainAdjustment => fi =>
		{
			if (fi.VirtualHearingAid == null) return null;

			var gainChannels = new List<int>();

			// MUSIC QuickFit channels, if they exist
			var channelConfiguration = fi.VirtualHearingAid.ChannelConfiguration;
			// Count is checked before indexing. If there are no music channels or the Bass entry
			// is null, gainChannels stays empty and an empty adjustment is returned, not null.
			if (channelConfiguration.MusicQuickFitChannels.Count > 0 && channelConfiguration.MusicQuickFitChannels[MusicQuickFitChannelType.Bass] != null)
			{
				gainChannels = channelConfiguration.MusicQuickFitChannels[MusicQuickFitChannelType.Bass].Select(o => o.Index).ToList();
			}

			var multiUp = new List<IAdjustment<int>>();

			var control = GetMecoControls(fi);

			var i = 0;
			foreach (var gain in control.UnconstrainedGainSoft)
			{
				if (gainChannels.Contains(i++))
				{
					multiUp.Add(gain);
				}
			}

			return CreateAdjustmentInfo(new MultiUpDownAdjustment(multiUp, fi), fi.CurrentPresetIndex, string.Empty, CreateSessionNotesAdjustmentDetails(fi, SessionNotesAdjustment.MusicGainLow));
		};

		/// <summary>
		/// Same as the bass getter, but with the music Mid channels and the MusicGainMid note.
		/// </summary>
		public GetFittingAdjustment<int> GetMidGainAdjustment => fi =>
		{
			if (fi.VirtualHearingAid == null) return null;

			var gainChannels = new List<int>();

			// MUSIC QuickFit channels, if they exist
			var channelConfiguration = fi.VirtualHearingAid.ChannelConfiguration;
			if (channelConfiguration.MusicQuickFitChannels.Count > 0 && channelConfiguration.MusicQuickFitChannels[MusicQuickFitChannelType.Mid] != null)
			{
				gainChannels = channelConfiguration.MusicQuickFitChannels[MusicQuickFitChannelType.Mid].Select(o => o.Index).ToList();
			}

			var multiUp = new List<IAdjustment<int>>();

			var control = GetMecoControls(fi);

			var i = 0;
			foreach (var gain in control.UnconstrainedGainSoft)
			{
				if (gainChannels.Contains(i++))
				{
					multiUp.Add(gain);
				}
			}

			return CreateAdjustmentInfo(new MultiUpDownAdjustment(multiUp, fi), fi.CurrentPresetIndex, string.Empty, CreateSessionNotesAdjustmentDetails(fi, SessionNotesAdjustment.MusicGainMid));
		};

		/// <summary>
		/// Same as the bass getter, but with the music Treble channels and the MusicGainHigh note.
		/// </summary>
		public GetFittingAdjustment<int> GetTrebleGainAdjustment => fi =>
		{
			if (fi.VirtualHearingAid == null) return null;

			var gainChannels = new List<int>();

			// MUSIC QuickFit channels, if they exist
			var channelConfiguration = fi.VirtualHearingAid.ChannelConfiguration;
			if (channelConfiguration.MusicQuickFitChannels.Count > 0 && channelConfiguration.MusicQuickFitChannels[MusicQuickFitChannelType.Treble] != null)
			{
				gainChannels = channelConfiguration.MusicQuickFitChannels[MusicQuickFitChannelType.Treble].Select(o => o.Index).ToList();
			}

			var multiUp = new List<IAdjustment<int>>();

			var control = GetMecoControls(fi);

			var i = 0;
			foreach (var gain in control.UnconstrainedGainSoft)
			{
				if (gainChannels.Contains(i++))
				{
					multiUp.Add(gain);
				}
			}

			return CreateAdjustmentInfo(new MultiUpDownAdjustment(multiUp, fi), fi.CurrentPresetIndex, string.Empty, CreateSessionNotesAdjustmentDetails(fi, SessionNotesAdjustment.MusicGainHigh));
		};

		private SessionNotesAdjustmentDetails CreateSessionNotesAdjustmentDetails(IFittingInstrument fi, SessionNotesAdjustment sessionNotesAdjustment)
		{
			// The ear-information form records notes without a memory. Otherwise the current
			// preset is used, so preset 2 yields details for memory 2.
			int? memoryIndex = SessionNotesFeature == SessionNotesFeature.MECO_EarInformationForm ? null : fi.CurrentPresetIndex;

			return SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(sessionNotesAdjustment, memoryIndex);
		}

		/// <summary>
		/// Subclasses provide the occlusion adjustment and the control set that every getter above
		/// draws from.
		/// </summary>
		public abstract GetFittingAdjustment<int> GetOcclusionControlAdjustment { get; }
		protected abstract IMecoControls GetMecoControls (IFittingInstrument fi);
	}
}
