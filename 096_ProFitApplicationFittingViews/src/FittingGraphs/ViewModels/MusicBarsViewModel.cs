/*
 * Builds and maintains the music adjustment bars for the instrument on the imported side. Bars
 * exist only while dedicated music is supported and the current memory's environment is Music.
 * There are three soft quick-fit bars (bass, mid, treble), one loud quick-fit bar over all
 * channels, and a soft and a loud fine-tuning bar per product channel. Activation subscribes to
 * memory index and environment changes, and each of these triggers a full rebuild that disposes
 * the previous bars first. Hover and selection flags from MusicCuesMediator are copied onto the
 * bars' Hovered and Selected, but only while this side is displayed.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.ObjectModel;

namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels
{
    /// <summary>
    /// NonShared gives each import its own instance, and so its own imported Side.
    /// </summary>
    [Export(), PartCreationPolicy(CreationPolicy.NonShared)]
    public class MusicBarsViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// Assigned from outside; mediator binding only happens when this and its MusicCuesMediator
        /// are non-null, and the selection and hover handlers read flags through it.
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel { get; set; }
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; private set; }
        /// <summary>
        /// Like the three collections below, it is null whenever no bars are built.
        /// </summary>
        public MusicBarViewModel LoudSoundsQuickFitMusicBar { get; private set; }
        /// <summary>
        /// Holds three bars in the order bass, mid, treble, each averaging its group's channels.
        /// </summary>
        public ObservableCollection<MusicBarViewModel> SoftSoundsQuickFitMusicBars { get; private set; }
        /// <summary>
        /// One bar per product channel, in MecoProductChannels order, so bar i lines up with
        /// mediator flag i.
        /// </summary>
        public ObservableCollection<MusicBarViewModel> LoudSoundsMusicBars { get; private set; }
        public ObservableCollection<MusicBarViewModel> SoftSoundsMusicBars { get; private set; }

        private readonly IMemoryEnvironmentProvider _memoryEnvironmentChangedProvider;
        /// <summary>
        /// Only stored and notified in this class.
        /// </summary>
        private bool _showMultiAdjustmentBars = true;
        public bool ShowMultiAdjustmentBars
        {
            get
            {
                return _showMultiAdjustmentBars;
            }
            set
            {
                SetProperty(ref _showMultiAdjustmentBars, value);
            }
        }

        private bool _supportsMusicLoudSounds;
        public bool SupportsMusicLoudSounds
        {
            get { return _supportsMusicLoudSounds; }
            set
            {
                SetProperty(ref _supportsMusicLoudSounds, value);
            }
        }

        /// <summary>
        /// Indicates whether dedicated music fine tuning is supported.
        /// </summary>
        public bool SupportsFineTuning
        {
            // Returns false when the instrument has no music feature; unlike
            // SupportsDedicatedMusic, it does not guard against a null FittingInstrument or
            // hearing aid.
            get
            {
                IMusicFeature mecoFeature = FittingInstrument.VirtualHearingAid.GetComponent<IMusicFeature>();
                if (mecoFeature != null)
                {
                    return mecoFeature.SupportsFineTuning;
                }
                else
                {
                    return false;
                }
            }
        }

        [Import]
        public FittingSide Side { get; set; }

        /// <summary>
        /// Looks up the instrument for the imported Side on every read, so it follows later changes
        /// to Side.
        /// </summary>
        public IFittingInstrument FittingInstrument
        {
            get
            {
                return Instruments[Side];
            }
        }

        [ImportingConstructor]
        public MusicBarsViewModel(IFittingViewModelContext vmContext, ICurrentMemoryIndexProvider currentMemoryIndexProvider, IMemoryEnvironmentProvider memoryEnvironmentChangedProvider)
            : base(vmContext)
        {
            _memoryEnvironmentChangedProvider = memoryEnvironmentChangedProvider;

            // Prefers the left instrument's hearing aid and falls back to the right; with neither
            // present CurrentMemoryIndexProvider stays null, which makes
            // RefreshMusicBarCollections return early and SetActive skip the event
            // subscription.
            IVirtualHearingAid virtualHearingAid = (LeftFI.VirtualHearingAid != null ? LeftFI : RightFI).VirtualHearingAid;
            if (virtualHearingAid != null)
            {
                this.CurrentMemoryIndexProvider = currentMemoryIndexProvider;
            }
        }

        /// <summary>
        /// Tests support by reading IsDedicatedMusicEnabled on preset 0 and discarding the value.
        /// Only whether the read succeeds matters, and any exception during the lookup or read
        /// yields false.
        /// </summary>
        private bool SupportsDedicatedMusic()
        {
            try
            {
                IMusicFeature mecoFeature = FittingInstrument?.VirtualHearingAid?.GetComponent<IMusicFeature>();
                if (mecoFeature != null)
                {
                    _ = mecoFeature.FeaturePresets[0].IsDedicatedMusicEnabled;
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Subscribes first, then rebuilds the bars, then binds to the mediator, so the handlers
        /// find current collections.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            if (this.CurrentMemoryIndexProvider != null)
            {
                this.CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            }
            this._memoryEnvironmentChangedProvider.CurrentMemoryEnvironmentChanged += memoryEnvironmentChangedProvider_CurrentMemoryEnvironmentChanged;
            this.RefreshMusicBarCollections();
            this.BindToMusicCuesMediator();
        }

        /// <summary>
        /// Mirrors SetActive's subscriptions; the existing bars remain until the next rebuild.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();
            if (this.CurrentMemoryIndexProvider != null)
            {
                this.CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            }
            this._memoryEnvironmentChangedProvider.CurrentMemoryEnvironmentChanged -= memoryEnvironmentChangedProvider_CurrentMemoryEnvironmentChanged;
            this.UnbindFromMusicCuesMediator();
        }

        /// <summary>
        /// An environment change can switch Music on or off, so the bars are rebuilt or removed.
        /// </summary>
        private void memoryEnvironmentChangedProvider_CurrentMemoryEnvironmentChanged(object sender, EventArgs e)
        {
            this.RefreshMusicBarCollections();
        }

        /// <summary>
        /// A different memory index means a different preset, so all bars are rebuilt against it.
        /// </summary>
        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            this.RefreshMusicBarCollections();
        }

        /// <summary>
        /// A side change alters which instrument FittingInstrument returns, so the bars are rebuilt
        /// for it.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            this.RefreshMusicBarCollections();
        }
        /// <summary>
        /// Sets up the music controls based on whether music is in effect and the IFittingInstrument supports dedicated music.
        /// </summary>
        public void RefreshMusicBarCollections()
        {
            // Null only when neither instrument had a hearing aid at construction, so nothing is
            // ever built in that case.
            if (CurrentMemoryIndexProvider == null)
            {
                return;
            }

            int currentPresetIndex = CurrentMemoryIndexProvider.CurrentMemoryIndex;
            // The left aid is preferred, with the right used when the left is missing or its
            // preset index is past its visible presets. For example, left CurrentPresetIndex 3
            // with 3 visible presets falls back to right. This aid only decides the environment
            // check; the bars use FittingInstrument.
            IVirtualHearingAid virtualHearingAid = LeftFI.VirtualHearingAid;
            if ((virtualHearingAid == null) || (LeftFI.CurrentPresetIndex >= PresetUtils.GetVisiblePresetIndicesForInstrument(virtualHearingAid).Count()))
            {
                virtualHearingAid = RightFI.VirtualHearingAid;
            }

            if (this.SupportsDedicatedMusic() && (virtualHearingAid != null) && (PresetUtils.GetPresetEnvironment(virtualHearingAid, currentPresetIndex) == EnvironmentName.Music))
            {
                // Creating again replaces the existing collections after disposing the old bars
                // first.
                this.DisposeMusicBarCollections();
                this.CreateMusicBarCollections();
            }
            else
            {
                this.DisposeMusicBarCollections();
            }
        }

        /// <summary>
        /// Disposing each bar removes its preset subscription before the properties are nulled; no
        /// change notification is raised for the nulling itself.
        /// </summary>
        private void DisposeMusicBarCollections()
        {
            // destroy the music graph controls
            DisposeCollection(SoftSoundsQuickFitMusicBars);
            DisposeCollection(SoftSoundsMusicBars);
            DisposeCollection(LoudSoundsMusicBars);
            LoudSoundsQuickFitMusicBar?.Dispose();
            SoftSoundsQuickFitMusicBars = null;
            SoftSoundsMusicBars = null;
            LoudSoundsMusicBars = null;
            LoudSoundsQuickFitMusicBar = null;
        }

        /// <summary>
        /// Tolerates a null collection, which is the state before the first build and after any
        /// removal.
        /// </summary>
        private void DisposeCollection(ObservableCollection<MusicBarViewModel> collection)
        {
            if (collection != null)
            {
                foreach (MusicBarViewModel bar in collection)
                {
                    bar.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps a quick-fit group (bass, mid or treble) to the Index values of its channels; the
        /// quick-fit bar constructor then uses these as positions in MecoProductChannels.
        /// </summary>
        private List<int> GetQuickFitChildChannelIndices(MusicQuickFitChannelType channelType)
        {
            return FittingInstrument.VirtualHearingAid.ChannelConfiguration.MusicQuickFitChannels[channelType].Select(chan => chan.Index).ToList();
        }

        /// <summary>
        /// Collects every product channel's Index, in MecoProductChannels order.
        /// </summary>
        private List<int> GetAllMecoProductChannelIndices()
        {
            return FittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels.Select(ch => ch.Index).ToList();
        }

        private void CreateMusicBarCollections()
        {
            // Only create the bars if the instrument supports Meco and Meco is enabled (default true)

            // line up with number of memories/presets
            if ((FittingInstrument.VirtualHearingAid == null) || (!SupportsDedicatedMusic()))
            {
                return;
            }

            // The current memory index must be below the count of visible presets; with 4 visible
            // presets, indices 0–3 build bars and 4 returns.
            if (PresetUtils.GetVisiblePresetIndicesForInstrument(FittingInstrument.VirtualHearingAid).Count() <= CurrentMemoryIndexProvider.CurrentMemoryIndex)
            {
                return;
            }

            // Every bar receives CurrentMemoryIndex as its preset index into the music feature's
            // FeaturePresets.
            SoftSoundsQuickFitMusicBars = new ObservableCollection<MusicBarViewModel>
            {
                new MusicBarViewModel(FittingInstrument, CurrentMemoryIndexProvider.CurrentMemoryIndex, GetQuickFitChildChannelIndices(MusicQuickFitChannelType.Bass), false),
                new MusicBarViewModel(FittingInstrument, CurrentMemoryIndexProvider.CurrentMemoryIndex, GetQuickFitChildChannelIndices(MusicQuickFitChannelType.Mid), false),
                new MusicBarViewModel(FittingInstrument, CurrentMemoryIndexProvider.CurrentMemoryIndex, GetQuickFitChildChannelIndices(MusicQuickFitChannelType.Treble), false),
            };
            // Each collection is replaced rather than filled in place, so each needs its own
            // property notification.
            OnPropertyChanged("SoftSoundsQuickFitMusicBars");

            // The loud quick-fit adjustment is a single bar averaging over every product channel.
            LoudSoundsQuickFitMusicBar = new MusicBarViewModel(FittingInstrument, CurrentMemoryIndexProvider.CurrentMemoryIndex, GetAllMecoProductChannelIndices(), true);
            OnPropertyChanged("LoudSoundsQuickFitMusicBar");

            // The fine-tuning bars pass each channel's Index to the single-index constructor,
            // which uses it as a position in MecoProductChannels.
            SoftSoundsMusicBars = new ObservableCollection<MusicBarViewModel>();
            foreach (int index in GetAllMecoProductChannelIndices())
            {
                SoftSoundsMusicBars.Add(new MusicBarViewModel(FittingInstrument, CurrentMemoryIndexProvider.CurrentMemoryIndex, index, false));
            }
            OnPropertyChanged("SoftSoundsMusicBars");

            LoudSoundsMusicBars = new ObservableCollection<MusicBarViewModel>();
            foreach (int index in GetAllMecoProductChannelIndices())
            {
                LoudSoundsMusicBars.Add(new MusicBarViewModel(FittingInstrument, CurrentMemoryIndexProvider.CurrentMemoryIndex, index, true));
            }

            OnPropertyChanged("LoudSoundsMusicBars");
        }

        /// <summary>
        /// Raises a selection change tagged as coming from the graph; this class's own selection
        /// handlers skip events with that source.
        /// </summary>
        public void ClearAllSelections()
        {
            MusicCuesMediator.Instance.FireSelectedIndexesChanged(MusicSelectionChangedSource.Graph);
        }

        /// <summary>
        /// Unbinding first keeps repeated calls from adding duplicate subscriptions. Subscriptions
        /// go to the singleton MusicCuesMediator.Instance, while the handlers read flags from
        /// FittingGraphViewModel.MusicCuesMediator.
        /// </summary>
        public void BindToMusicCuesMediator()
        {
            if (!this.SupportsDedicatedMusic())
            {
                return;
            }
            this.UnbindFromMusicCuesMediator();
            if ((this.FittingGraphViewModel != null) && (this.FittingGraphViewModel.MusicCuesMediator != null))
            {
                MusicCuesMediator.Instance.HoveredSoftIndexesChanged += MusicCuesMediator_HoveredSoftIndexesChanged;
                MusicCuesMediator.Instance.SelectedSoftIndexesChanged += MusicCuesMediator_SelectedSoftIndexesChanged;

                MusicCuesMediator.Instance.HoveredLoudIndexesChanged += MusicCuesMediator_HoveredLoudIndexesChanged;
                MusicCuesMediator.Instance.SelectedLoudIndexesChanged += MusicCuesMediator_SelectedLoudIndexesChanged;

                MusicCuesMediator.Instance.SelectionCleared += MusicCuesMediator_SelectionCleared;
            }
        }

        /// <summary>
        /// Uses the same two conditions as BindToMusicCuesMediator, so it only removes handlers in
        /// the situations where binding would have added them.
        /// </summary>
        public void UnbindFromMusicCuesMediator()
        {
            if (!this.SupportsDedicatedMusic())
            {
                return;
            }
            if ((this.FittingGraphViewModel != null) && (this.FittingGraphViewModel.MusicCuesMediator != null))
            {
                MusicCuesMediator.Instance.HoveredSoftIndexesChanged -= MusicCuesMediator_HoveredSoftIndexesChanged;
                MusicCuesMediator.Instance.SelectedSoftIndexesChanged -= MusicCuesMediator_SelectedSoftIndexesChanged;
                MusicCuesMediator.Instance.HoveredLoudIndexesChanged -= MusicCuesMediator_HoveredLoudIndexesChanged;
                MusicCuesMediator.Instance.SelectedLoudIndexesChanged -= MusicCuesMediator_SelectedLoudIndexesChanged;
                MusicCuesMediator.Instance.SelectionCleared -= MusicCuesMediator_SelectionCleared;
            }
        }

        #region MusicCuesMediator event handlers

        /// <summary>
        /// For a non-graph change, each soft fine-tuning bar i takes SelectedSoftIndexes[i]; a null
        /// flag array deselects every bar.
        /// </summary>
        private void MusicCuesMediator_SelectedSoftIndexesChanged(object sender, MusicSelectionChangedEventArgs e)
        {
            // ignore changes raised by the graph itself
            if (e.Source == MusicSelectionChangedSource.Graph)
            {
                return;
            }
            if (SoftSoundsMusicBars == null)
            {
                return;
            }

            // Only refresh the music bars if this is the side being displayed
            if (CurrentSide.Intersect(Side) == FittingSide.None)
            {
                return;
            }

            for (int i = 0; i < SoftSoundsMusicBars.Count; i++)
            {
                SoftSoundsMusicBars[i].Selected = (this.FittingGraphViewModel.MusicCuesMediator.SelectedSoftIndexes != null) && (this.FittingGraphViewModel.MusicCuesMediator.SelectedSoftIndexes[i]);
            }
        }

        /// <summary>
        /// Same filters as the soft handler, applied to the loud bars and SelectedLoudIndexes.
        /// </summary>
        private void MusicCuesMediator_SelectedLoudIndexesChanged(object sender, MusicSelectionChangedEventArgs e)
        {
            // ignore changes raised by the graph itself
            if (e.Source == MusicSelectionChangedSource.Graph)
            {
                return;
            }
            if (LoudSoundsMusicBars == null)
            {
                return;
            }

            // Only refresh the music bars if this is the side being displayed
            if (CurrentSide.Intersect(Side) == FittingSide.None)
            {
                return;
            }

            for (int i = 0; i < SoftSoundsMusicBars.Count; i++)
            {
                LoudSoundsMusicBars[i].Selected = (this.FittingGraphViewModel.MusicCuesMediator.SelectedLoudIndexes != null) && (this.FittingGraphViewModel.MusicCuesMediator.SelectedLoudIndexes[i]);
            }
        }

        /// <summary>
        /// Hover changes carry no source, so unlike selection they are applied whatever raised
        /// them; a null flag array clears Hovered on every bar.
        /// </summary>
        private void MusicCuesMediator_HoveredSoftIndexesChanged(object sender, EventArgs e)
        {
            if (SoftSoundsMusicBars == null)
            {
                return;
            }

            // Only refresh the music bars if this is the side being displayed
            if (CurrentSide.Intersect(Side) == FittingSide.None)
            {
                return;
            }

            for (int i = 0; i < SoftSoundsMusicBars.Count; i++)
            {
                SoftSoundsMusicBars[i].Hovered = (this.FittingGraphViewModel.MusicCuesMediator.HoveredSoftIndexes != null) && (this.FittingGraphViewModel.MusicCuesMediator.HoveredSoftIndexes[i]);
            }
        }

        /// <summary>
        /// Copies HoveredLoudIndexes onto the loud fine-tuning bars under the same side check.
        /// </summary>
        private void MusicCuesMediator_HoveredLoudIndexesChanged(object sender, EventArgs e)
        {
            if (LoudSoundsMusicBars == null)
            {
                return;
            }

            // Only refresh the music bars if this is the side being displayed
            if (CurrentSide.Intersect(Side) == FittingSide.None)
            {
                return;
            }

            for (int i = 0; i < SoftSoundsMusicBars.Count; i++)
            {
                LoudSoundsMusicBars[i].Hovered = (this.FittingGraphViewModel.MusicCuesMediator.HoveredLoudIndexes != null) && (this.FittingGraphViewModel.MusicCuesMediator.HoveredLoudIndexes[i]);
            }
        }

        /// <summary>
        /// Resets Selected on the soft fine-tuning bars only.
        /// </summary>
        private void MusicCuesMediator_SelectionCleared(object sender, EventArgs e)
        {
            if (SoftSoundsMusicBars == null)
            {
                return;
            }

            // Only refresh the music bars if this is the side being displayed
            if (CurrentSide.Intersect(Side) == FittingSide.None)
            {
                return;
            }

            for (int i = 0; i < SoftSoundsMusicBars.Count; i++)
            {
                SoftSoundsMusicBars[i].Selected = false;
            }
        }

        #endregion
    }
}
