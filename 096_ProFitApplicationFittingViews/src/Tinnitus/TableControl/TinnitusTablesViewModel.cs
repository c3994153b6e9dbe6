/*
 * Drives the tinnitus fine-tuning tables for one or both ears: it builds the channel,
 * channel-group, group-of-groups (gog) and stimulus-cell view models, fills the cells with
 * stimulus levels from each side's tinnitus modeling service, and turns clicks, lassos and row
 * buttons into cell selections. The constructor builds everything in a fixed order, because each
 * step reads lists made by the step before it. While active, the view model listens to
 * environment, stimulus-mode, band and memory-index changes and refreshes values, enabled states
 * and the up/down adjustment. Selection state lives in the TinnitusSelectionManager and the shared
 * TinnitusCuesMediator singleton. RecalcSelectedCellsForUpDownButton publishes the hard-selected
 * cells of each side to the up/down button, and the GogsCollapsed list holds one collapsed flag
 * per gog, shared by both sides.
 */
namespace ProFit.Application.FittingViews.Tinnitus.TableControl
{
    using Application.FittingLogicCore;
    using FittingViews.AdjustmentBinding;
    using FittingViews.TableView;
    using static FittingViews.TableView.LassoTracker;
    using FittingViews.Tinnitus.FineTuningSection;
    using Framework.Components;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.Environments;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Tinnitus;
    using FittingLogicCore.SessionNotes;
    using PRINOZO.VirtualFitting.HearingAid;
    using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
    using Zenrovio.Shared.Framework.MVVM;
    using PresetUtils = Framework.Utils.PresetUtils;
    using ProFit.Controls.General.WPF;
    using ProFitStringEnums;
    using System.Collections;
    using System.Globalization;
    using TableView;
    using ProFit.DataTracking;
    using Channel = FittingViews.TableView.Channel;

    /// <summary>
    /// TinnitusTablesViewModel - encapsulates the view model for the tinntitus tables (for both ears).
    /// </summary>
    public class TinnitusTablesViewModel : AdjustmentFittingViewModel, ILassoGroupMonitor, IDisposable
    {
        #region Constructors
        /// <summary>
        /// Order matters: the feature pair must exist before SetupSelectionManager picks a feature,
        /// the per-side product channel lists must be cached before any cells or channels are
        /// built, and the selection manager supplies the layout that every later Create call reads.
        /// </summary>
        public TinnitusTablesViewModel(TinnitusFineTuningPanelViewModel parentVM) : base(parentVM.ViewModelContext)
        {
            ParentViewModel = parentVM;

            // Fills _tinnitusFeatures, which both SetupSelectionManager and the activation
            // handlers read; a side without a hearing aid or feature gets a null entry.
            SetUpTinnitusFeatures();
            SetupChannelCollections(SupportedSide);

            SetupSelectionManager();

            // Channels come before channel groups because each group copies its header labels from
            // the channels at its first and last column.
            CreateChannels(TinnitusSelectionManager);
            CreateChannelGroups(TinnitusSelectionManager);
            // Gogs come after channel groups because each gog takes consecutive groups from the
            // side's channel group list and sets itself as their parent.
            CreateGogs(TinnitusSelectionManager);
            // Input levels read the cached per-side product channels for header frequencies, and
            // the manager's stimulus group infos for the selection state behind each cell.
            CreateInputLevels(TinnitusSelectionManager);
        }

        /// <summary>
        /// Attaches the handlers that keep the tables in step with the model. SetInactive detaches
        /// exactly the same set, so any subscription added here needs a matching removal there or
        /// the handler will fire twice after the next activation.
        /// </summary>
        protected override void SetActive()
        {
            ParentViewModel.CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;

            // Only sides in SupportedSide are visited, so a one-sided fitting never touches the
            // other instrument.
            foreach (var side in new SideHelper(SupportedSide).SingleDormerex2SideIterator)
            {
                var fi = GetInstrument(side);
                var tinnitusFeature = _tinnitusFeatures[side];
                // A side whose hearing aid has no tinnitus feature gets no subscriptions at all,
                // not even on its environments.
                if (tinnitusFeature is not null)
                {
                    fi.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets.ForEach(preset =>
                    {
                        preset.Environment.PositionChanged += Environment_PositionChanged;
                        preset.Environment.EnabledChanged += Environment_EnabledChanged;
                    });

                    tinnitusFeature.FeaturePresets.ForEach(preset =>
                    {
                        preset.TinnitusStimulusMode.PositionChanged += TinnitusStimulusMode_StateChanged;
                        preset.TinnitusStimulusMode.EnabledChanged += TinnitusStimulusMode_StateChanged;
                    });

                    // For each band index up to the product channel count, every preset's band at
                    // that index gets the side's handler. ForEach runs at once, so the lambda sees
                    // the current value of i. Each preset must have at least as many bands as
                    // there are product channels.
                    for (int i = 0; i < fi.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels.Count; i++)
                    {
                        // Left and right bands get separate handlers so that the handler knows
                        // which side's current preset to search for the band that changed.
                        if (side == Side.Left)
                        {
                            tinnitusFeature.FeaturePresets.ForEach((featurePreset) =>
                                featurePreset.Bands[i].PositionChanged += Left_TinnitusTablesViewModel_PositionChanged);
                        }
                        else if (side == Side.Right)
                        {
                            tinnitusFeature.FeaturePresets.ForEach((featurePreset) =>
                                featurePreset.Bands[i].PositionChanged += Right_TinnitusTablesViewModel_PositionChanged);
                        }
                    }
                }
            }

            // The manager is still null when construction found no tinnitus feature or no product
            // channels, so creating it is tried again on each activation.
            if (TinnitusSelectionManager == null)
            {
                SetupSelectionManager();
            }

            // The TinnitusSelectionManager only allows selection of a single side, so make sure we don't auto-select a mono side when a binaural side is selected.
            if (ViewModelContext.BinauralCompatibilityProvider.IsBinaurallyIncompatible)
            {
                // Clears any selection carried over, so a binaurally incompatible fitting does not
                // start with cells already selected.
                TinnitusSelectionManager.DeselectAllCells();
            }

            base.SetActive();
        }

        /// <summary>
        /// Mirror of SetActive: detaches the same handlers and drops the table's and the mediator's
        /// selections. SelectedChanged is reattached later by SetupSelectionManager, which
        /// RefreshAdjustmentViewModels runs while the view model is active.
        /// </summary>
        protected override void SetInactive()
        {
            if (TinnitusSelectionManager != null)
            {
                TinnitusSelectionManager.SelectedChanged -= TinnitusSelectionManager_SelectedChanged;
                TinnitusSelectionManager.DeselectAllCells();
            }

            ParentViewModel.CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;

            foreach (var side in new SideHelper(SupportedSide).SingleDormerex2SideIterator)
            {
                var fi = GetInstrument(side);
                var tinnitusFeature = _tinnitusFeatures[side];
                if (tinnitusFeature is not null)
                {
                    fi.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets.ForEach(preset =>
                    {
                        preset.Environment.PositionChanged -= Environment_PositionChanged;
                        preset.Environment.EnabledChanged -= Environment_EnabledChanged;
                    });

                    tinnitusFeature.FeaturePresets.ForEach(preset =>
                    {
                        preset.TinnitusStimulusMode.PositionChanged -= TinnitusStimulusMode_StateChanged;
                        preset.TinnitusStimulusMode.EnabledChanged -= TinnitusStimulusMode_StateChanged;
                    });

                    for (int i = 0; i < fi.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels.Count; i++)
                    {
                        if (side == Side.Left)
                        {
                            tinnitusFeature.FeaturePresets.ForEach((featurePreset) =>
                                featurePreset.Bands[i].PositionChanged -= Left_TinnitusTablesViewModel_PositionChanged);
                        }
                        else if (side == Side.Right)
                        {
                            tinnitusFeature.FeaturePresets.ForEach((featurePreset) =>
                                featurePreset.Bands[i].PositionChanged -= Right_TinnitusTablesViewModel_PositionChanged);
                        }
                    }
                }
            }

            // The mediator is a process-wide singleton, so its selections are cleared here or
            // other views would still see the cells this table had selected.
            TinnitusCuesMediator.Instance.ClearSelections();

            base.SetInactive();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Determines if the adjustments should be enabled for the environment and mode if the memory index is changed.
        /// This needs to be done the same way tinnitus enables the stimulus and adjustment bars get drawn.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();
            // Rebuilds the up/down adjustment view model with transactional commands.
            // GetUpDownAdjustment yields null for a side whose stimulus is off in the current
            // preset, so that side gets no working adjustment.
            UpDownBinauralAdjustmentViewModel = RefreshAdjustmentViewModel(UpDownBinauralAdjustmentViewModel,
                new MultiAdjustmentUpDownAdjustmentViewModelFactory { UseTransactionalCommands = true },
                GetUpDownAdjustment,
                UpdownTooltipProvider,
                true);

            // Only while active: re-running SetupSelectionManager swaps the SelectedChanged
            // handler without doubling it, then values, the collapsed state of the gogs and the
            // up/down cell lists are brought back in step.
            if (IsActive)
            {
                SetupSelectionManager();
                RefreshEverything();
                UpdateChannelGroupsCollapsedState();
                RecalcSelectedCellsForUpDownButton();
            }
        }

        /// <summary>
        /// After the base class switches sides, the row selection flags and the memory-dependent
        /// enabled states are recomputed for the new side.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);
            FireEventsForRowsSelectedProperties();
            RefreshElementsForMemoryChange();
        }

        /// <summary>
        /// Stores the left and right tinnitus features as a pair. The null-conditional access
        /// leaves a side's entry null when that side has no virtual hearing aid, so later code must
        /// check each entry.
        /// </summary>
        private void SetUpTinnitusFeatures()
        {
            _tinnitusFeatures = new Pair<ITinnitusFeature>(LeftFI.VirtualHearingAid?.GetComponent<ITinnitusFeature>(),
                                                           RightFI.VirtualHearingAid?.GetComponent<ITinnitusFeature>());
        }

        /// <summary>
        /// Caches each supported side's tinnitus product channel list. Cell and channel builders
        /// index these lists by column, so they must be filled before CreateChannels,
        /// CreateChannelGroups or CreateInputLevels run. Memory-index changes call this again.
        /// </summary>
        private void SetupChannelCollections(FittingSide supportedSide)
        {
            foreach (var s in supportedSide.GetSingleSideIterator())
            {
                if (s == FittingSide.Left)
                {
                    _leftTinnitusChannels = LeftFI.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels;
                }
                else if (s == FittingSide.Right)
                {
                    _rightTinnitusChannels = RightFI.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels;
                }
            }
        }

        /// <summary>
        /// Creates the selection manager once and, on later calls, only reattaches handlers. The
        /// layout is derived from the channel count; for 8 channels it is groups of {4, 2, 2},
        /// labels Low/Mid/High and one group per gog, but the manager keeps the layout it got when
        /// it was first created.
        /// </summary>
        private void SetupSelectionManager()
        {
            var fi = GetACurrentFittingInstrument();
            // Takes the first non-null entry of the pair, so a one-sided fitting still finds its
            // feature.
            var tinnitusFeature = _tinnitusFeatures.FirstOrDefault(f => f is not null);
            // The channel count comes from the current fitting instrument, while the feature may
            // come from either side of the pair.
            var tinnitusProductChannels = fi.VirtualHearingAid?.ChannelConfiguration.TinnitusProductChannels;

            // Without a feature or channel list the method returns before a manager exists, and
            // callers such as SetActive check for a null manager.
            if (tinnitusFeature is null || tinnitusProductChannels is null)
            {
                return;
            }

            int qtyChannels = tinnitusProductChannels.Count;
            // Counts other than 4, 6, 8, 12, 13 and 16 make GetChannelsPerGroup throw here, before
            // the labels or gog sizes are looked up.
            var channelsPerGroup = GetChannelsPerGroup(qtyChannels);
            var gogLabels = GetGogLabels(qtyChannels);
            var groupsPerGog = GetGroupsPerGOG(qtyChannels);

            if (TinnitusSelectionManager != null)
            {
                // Detaching first means that the attach further down leaves exactly one
                // SelectedChanged subscription, however often this method runs.
                TinnitusSelectionManager.SelectedChanged -= TinnitusSelectionManager_SelectedChanged;
            }
            else
            {
                TinnitusSelectionManager = new TinnitusSelectionManager(fi, channelsPerGroup, gogLabels, groupsPerGog, TinnitusCuesMediator.Instance);
            }

            // Built only once, with one entry per gog, all true, so every gog starts collapsed.
            // Later calls keep the user's expand and collapse choices.
            if (GogsCollapsed == null)
            {
                GogsCollapsed = new List<bool>();
                for (int i = 0; i < TinnitusSelectionManager.GroupsPerGog.Count; i++)
                {
                    GogsCollapsed.Add(true);
                }
            }

            TinnitusSelectionManager.SelectedChanged += TinnitusSelectionManager_SelectedChanged;
            // Remove-then-add keeps a single mediator subscription across repeated calls, because
            // removing a handler that is not attached does nothing.
            TinnitusCuesMediator.Instance.SelectedIndexesChanged -= TinnitusCuesMediator_SelectedIndexesChanged;
            TinnitusCuesMediator.Instance.SelectedIndexesChanged += TinnitusCuesMediator_SelectedIndexesChanged;
        }

        /// <summary>
        /// Get the up/down adjustment if the stimulus is enabled.
        /// </summary>
        /// <param name="fi">An IFittingInstrument</param>
        /// <returns>The up/down adjustment information.</returns>
        private AdjustmentInfo<int> GetUpDownAdjustment(IFittingInstrument fi)
        {
            // Looks up the current preset of the instrument's tinnitus feature. Only when its
            // stimulus is enabled does it wrap the selection manager in a multi-cell up/down
            // adjustment, tagged for session notes as tinnitus fine-tuning on that preset;
            // otherwise, or with no hearing aid, it returns null.
            return fi.VirtualHearingAid?.GetComponent<ITinnitusFeature>().FeaturePresets[fi.CurrentPresetIndex]?.IsStimulusEnabled() == true
                ? CreateAdjustmentInfo(new TinnitusTablesMultiUpDownAdjustment(TinnitusSelectionManager, fi), fi.CurrentPresetIndex, string.Empty, SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.TinnitusFineTuning, fi.CurrentPresetIndex))
                : null;
        }

        /// <summary>
        /// Provides the tooltip for the up/down adjustment button.
        /// </summary>
        /// <returns>The tooltip based on whether any cells are hard-selected.</returns>
        private string UpdownTooltipProvider()
        {
            // Hard-selected channels are checked before stimulus cells, and either gives the same
            // tooltip. The empty string means nothing is hard-selected.
            return TinnitusSelectionManager.AllChannelSelectionInfos.Any(csi => csi.IsHardSelected()) ? UITranslator.GetString(ProFitStringKeys.Tinnitus_AdjustSelectedCellsTooltip) :
                TinnitusSelectionManager.StimulusCellSelectionInfoList.Any(csi => csi.IsHardSelected()) ? UITranslator.GetString(ProFitStringKeys.Tinnitus_AdjustSelectedCellsTooltip) : "";
        }

        /// <summary>
        /// Update the plus/minus button's enabled state depnding on the settings in the memory.
        /// </summary>
        private void UpdateAdjustmentEnabledBasedOnMemory()
        {
            // For each side whose current preset is a fitting preset and that has an adjustment,
            // both increment and decrement commands are set externally disabled exactly when the
            // stimulus is not enabled. A missing feature or preset counts as not enabled, and the
            // commands must implement IDisabledExternallyCommand.
            if (UpDownBinauralAdjustmentViewModel != null)
            {
                if (PresetUtils.IsFittingPreset(RightFI.VirtualHearingAid, RightFI.CurrentPresetIndex) && UpDownBinauralAdjustmentViewModel.RightAdjustment != null)
                {
                    if (_tinnitusFeatures.Right?.FeaturePresets[RightFI.CurrentPresetIndex]?.IsStimulusEnabled() != true)
                    {
                        ((UpDownBinauralAdjustmentViewModel.RightAdjustment.DecrementCommand.BasicCommand as IDisabledExternallyCommand)!).DisabledExternally = true;
                        ((UpDownBinauralAdjustmentViewModel.RightAdjustment.IncrementCommand.BasicCommand as IDisabledExternallyCommand)!).DisabledExternally = true;
                    }
                    else
                    {
                        ((UpDownBinauralAdjustmentViewModel.RightAdjustment.DecrementCommand.BasicCommand as IDisabledExternallyCommand)!).DisabledExternally = false;
                        ((UpDownBinauralAdjustmentViewModel.RightAdjustment.IncrementCommand.BasicCommand as IDisabledExternallyCommand)!).DisabledExternally = false;
                    }
                }

                if (PresetUtils.IsFittingPreset(LeftFI.VirtualHearingAid, LeftFI.CurrentPresetIndex) && UpDownBinauralAdjustmentViewModel.LeftAdjustment != null)
                {
                    if (_tinnitusFeatures.Left?.FeaturePresets[LeftFI.CurrentPresetIndex]?.IsStimulusEnabled() != true)
                    {
                        ((UpDownBinauralAdjustmentViewModel.LeftAdjustment.DecrementCommand.BasicCommand as IDisabledExternallyCommand)!).DisabledExternally = true;
                        ((UpDownBinauralAdjustmentViewModel.LeftAdjustment.IncrementCommand.BasicCommand as IDisabledExternallyCommand)!).DisabledExternally = true;
                    }
                    else
                    {
                        ((UpDownBinauralAdjustmentViewModel.LeftAdjustment.DecrementCommand.BasicCommand as IDisabledExternallyCommand)!).DisabledExternally = false;
                        ((UpDownBinauralAdjustmentViewModel.LeftAdjustment.IncrementCommand.BasicCommand as IDisabledExternallyCommand)!).DisabledExternally = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Update the view of the stimulus bar when the stimulus bands change.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments (containing new value).</param>
        private void Left_TinnitusTablesViewModel_PositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            // Handlers sit on the bands of every preset, so a band from a preset that is not
            // current yields index -1, and DoUpdatesBasedOnStimulusPositionsChanged ignores it.
            var index = GetBarIndexFromAdjustment(sender as IAdjustment<int>, FittingSide.Left);
            DoUpdatesBasedOnStimulusPositionsChanged(FittingSide.Left, index);
        }

        /// <summary>
        /// Update the view of the stimulus bar when the stimulus bands change.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments (containing new value).</param>
        private void Right_TinnitusTablesViewModel_PositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            var index = GetBarIndexFromAdjustment(sender as IAdjustment<int>, FittingSide.Right);
            DoUpdatesBasedOnStimulusPositionsChanged(FittingSide.Right, index);

        }

        /// <summary>
        /// Copies the parent panel's per-side stimulus flags; the setters raise
        /// AreRowButtonsEnabled only when a value actually changes.
        /// </summary>
        private void Environment_EnabledChanged(object sender, EventArgs e)
        {
            LeftSideIsEnabled = ParentViewModel.LeftStimulusEnabled;
            RightSideIsEnabled = ParentViewModel.RightStimulusEnabled;
        }

        /// <summary>
        /// Refresh the up/down enabled state if the environment changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments (containing new value).</param>
        private void Environment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            // An environment change can switch whether the stimulus is active, so the commands'
            // enabled state is re-derived before the full refresh.
            UpdateAdjustmentEnabledBasedOnMemory();
            RefreshEverything();
        }

        /// <summary>
        /// Determine if the dispatch of the method shuold be changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The event argument.</param>
        private void TinnitusStimulusMode_StateChanged(object sender, EventArgs e)
        {
            // Stimulus-mode events may arrive on a worker thread. In that case the call is queued
            // with BeginInvoke and re-enters this method on the UI thread, so the refresh always
            // runs there, after the event has returned.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { TinnitusStimulusMode_StateChanged(sender, e); }));
            }
            else
            {
                RefreshWhenStimulusStateChanges();
            }
        }

        /// <summary>
        /// Fires an event if the memory index provider index changes to refreh the adjustment state and refresh the elements if the memory died.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event args for the selections.</param>
        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            // The channel lists are re-read before the refresh, so that cells and enabled states
            // are rebuilt from the instrument's current channel configuration.
            SetupChannelCollections(SupportedSide);
            RefreshElementsForMemoryChange();
        }

        /// <summary>
        /// Handles refreshes the selection dependent on a selection change event coming from other components.
        /// </summary>
        /// <param name="o">Information about the sender.</param>
        /// <param name="tinnitusSelectionChangedEventArgs">THe event arguments.</param>
        private void TinnitusCuesMediator_SelectedIndexesChanged(object o, TinnitusSelectionChangedEventArgs tinnitusSelectionChangedEventArgs)
        {
            // Only when the mediator reports exactly one selected index is that channel's gog
            // expanded; several selected indexes leave collapsed gogs as they are. The up/down
            // cell lists are recomputed in every case.
            var indexes = TinnitusCuesMediator.Instance.SelectedIndexes?.IndexesWhere(x => x);
            if (indexes != null)
            {
                if (indexes.Count() == 1)
                {
                    foreach (var idx in indexes)
                    {
                        ExpandChannelGroup(idx);
                    }
                }
            }

            RecalcSelectedCellsForUpDownButton();
        }

        /// <summary>
        /// Row flags are always refreshed, but tooltips are only updated when the change was not
        /// hover-only, so moving the mouse over cells does not rebuild them.
        /// </summary>
        private void TinnitusSelectionManager_SelectedChanged()
        {
            FireEventsForRowsSelectedProperties();
            if (!this.TinnitusSelectionManager.HoverSelectionChangesOnlyFlag)
            {
                UpDownBinauralAdjustmentViewModel?.LeftAdjustment?.UpdateTooltips();
                UpDownBinauralAdjustmentViewModel?.RightAdjustment?.UpdateTooltips();
                UpDownBinauralAdjustmentViewModel?.BinauralAdjustment?.UpdateTooltips();
            }
        }

        /// <summary>
        /// Refreshes whenever change is made to stimulus.
        /// </summary>
        private void RefreshWhenStimulusStateChanges()
        {
            UpdateAdjustmentEnabledBasedOnMemory();
            RefreshEverything();
            // Runs after the refresh so that the rebuilt adjustment view model reads the new
            // enabled state of the stimulus.
            RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Full resync: a null property name tells WPF bindings that every property changed; then
        /// the side enabled flags, the stimulus values of all supported sides, and finally the
        /// mediator events, so that listeners, including this class, recompute their selections.
        /// </summary>
        private void RefreshEverything()
        {
            OnPropertyChanged(null);
            UpdateEnabledState();
            UpdateTablesWithModelData(SupportedSide);
            FireTinnitusSelectionChanged();
        }

        /// <summary>
        /// Refesh the elements that need to change when the memory changes.
        /// </summary>
        private void RefreshElementsForMemoryChange()
        {
            UpdateAdjustmentEnabledBasedOnMemory();
            RefreshEverything();
        }

        /// <summary>
        /// Gets the bar index based on the adjustment
        /// </summary>
        /// <param name="adj">The adjustment from the sender.</param>
        /// <param name="side">The side of the tinnitus.</param>
        /// <returns>The index of the bar.</returns>
        private int GetBarIndexFromAdjustment(IAdjustment<int> adj, FittingSide side)
        {
            // Finds the changed band by its position in the current preset's band list; IndexOf
            // returns -1 when the adjustment is not in that list.
            return _tinnitusFeatures[side].FeaturePresets[Instruments[side].CurrentPresetIndex].Bands.ToList().IndexOf(adj);
        }

        /// <summary>
        /// Do updates that need to be done when the feature preset in the tinnitus stimulus changes.
        /// </summary>
        /// <param name="side">The current side.</param>
        /// <param name="index">The index of the bar affected.</param>
        private void DoUpdatesBasedOnStimulusPositionsChanged(FittingSide side, int index)
        {
            // A negative index means the band belongs to another preset or was not found, so
            // nothing in the table changes.
            if (index < 0) return;

            UpdateSpecificBandWithModelData(side, index);
        }

        /// <summary>
        /// Fires events when the selection changes on tinnitus.
        /// </summary>
        private void FireTinnitusSelectionChanged()
        {
            // Hover and selection are both re-announced, with the table as the source, so other
            // views pick up cell changes caused by a refresh.
            TinnitusCuesMediator.Instance.FireHoveredIndexesChanged();
            TinnitusCuesMediator.Instance.FireSelectedIndexesChanged(TinnitusSelectionChangedSource.Table);
        }

        private ITinnitusModelingService GetTinnitusModelingService(FittingSide side)
        {
            // Any side value that includes Left resolves to the left hearing aid; only a purely
            // right side reaches the right one. Returns null if that side has no hearing aid or no
            // modeling service.
            var vha = side.IsSideIncluded(FittingSide.Left) ? LeftFI.VirtualHearingAid : RightFI.VirtualHearingAid;
            return vha?.GetComponent<ITinnitusModelingService>();
        }

        #endregion

        # region IDisposable

        /// <summary>
        /// Detaches the mediator handler, then disposes every cell and group cell that implements
        /// IDisposable, and all channels, channel groups and gogs of both sides. A side that was
        /// never built has null lists, and these are skipped.
        /// </summary>
        public void Dispose()
        {
            TinnitusCuesMediator.Instance.SelectedIndexesChanged -= TinnitusCuesMediator_SelectedIndexesChanged;
            List<InputLevel>[] allInputLevels = new List<InputLevel>[] { LeftInputLevels, RightInputLevels };
            foreach (var inputLevelList in allInputLevels)
            {
                if (inputLevelList != null)
                {
                    foreach (var inputLevel in inputLevelList)
                    {
                        foreach (var freqAndValue in inputLevel.Cells)
                        {
                            if (freqAndValue is IDisposable)
                            {
                                ((IDisposable)freqAndValue).Dispose();
                            }
                        }
                        foreach (var groupCell in inputLevel.GroupCells)
                        {
                            if (groupCell is IDisposable)
                            {
                                ((IDisposable)groupCell).Dispose();
                            }
                        }
                    }
                }
            }

            List<Channel>[] allChanels = new List<Channel>[] { LeftChannels, RightChannels };
            foreach (var channelList in allChanels)
            {
                if (channelList != null)
                {
                    foreach (var channel in channelList)
                    {
                        channel.Dispose();
                    }
                }
            }

            List<ChannelGroup>[] allChannelGroups = new List<ChannelGroup>[] { LeftChannelGroups, RightChannelGroups };
            foreach (var channelGroupList in allChannelGroups)
            {
                if (channelGroupList != null)
                {
                    foreach (var channelGroup in channelGroupList)
                    {
                        channelGroup.Dispose();
                    }
                }
            }

            List<Gog>[] allGogs = new List<Gog>[] { LeftGogs, RightGogs };
            foreach (var gogList in allGogs)
            {
                if (gogList != null)
                {
                    foreach (var gog in gogList)
                    {
                        gog.Dispose();
                    }
                }
            }
        }
        # endregion IDisposable

        #region Local Variables
        /// <summary>
        /// Product channels per side, cached by SetupChannelCollections. Cell and channel positions
        /// index into these lists, so their order sets the column order of the tables.
        /// </summary>
        private IReadOnlyList<IProductChannel> _leftTinnitusChannels;
        private IReadOnlyList<IProductChannel> _rightTinnitusChannels;
        private bool _leftSideIsEnabled;
        private bool _rightSideIsEnabled;
        /// <summary>
        /// Left and right tinnitus features; an entry is null when that side has no feature.
        /// </summary>
        private IPair<ITinnitusFeature> _tinnitusFeatures;
        /// <summary>
        /// The element where the last plain (unmodified) press began; shift-clicks select the range
        /// between it and the clicked element.
        /// </summary>
        private FrameworkElement _shiftAnchor;
        /// <summary>
        /// Hard-selected group cells and single cells of each side, republished by
        /// RecalcSelectedCellsForUpDownButton for the up/down button.
        /// </summary>
        private IEnumerable<Object> _rightSelectedCellsForUpDownButton;
        private IEnumerable<Object> _leftSelectedCellsForUpDownButton;
        /// <summary>
        /// One collapsed flag per gog, applied to the gogs at the same index on both sides; true
        /// means collapsed.
        /// </summary>
        internal List<bool> GogsCollapsed;
        /// <summary>
        /// Row selection flags cached by FireEventsForRowsSelectedProperties and exposed through
        /// read-only properties.
        /// </summary>
        private bool _allGainCellsSelected;
        private bool _allGainCellsSelectedHoverOnly;
        private bool _allSoftCellsSelected;
        private bool _allSoftCellsSelectedHoverOnly;
        private bool _atLeastOneSoftCellSelected;

        #endregion Local Variables


        #region Public N-Gog Properties

        /// <summary>
        /// Gets the ParentViewModel
        /// </summary>
        public TinnitusFineTuningPanelViewModel ParentViewModel { get; private set; }

        /// <summary>
        /// Gets the table selection manager
        /// </summary>
        public TinnitusSelectionManager TinnitusSelectionManager { get; private set; }

        #endregion

        #region User Controls Bindings

        #region AdjustmentViewModels

        /// <summary>
        /// Gets the UpDownBinauralAdjustmentViewModel used to bind to the UpDownBinauralAdjustmentControl's UpDownBinauralAdjustmentViewModelProperty
        /// </summary>
        public UpDownBinauralAdjustmentViewModel UpDownBinauralAdjustmentViewModel { get; private set; }

        #endregion AdjustmentViewModels

        #endregion User Controls Bindings

        #region Public Members
        /// <summary>
        /// SetProperty returns true only on a real change, so AreRowButtonsEnabled is raised only
        /// then. When a side becomes enabled, the selected-cell lists are recomputed, since they
        /// may have changed while it was off.
        /// </summary>
        public bool LeftSideIsEnabled
        {
            get { return _leftSideIsEnabled; }
            set
            {
                if (SetProperty(ref _leftSideIsEnabled, value))
                {
                    RaisePropertyChanged("AreRowButtonsEnabled");
                    if (value == true)
                    {
                        RecalcSelectedCellsForUpDownButton();
                    }
                }
            }
        }

        public bool RightSideIsEnabled
        {
            get { return _rightSideIsEnabled; }
            set
            {
                if (SetProperty(ref _rightSideIsEnabled, value))
                {
                    RaisePropertyChanged("AreRowButtonsEnabled");
                    if (value == true)
                    {
                        RecalcSelectedCellsForUpDownButton();
                    }
                }
            }
        }

        /// <summary>
        /// Row buttons stay usable while either side's stimulus is enabled.
        /// </summary>
        public bool AreRowButtonsEnabled => RightSideIsEnabled || LeftSideIsEnabled;

        /// <summary>
        /// Updates the tables with model data. This should be done internally.
        /// </summary>
        /// <param name="side">The side of the tables to update.</param>
        public void UpdateTablesWithModelData(FittingSide side)
        {
            // For each side with a modeling service, every single cell is set to the modeled
            // stimulus level for the instrument's current preset, with the cell's position used as
            // the band index. The index advances for every cell, so the positions stay aligned
            // even past cells of another type.
            foreach (var s in side.GetSingleDormerex2SideIterator())
            {
                List<InputLevel> inputLevelList = (s == Side.Left) ? LeftInputLevels : RightInputLevels;
                var fi = GetInstrument(s);
                var tms = GetTinnitusModelingService(s.ToFittingSide());

                if (tms != null)
                {
                    foreach (InputLevel inputLevel in inputLevelList)
                    {
                        int index = 0;
                        foreach (var freqAndValue in inputLevel.Cells)
                        {
                            var scVM = freqAndValue as SingleCellViewModel;
                            if (scVM != null)
                            {
                                scVM.Value = tms.GetStimulusLevel(fi.CurrentPresetIndex, index, CouplerMode.Ear);
                            }
                            index++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates just one band's cell on each matching side. Used when a single band changes,
        /// instead of reloading the whole table.
        /// </summary>
        public void UpdateSpecificBandWithModelData(FittingSide side, int bandIndex)
        {
            foreach (var s in side.GetSingleDormerex2SideIterator())
            {
                List<InputLevel> inputLevelList = (s == Side.Left) ? LeftInputLevels : RightInputLevels;
                var fi = GetInstrument(s);
                var tms = GetTinnitusModelingService(s.ToFittingSide());

                if (tms != null && inputLevelList != null)
                {
                    foreach (InputLevel inputLevel in inputLevelList)
                    {
                        // The cast holds because CreateInputLevels stores a
                        // List<SingleCellViewModel> as Cells; bandIndex must be below the number
                        // of cells.
                        SingleCellViewModel stimulusBand = ((List<SingleCellViewModel>)inputLevel.Cells)[bandIndex];
                        if (stimulusBand != null)
                            stimulusBand.Value = tms.GetStimulusLevel(fi.CurrentPresetIndex, bandIndex, CouplerMode.Ear);
                    }
                }
            }
        }

        /// <summary>
        /// Pulls the stimulus-enabled flags from the parent panel, then recomputes the row
        /// selection flags, since they feed the row button states.
        /// </summary>
        internal void UpdateEnabledState()
        {
            LeftSideIsEnabled = ParentViewModel.LeftStimulusEnabled;
            RightSideIsEnabled = ParentViewModel.RightStimulusEnabled;

            FireEventsForRowsSelectedProperties();
        }

        #endregion

        #region ILassoGroupMonitor Members

        /// <summary>
        /// A Shift press without Ctrl extends from the anchor, and a Ctrl press without Shift
        /// toggles the element; both return false. Shift together with Ctrl takes the first branch
        /// and changes nothing. Only a plain press records the anchor and returns true.
        /// </summary>
        public bool OnBeginLasso(FrameworkElement startElem, bool Shift, bool Ctrl)
        {
            if (Shift)
            {
                if (Ctrl == false)
                {
                    OnShiftClickElement(startElem);
                    RecalcSelectedCellsForUpDownButton();
                }

                return false;
            }
            else if (Ctrl)
            {
                if (Shift == false)
                {
                    OnControlClickElement(startElem);
                    RecalcSelectedCellsForUpDownButton();
                }

                return false;
            }

            _shiftAnchor = startElem;
            return true;
        }

        /// <summary>
        /// Replaces the selection with what the lasso covers: a single cell selects itself, a group
        /// cell selects all of its cells, a channel selects all cells in that channel, and a
        /// channel group selects every cell of every channel in it. The up/down lists are
        /// recomputed afterwards.
        /// </summary>
        public void OnLassoedElementsChanged(List<FrameworkElement> elements)
        {
            if (DoSelectedElementsIntersectMultipleInputLevels(elements))
            {
                LassoAllInputLevels(elements);
            }

            else
            {
                // Everything is deselected first, so each lasso update replaces the previous
                // result rather than adding to it. The using block releases the manager's context
                // even if a step throws.
                using (this.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    TinnitusSelectionManager.DeselectAllCells();
                    foreach (FrameworkElement fe in elements)
                    {
                        if (fe.DataContext is SingleCellViewModel)
                        {
                            var scVM = (SingleCellViewModel)fe.DataContext;
                            scVM.CellSelectionInfo.Selected = true;
                        }
                        else if (fe.DataContext is GroupCellViewModel)
                        {
                            var grpCellVM = (GroupCellViewModel)fe.DataContext;
                            grpCellVM.CellGroupSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = true);
                        }
                        else if (fe.DataContext is Channel)
                        {
                            var chanVM = (Channel)fe.DataContext;
                            chanVM.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = true);
                        }
                        else if (fe.DataContext is ChannelGroup)
                        {
                            var channelGroupVM = (ChannelGroup)fe.DataContext;
                            channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(cgsi => cgsi.CellSelectionInfos.ForEach(csi => csi.Selected = true));
                        }
                    }
                }
            }

            RecalcSelectedCellsForUpDownButton();
        }

        private bool DoSelectedElementsIntersectMultipleInputLevels(List<FrameworkElement> elements)
        {
            return false;
        }

        /// <summary>
        /// Widens each lassoed single cell or group cell to the whole channel or channels behind
        /// it, after clearing the previous selection.
        /// </summary>
        private void LassoAllInputLevels(List<FrameworkElement> elements)
        {
            using (this.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                TinnitusSelectionManager.DeselectAllCells();
                foreach (FrameworkElement fe in elements)
                {
                    if (fe.DataContext is SingleCellViewModel)
                    {
                        var scVM = (SingleCellViewModel)fe.DataContext;
                        var chanVM = GetChannelFromCell(scVM);                      
                        chanVM.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = true);
                    }
                    else if (fe.DataContext is GroupCellViewModel)
                    {
                        var grpCellVM = (GroupCellViewModel)fe.DataContext;
                        var chanVMs = GetChannelsFromCellGroup(grpCellVM);
                        foreach (var chanVM in chanVMs)
                        {
                            chanVM.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = true);
                        }
                    }
                }
            }

            RecalcSelectedCellsForUpDownButton();
        }

        /// <summary>
        /// Matches by frequency on the current side's channel list; returns null when no channel
        /// has the cell's frequency.
        /// </summary>
        private Channel GetChannelFromCell(SingleCellViewModel cellVM)
        {
            return (CurrentSide == FittingSide.Left ? LeftChannels : RightChannels).FirstOrDefault(chan => chan.Frequency == cellVM.Frequency);
        }

        /// <summary>
        /// Lazily yields one channel per child cell, in child order; an entry can be null where no
        /// channel matches.
        /// </summary>
        private IEnumerable<Channel> GetChannelsFromCellGroup(GroupCellViewModel grpCellVM)
        {
            foreach (SingleCellViewModel cellVM in grpCellVM.ChildCells)
            {
                yield return GetChannelFromCell(cellVM);
            }
        }

        /// <summary>
        /// For each supported side, collects the group cells and then the single cells of every
        /// input level that are selected but not hover-only. A selected group and its member cells
        /// can both appear, so the list may hold the same column twice.
        /// </summary>
        public void RecalcSelectedCellsForUpDownButton()
        {
            foreach (FittingSide side in SupportedSide.GetSingleSideIterator())
            {
                var arSelectedCellsOnMutipleInputLevelsWithDups = new List<object>();
                var selectedGroups = new List<GroupCellViewModel>();
                var inputLevelList = (side == FittingSide.Left) ? LeftInputLevels : RightInputLevels;

                if (inputLevelList != null)
                {
                    foreach (InputLevel inputLevel in inputLevelList)
                    {
                        foreach (IGroupCellViewModel groupCellVM in inputLevel.GroupCells)
                        {
                            if (groupCellVM is GroupCellViewModel)
                            {
                                GroupCellViewModel grpVM = (GroupCellViewModel)groupCellVM;
                                if (grpVM.Selected && grpVM.HoverSelectedOnly == false)
                                {
                                    arSelectedCellsOnMutipleInputLevelsWithDups.Add(groupCellVM);
                             
                                    selectedGroups.Add(grpVM);
                                }
                            }
                        }

                        foreach (IFrequencyAndValue cellVM in inputLevel.Cells)
                        {
                            if (cellVM is SingleCellViewModel)
                            {
                                SingleCellViewModel scVM = (SingleCellViewModel)cellVM;
                                if (scVM.Selected && scVM.HoverSelectedOnly == false)
                                {
                                    arSelectedCellsOnMutipleInputLevelsWithDups.Add(cellVM);
                                }
                            }
                        }
                    }
                }

                // A new list is assigned on each call, so the property setter sees a new reference
                // every time.
                if (side == FittingSide.Right)
                    RightSelectedCellsForUpDownButton = arSelectedCellsOnMutipleInputLevelsWithDups;
                else
                    LeftSelectedCellsForUpDownButton = arSelectedCellsOnMutipleInputLevelsWithDups;
            }
        }

        /// <summary>
        /// Re-raises both lists whether or not the lasso was aborted, so bindings read the lists
        /// that the lasso callbacks last computed.
        /// </summary>
        public void OnEndLasso(bool abort)
        {
            RaisePropertyChanged("RightSelectedCellsForUpDownButton");
            RaisePropertyChanged("LeftSelectedCellsForUpDownButton");
            return;
        }

        public IEnumerable<Object> RightSelectedCellsForUpDownButton
        {
            get => _rightSelectedCellsForUpDownButton;
            set => SetProperty(ref _rightSelectedCellsForUpDownButton, value);
        }

        public IEnumerable<Object> LeftSelectedCellsForUpDownButton
        {
            get => _leftSelectedCellsForUpDownButton;
            set => SetProperty(ref _leftSelectedCellsForUpDownButton, value);
        }

        /// <summary>
        /// With an existing selection, the element's cells are toggled: a single cell flips its own
        /// hard-selected state, while a group, channel or channel group sets all its cells to the
        /// opposite of the container's state before the click. With no current selection, the
        /// element's cells are simply selected.
        /// </summary>
        private void OnControlClickElement(FrameworkElement elem)
        {
            object cil;
            if (TinnitusSelectionManager.GetCurrentSelectionCIL(out cil))
            {
                object dataContext = elem.DataContext;
                if (dataContext is SingleCellViewModel)
                {
                    var scVM = (SingleCellViewModel)dataContext;
                    scVM.CellSelectionInfo.Selected = !scVM.CellSelectionInfo.IsHardSelected();
                }
                else if (dataContext is GroupCellViewModel)
                {
                    var grpCellVM = (GroupCellViewModel)dataContext;
                    bool selectedBefore = grpCellVM.CellGroupSelectionInfo.IsHardSelected();
                    grpCellVM.CellGroupSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = !selectedBefore);
                }
                else if (dataContext is Channel)
                {
                    var chanVM = (Channel)dataContext;
                    bool selectedBefore = chanVM.ChannelSelectionInfo.IsHardSelected();
                    chanVM.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = !selectedBefore);
                }
                else if (dataContext is ChannelGroup)
                {
                    var channelGroupVM = (ChannelGroup)dataContext;
                    bool selectedBefore = channelGroupVM.ChannelGroupSelectionInfo.IsHardSelected();
                    channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(cgsi => cgsi.CellSelectionInfos.ForEach(csi => csi.Selected = !selectedBefore));
                }
            }
            else
            {
                object dataContext = elem.DataContext;
                if (dataContext is SingleCellViewModel)
                {
                    var scVM = (SingleCellViewModel)dataContext;
                    scVM.CellSelectionInfo.Selected = true;
                }
                else if (dataContext is GroupCellViewModel)
                {
                    var grpCellVM = (GroupCellViewModel)dataContext;
                    grpCellVM.CellGroupSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = true);
                }
                else if (dataContext is Channel)
                {
                    var chanVM = (Channel)dataContext;
                    chanVM.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = true);
                }
                else if (dataContext is ChannelGroup)
                {
                    var channelGroupVM = (ChannelGroup)dataContext;
                    channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(cgsi => cgsi.CellSelectionInfos.ForEach(csi => csi.Selected = true));
                }
            }
        }

        /// <summary>
        /// Needs both an anchor and an existing selection; otherwise the shift-click is ignored.
        /// The anchor is only set by plain presses, so successive shift-clicks all extend from the
        /// same start, and clicking the anchor itself does nothing.
        /// </summary>
        private void OnShiftClickElement(FrameworkElement elem)
        {
            object anchorCIL;
            if (_shiftAnchor != null && TinnitusSelectionManager.GetCurrentSelectionCIL(out anchorCIL))
            {
                if (elem == _shiftAnchor)
                {
                    return;
                }

                SelectBetweenElements(elem, _shiftAnchor);
            }
        }

        /// <summary>
        /// Orders a two-element array by frequency: cells use their center frequency, group cells
        /// their first cell, channels their own frequency, channel groups their first channel. An
        /// element of any other type keeps frequency 0 and so sorts first. Example: 4000 and 500
        /// are swapped to 500, 4000.
        /// </summary>
        private void NormalizeElementsLeftToRight(FrameworkElement[] elems)
        {
            int[] freqs = new int[2];

            // first, log all the freqs to array if found
            for (int i = 0; i < elems.GetLength(0); ++i)
            {
                var dataContext = elems[i].DataContext;
                if (dataContext is SingleCellViewModel)
                {
                    var scVM = (SingleCellViewModel)dataContext;
                    freqs[i] = scVM.CellSelectionInfo.CenterFrequency;
                }
                else if (dataContext is GroupCellViewModel)
                {
                    var grpCellVM = (GroupCellViewModel)dataContext;
                    freqs[i] = grpCellVM.CellGroupSelectionInfo.CellSelectionInfos[0].CenterFrequency;
                }
                else if (dataContext is Channel)
                {
                    var chanVM = (Channel)dataContext;
                    freqs[i] = chanVM.ChannelSelectionInfo.Frequency;
                }
                else if (dataContext is ChannelGroup)
                {
                    var channelGroupVM = (ChannelGroup)dataContext;
                    freqs[i] = channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos[0].Frequency;
                }
            }

            // second, swap elements' positions
            if (freqs[0] > freqs[1])
            {
                var replacer = elems[0];
                elems[0] = elems[1];
                elems[1] = replacer;
            }
        }

        /// <summary>
        /// Resolves both ends to selection infos and selects everything between them. After
        /// ordering, a group on the low end contributes its first member and a group on the high
        /// end its last, so whole groups fall inside the range. Both ends must be cell-level or
        /// both channel-level; a mix returns without selecting.
        /// </summary>
        private void SelectBetweenElements(FrameworkElement elem1, FrameworkElement elem2)
        {
            object[] cil = new object[2];               // CIL = cell selection info list
            FrameworkElement[] elems = { elem1, elem2 };

            NormalizeElementsLeftToRight(elems);        // both elems are either channels (left to right) or cells...

            bool mark_for_channel_selection = false;    // if both are channels, we need a flag to fire the select on between channels. 

            // Gather all CIL data
            for (int i = 0; i < elems.GetLength(0); ++i)
            {
                var dataContext = elems[i].DataContext;
                if (dataContext is SingleCellViewModel)
                {
                    // A cell end after a channel end is a mixed pair, so the method stops.
                    if (mark_for_channel_selection) return;
                    var scVM = (SingleCellViewModel)dataContext;
                    cil[i] = scVM.CellSelectionInfo;
                }
                else if (dataContext is GroupCellViewModel)
                {
                    if (mark_for_channel_selection) return;
                    var grpCellVM = (GroupCellViewModel)dataContext;
                    cil[i] = (i == 0) ? grpCellVM.CellGroupSelectionInfo.CellSelectionInfos[0] : grpCellVM.CellGroupSelectionInfo.CellSelectionInfos[grpCellVM.CellGroupSelectionInfo.CellSelectionInfos.Count - 1];
                }
                else if (dataContext is Channel)
                {
                    // A channel end after a cell end is also a mixed pair, so the method stops.
                    if (i > 0 && !mark_for_channel_selection) return;
                    var chanVM = (Channel)dataContext;
                    cil[i] = chanVM.ChannelSelectionInfo;
                    mark_for_channel_selection = true;
                }
                else if (dataContext is ChannelGroup)
                {
                    if (i > 0 && !mark_for_channel_selection) return;
                    var channelGroupVM = (ChannelGroup)dataContext;
                    cil[i] = (i == 0) ? channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos[0] : channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos[channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos.Count - 1];
                    mark_for_channel_selection = true;
                }
            }

            // Actually select between the inputs.
            if (mark_for_channel_selection)
            {
                TinnitusSelectionManager.SelectAllBetweenChannels((ChannelSelectionInfo)cil[0], (ChannelSelectionInfo)cil[1]);
            }
            else
            {
                TinnitusSelectionManager.SelectAllBetweenCells((CellSelectionInfo)cil[0], (CellSelectionInfo)cil[1]);
            }
        }

        #endregion

        #region Channel grouping
        /// <summary>
        /// Splits a band count into channel groups whose sizes add up to the count, e.g. 8 gives
        /// 4+2+2 and 16 gives 3+3+10. Any unlisted count throws ArgumentException with that count.
        /// </summary>
        internal static List<int> GetChannelsPerGroup(int bands)
        {
            switch (bands)
            {
                case 4:
                    return new List<int>() { 2, 2 };

                case 6:
                    return new List<int>() { 3, 3 };

                case 8:
                    return new List<int>() { 4, 2, 2 };

                case 12:
                    return new List<int>() { 4, 4, 4 };

                case 13:
                    return new List<int>() { 3, 3, 7 };

                case 16:
                    return new List<int>() { 3, 3, 10 };

                default:
                    throw new ArgumentException("The channel group is unknown for a band count of " + bands);
            }
        }

        /// <summary>
        /// Number of channel groups in each gog: two gogs for 4 or 6 channels, three for 8 to 16,
        /// each holding a single group. For every count that GetChannelsPerGroup accepts, this
        /// gives as many gogs as there are groups. Other counts throw.
        /// </summary>
        internal static List<int> GetGroupsPerGOG(int qtyChannels)
        {
            switch (qtyChannels)
            {
                case 4:
                case 6:
                    return new List<int>() { 1, 1 };

                case 8:
                case 10:
                case 12:
                case 13:
                case 16:
                    return new List<int>() { 1, 1, 1 };

                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Gog header labels, translated: Low and High for two gogs, or Low, Mid and High for
        /// three, matching the entry counts of GetGroupsPerGOG. Other counts throw.
        /// </summary>
        internal static List<string> GetGogLabels(int qtyChannels)
        {
            switch (qtyChannels)
            {
                case 4:
                case 6:
                    {
                        return new List<string>() { UITranslator.GetString(ProFitStringKeys.Low) /*Low*/, UITranslator.GetString(ProFitStringKeys.High) /*High*/ };
                    }

                case 8:
                case 10:
                case 12:
                case 13:
                case 16:
                    {
                        return new List<string>() { UITranslator.GetString(ProFitStringKeys.Low) /*Low*/, UITranslator.GetString(ProFitStringKeys.Mid) /*Mid*/, UITranslator.GetString(ProFitStringKeys.High) /*High*/ };
                    }

                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Expands only the gog that holds the given channel, and only if it is collapsed. Already
        /// expanded gogs cause no refresh or property change.
        /// </summary>
        private void ExpandChannelGroup(int idxChannel)
        {
            int iGogIndex = GetGogIndexFromChannelIndex(idxChannel);
            if (GogsCollapsed[iGogIndex] == true)
            {
                // normal dual changes.. first, deal with your own data structure
                GogsCollapsed[iGogIndex] = false;

                // This will affect all the UI elements "on" the main thread, which in this case is our thread.
                UpdateChannelGroupsCollapsedState();
                RaisePropertyChanged("AllGroupsCollapsed");
            }
        }

        /// <summary>
        /// Command to expand or collapse all of the gogs.
        /// </summary>
        public DelegateCommand ExpandCollapseAllCommand => new(obj =>
                                                                   {
                                                                       var target = AllGroupsCollapsed;
                                                                       for (int i = 0; i < GogsCollapsed.Count; i++)
                                                                       {
                                                                           GogsCollapsed[i] = !target;
                                                                       }

                                                                       UpdateChannelGroupsCollapsedState();
                                                                       RaisePropertyChanged("AllGroupsCollapsed");
                                                                   });

        /// <summary>
        /// Determines if all of the gogs are collapsed.
        /// </summary>
        public bool AllGroupsCollapsed
        {
            get
            {
                // All returns true for an empty list, so with no gogs the view reports everything
                // collapsed.
                return GogsCollapsed.All(b => b);
            }
        }

        internal void FireAllGroupsCollapsedEvent()
        {
            RaisePropertyChanged("AllGroupsCollapsed");
        }

        /// <summary>
        /// First finds the group whose running column total passes the channel index, then the gog
        /// whose running group total passes that group index. Example: columns {4, 2, 2}, groups
        /// per gog {1, 1, 1}, channel 5: column totals 4 then 6 place it in group 1, group totals 1
        /// then 2 place that in gog 1. Indexes past the last column throw.
        /// </summary>
        private int GetGogIndexFromChannelIndex(int idxChannel)
        {
            int count = 0;
            for (int icolsPerGroup = 0; icolsPerGroup < TinnitusSelectionManager.ColumnsPerGroup.Count; icolsPerGroup++)
            {
                count += TinnitusSelectionManager.ColumnsPerGroup[icolsPerGroup];

                if (idxChannel < count)
                {
                    int count2 = 0;
                    for (int igroupsPerGog = 0; igroupsPerGog < TinnitusSelectionManager.GroupsPerGog.Count; igroupsPerGog++)
                    {
                        count2 += TinnitusSelectionManager.GroupsPerGog[igroupsPerGog];
                        
                        if (icolsPerGroup < count2)
                        {
                            return igroupsPerGog;
                        }
                    }
                    break;
                }

                
            }

            throw new Exception();
        }
        #endregion
        #region N-Gog PROPERTY BINDINGS
        /// <summary>
        /// Gets or sets the collection of the left input levels
        /// </summary>
        public List<InputLevel> LeftInputLevels { get; set; }

        /// <summary>
        /// Gets or sets the collection of the right input levels
        /// </summary>
        public List<InputLevel> RightInputLevels { get; set; }

        /// <summary>
        /// This function will create all of the input levels. (The input levels are all of the controls and only one is displayed at a time)
        /// Each input level has a collection of Single Cells and Group of cells.
        /// 
        /// LeftInputLevels === UI Level 0 == Logic Level 0 == All of the cells on row 0.
        /// LeftInputLevels === UI Level 1 == Logic Level 1 == All of the cells on row 1.
        /// etc..
        /// </summary>
        /// <param name="selMgr">The selection manager holds the selection states of all channels.</param>
        private void CreateInputLevels(TinnitusSelectionManager selMgr)
        {
            LeftInputLevels = null;
            RightInputLevels = null;

            foreach (FittingSide side in SupportedSide.GetSingleSideIterator())
            {
                IFittingInstrument fi = null;
                List<InputLevel> inputLevels = null;
                if (side == FittingSide.Left)
                {
                    fi = LeftFI;
                    LeftInputLevels = new List<InputLevel>();
                    inputLevels = LeftInputLevels;
                }
                else
                {
                    fi = RightFI;
                    RightInputLevels = new List<InputLevel>();
                    inputLevels = RightInputLevels;
                }

                List<SingleCellViewModel> cellVMs;
                List<GroupCellViewModel> cellGroups;
                CreateCellsForRow(fi, selMgr, out cellVMs, out cellGroups);
                inputLevels.Add(new InputLevel(cellVMs, cellGroups));
            }
        }

        /// <summary>
        /// Walks the groups, giving each column a cell. Its frequency comes from a running index
        /// across all channels, and its selection info from the group's own list. Example with
        /// groups {4, 2, 2}: the cells of group 1 use channels 4 and 5 with that group's infos 0
        /// and 1. A group cell wrapping each group's cells is added when the manager has that
        /// group.
        /// </summary>
        private void CreateCellsForRow(IFittingInstrument fi, TinnitusSelectionManager selMgr, out List<SingleCellViewModel> allCellVMs, out List<GroupCellViewModel> allCellgroups)
        {
            /* Can be No Bands, WB, or NB  CELLS and GROUPS, where GROUPS are only used when NB */
            allCellVMs = new List<SingleCellViewModel>();
            allCellgroups = new List<GroupCellViewModel>();
            
            List<CellGroupSelectionInfo> cgsil = selMgr.StimulusGroupsSelectionInfoList;
            // Channels are chosen by the instrument's side, so the cached list for that side must
            // already be filled.
            IReadOnlyList<IProductChannel> channels = (fi.Side == Side.Left) ? _leftTinnitusChannels : _rightTinnitusChannels;

            int index = 0;

           
            // Loop through all the cells per groups to process the cells and groups for each row.
            for (int icolsPerGroup = 0; icolsPerGroup < selMgr.ColumnsPerGroup.Count; icolsPerGroup++)
            {
                List<SingleCellViewModel> singleCellVMs = new List<SingleCellViewModel>();

                for (int iChanPerGroup = 0; iChanPerGroup < selMgr.ColumnsPerGroup[icolsPerGroup]; iChanPerGroup++)   // loop through all the cells per group to get the actual number of BANDs (up to 5 per HA), along with their HEADERS (just a freqAsString for now) and the selection infos.
                {
                    TinnitusSingleCellViewModel singleCellVM = new TinnitusSingleCellViewModel(fi.Side.ToFittingSide(), channels[index].DisplayCenterFrequency, cgsil[icolsPerGroup].CellSelectionInfos[iChanPerGroup]);
                    allCellVMs.Add(singleCellVM);   // singular list that just logs all cells in the instance of binsInfo for this memory
                    singleCellVMs.Add(singleCellVM);    // log all the cells for EACH group, which in the Tinnitus case, is the same as EACH channel

                    ++index;
                }

                // after all the cells per group are logged, we can create our 
                if (cgsil.Count > icolsPerGroup)
                {
                    TinnitusGroupCellViewModel groupCellVM = new TinnitusGroupCellViewModel(
                    icolsPerGroup,   // index = actual group number, i.e. which column of the top row is this?  in BTE, this is always zero
                    fi.Side.ToFittingSide(), singleCellVMs, cgsil[icolsPerGroup]);

                    allCellgroups.Add(groupCellVM);
                }

            }

        }
        #endregion N-Gog PROPERTY BINDINGS
        #region MULTI-GOG PROPERTY BINDINGS
        public List<Channel> LeftChannels { get; set; }
        public List<Channel> RightChannels { get; set; }

        /// <summary>
        /// Builds one channel per product channel of each supported side. Both sides take the
        /// selection info at the same index from the manager's single AllChannelSelectionInfos
        /// list.
        /// </summary>
        private void CreateChannels(TinnitusSelectionManager selMgr)
        {
            LeftChannels = null;
            RightChannels = null;
            foreach (FittingSide side in SupportedSide.GetSingleSideIterator())
            {
                IFittingInstrument fi = null;
                List<Channel> channels = null;
                IReadOnlyList<IProductChannel> productChannels;

                if (side == FittingSide.Left)
                {
                    fi = LeftFI;
                    LeftChannels = new List<Channel>();
                    channels = LeftChannels;
                    productChannels = _leftTinnitusChannels;
                }
                else
                {
                    fi = RightFI;
                    RightChannels = new List<Channel>();
                    channels = RightChannels;
                    productChannels = _rightTinnitusChannels;
                }

                for (int iChannel = 0; iChannel < productChannels.Count; iChannel++)
                {
                    // Determine the frequency
                    int freq = productChannels[iChannel].DisplayCenterFrequency;
                    string freqText = freq.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    string freqKoverride = "";

                    // Frequencies of 1000 and up are shown in thousands, rounded to one decimal in
                    // the current culture, with a K suffix: 1500 becomes 1.5 K, and a midpoint
                    // rounds to even, so 1250 becomes 1.2. Below 1000 the plain number is shown
                    // with no suffix.
                    if (freq >= 1000)
                    {
                        double freqInK = Math.Round((((double)freq) / 1000.0), 1);
                        freqText = freqInK.ToString(System.Globalization.CultureInfo.CurrentCulture);
                        freqKoverride = "K";
                    }

                    // Create the channel
                    Channel c = new Channel(fi.Side.ToFittingSide(),
                                            freq,
                                            selMgr.AllChannelSelectionInfos[iChannel])
                                            {
                                                HeaderLabel = freqText,
                                                HeaderLabelSuffix = freqKoverride,
                                                AlwaysShowK = ((freq % 1000) == 0)
                                            };

                    //Add channel to list
                    channels.Add(c);
                }
            }
        }

        public List<ChannelGroup> LeftChannelGroups { get; set; }
        public List<ChannelGroup> RightChannelGroups { get; set; }

        public List<Gog> LeftGogs { get; set; }
        public List<Gog> RightGogs { get; set; }

        /// <summary>
        /// One channel group per group selection info. Each group spans ColumnCount consecutive
        /// channels, starting where the previous group ended, and takes its min and max labels from
        /// its first and last channel. Example with {4, 2, 2}: channels 0–3, 4–5 and 6–7. Channels
        /// must exist first.
        /// </summary>
        private void CreateChannelGroups(TinnitusSelectionManager selMgr)
        {
            LeftChannelGroups = null;
            RightChannelGroups = null;
            foreach (FittingSide side in SupportedSide.GetSingleSideIterator())
            {
                IFittingInstrument fi = null;
                List<ChannelGroup> channelGroups = null;
                List<Channel> channels = null;

                if (side == FittingSide.Left)
                {
                    fi = LeftFI;
                    LeftChannelGroups = new List<ChannelGroup>();
                    channelGroups = LeftChannelGroups;
                    channels = LeftChannels;
                }
                else
                {
                    fi = RightFI;
                    RightChannelGroups = new List<ChannelGroup>();
                    channelGroups = RightChannelGroups;
                    channels = RightChannels;
                }

                List<int> channelsPerGroup = selMgr.ColumnsPerGroup;

                int channelIndex = 0;
                int groupIndex = 0;
                var productChannelsForCorrectSide = side == FittingSide.Left ? _leftTinnitusChannels : _rightTinnitusChannels;
                foreach (var groupSelectionInfo in selMgr.AllGroupSelectionInfos)
                {
                    // The raw frequencies are kept only to decide the K suffix and the
                    // whole-thousand flag for each end; the label text itself comes from the
                    // channels.
                    double freqMin = productChannelsForCorrectSide[channelIndex].DisplayCenterFrequency;
                    double freqMax = productChannelsForCorrectSide[channelIndex + channelsPerGroup[groupIndex] - 1].DisplayCenterFrequency;
                    ChannelGroup group = new ChannelGroup(
                        fi.Side.ToFittingSide(),
                        groupIndex,
                        groupSelectionInfo)
                        {
                            ColumnCount = channelsPerGroup[groupIndex],
                            HeaderLabelMin = channels[channelIndex].HeaderLabel,
                            HeaderLabelSuffixMin = freqMin >= 1000 ? "K" : "",
                            AlwaysShowKMin = freqMin % 1000 == 0,
                            HeaderLabelMax = channels[channelIndex + channelsPerGroup[groupIndex] - 1].HeaderLabel,
                            HeaderLabelSuffixMax = freqMax >= 1000 ? "K" : "",
                            AlwaysShowKMax = (freqMax % 1000) == 0,                        
                            Index = groupIndex
                        };

                    channelGroups.Add(group);

                    channelIndex += group.ColumnCount;
                    groupIndex++;
                }
            }
        }

        /// <summary>
        /// One gog per gog selection info. Each gog takes GroupCount consecutive channel groups of
        /// its side and becomes their ParentGog, so the group counts must add up to the number of
        /// channel groups.
        /// </summary>
        private void CreateGogs(TinnitusSelectionManager selMgr)
        {
            LeftGogs = null;
            RightGogs = null;
            foreach (FittingSide side in SupportedSide.GetSingleSideIterator())
            {
                IFittingInstrument fi = null;
                List<Gog> Gogs = null;
                List<ChannelGroup> channelGroups = null;

                if (side == FittingSide.Left)
                {
                    fi = LeftFI;
                    LeftGogs = Gogs = new List<Gog>();
                    channelGroups = LeftChannelGroups;
                }
                else
                {
                    fi = RightFI;
                    RightGogs = Gogs = new List<Gog>();
                    channelGroups = RightChannelGroups;
                }

                int gogIndex = 0;
                int groupIndex = 0;
                foreach (var gogSelectionInfo in selMgr.AllGogSelectionInfos)
                {
                    Gog gog = new Gog(side, gogIndex, gogSelectionInfo)
                    {
                        GroupCount = selMgr.GroupsPerGog[gogIndex],
                        HeaderLabel = selMgr.GogHeaders[gogIndex]
                    };
                    Gogs.Add(gog);

                    for (int g = 0; g < gog.GroupCount; ++g)
                    {
                        ChannelGroup channelGroup = channelGroups[groupIndex];
                        channelGroup.ParentGog = gog;
                        gog.ChannelGroups.Add(channelGroup);
                        ++groupIndex;
                    }
                    ++gogIndex;
                }
            }
        }

        /// <summary>
        /// Must touch gog objects on the UI thread, so calls from other threads are run there
        /// synchronously with Invoke and then return. Each flag is applied to the gog at that index
        /// on both sides, and each collapsed gog has its partial selections cleared.
        /// </summary>
        internal void UpdateChannelGroupsCollapsedState()
        {
            if (!(Application.Current.Dispatcher.CheckAccess()))
            {
                Application.Current.Dispatcher.Invoke(() => UpdateChannelGroupsCollapsedState());
                return;
            }

            for (int iGog = 0; iGog < GogsCollapsed.Count; iGog++)
            {
                bool bCollapsed = GogsCollapsed[iGog];
                if (LeftGogs != null)
                    LeftGogs[iGog].Collapsed = bCollapsed;
                if (RightGogs != null)
                    RightGogs[iGog].Collapsed = bCollapsed;

                if (bCollapsed == true)
                {
                    ClearSelectedCellsInCollapsedGog(iGog);
                }
            }

            RecalcSelectedCellsForUpDownButton();
        }

        /// <summary>
        /// For each group in the gog: if some but not all cells are selected, all are deselected; a
        /// group that is fully selected or fully unselected is left alone. Example: 2 of 4 selected
        /// clears all 4, while 4 of 4 stays selected.
        /// </summary>
        private void ClearSelectedCellsInCollapsedGog(int idxGog)
        {
            foreach (GroupSelectionInfo gsi in this.TinnitusSelectionManager.AllGogSelectionInfos[idxGog].GroupSelectionInfos)
            {
                List<CellSelectionInfo> allBinCSIs = this.TinnitusSelectionManager.GetAllCellSelectionInfosForGroup(this.TinnitusSelectionManager.StimulusGroupsSelectionInfoList, gsi.Index);
                
                if (!allBinCSIs.All(c => c.Selected))
                {
                    if ((allBinCSIs.Find(c => c.Selected) != null))
                    {
                        allBinCSIs.ForEach(c => c.Selected = false);
                    }
                }
            }
        }

        /// <summary>
        /// A new command is built on each read. A parameter that is not an int toggles gog 0. The
        /// tracked collapsed value is read before UpdateChannelGroupsCollapsedState copies the new
        /// flag onto the gogs, so it carries the gog's value from before this click.
        /// </summary>
        public DelegateCommand GogHeaderClickCommand
        {
            get
            {
                return new DelegateCommand(obj =>
                {
                    int idx = 0;
                    if (obj is int)
                    {
                        idx = (int)obj;
                    }

                    // normal dual changes.. first, deal with your own data structure
                    GogsCollapsed[idx] = !GogsCollapsed[idx];

                    // The left gogs are used when they exist, otherwise the right ones; both carry
                    // the same flags.
                    var gog = (LeftGogs != null) ? LeftGogs[idx] : RightGogs[idx];
                    DataTracking.TrackData.TrackFineTuningExpanderClicked(idx, gog.Collapsed, false);
                    // This will affect all the UI elements "on" the main thread, which in this case is our thread.
                    UpdateChannelGroupsCollapsedState();
                    FireAllGroupsCollapsedEvent();
                });
            }
        }

        #endregion MULTI-GOG PROPERTY BINDINGS
        #region ROW BUTTON BINDINGS

        #region shared code
        /// <summary>
        /// Clears hover-only selections, then sets the hover state on every cell the manager
        /// returns for a null identifier. All of this happens inside one suppression context.
        /// </summary>
        public void HoverSelectAllCellsOnRow(bool select)
        {
            using (this.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                TinnitusSelectionManager.DeselectAllCells_HoverOnly();

                foreach (CellSelectionInfo csinfo in TinnitusSelectionManager.GetCellSelectionInfosByIdentifier(null))
                {
                    csinfo.HoverSelected = select;
                }
            }
        }

        /// <summary>
        /// Like HoverSelectAllCellsOnRow, but walks the stimulus groups directly and hovers every
        /// cell in each one.
        /// </summary>
        public void HoverSelectAllGainCells(bool select)
        {
            using (this.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                TinnitusSelectionManager.DeselectAllCells_HoverOnly();
                foreach (CellGroupSelectionInfo cgs in TinnitusSelectionManager.StimulusGroupsSelectionInfoList)
                {
                    foreach (CellSelectionInfo csinfo in cgs.CellSelectionInfos)
                    {
                        csinfo.HoverSelected = select;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false at the first unselected cell. If all cells are selected, it returns true,
        /// and the out flag is true when any of them is hover-only. Example: three selected cells,
        /// one hover-only, give true and true. With no groups it returns true and false.
        /// </summary>
        private bool IsWholeRowSelected(out bool hoverSelectedOnly)
        {
            hoverSelectedOnly = false;

            foreach (CellGroupSelectionInfo cgs in TinnitusSelectionManager.StimulusGroupsSelectionInfoList)
            {
                foreach (CellSelectionInfo cs in cgs.CellSelectionInfos)
                {
                    if (cs.Selected == false)
                    {
                        return (false);
                    }
                    else if (cs.IsHoverSelectedOnly())
                    {
                        hoverSelectedOnly = true;
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// True as soon as any stimulus cell is selected, hover or not.
        /// </summary>
        private bool IsAtLeastOneCellOnRowSelected()
        {
            foreach (CellGroupSelectionInfo cgs in TinnitusSelectionManager.StimulusGroupsSelectionInfoList)
            {
                foreach (CellSelectionInfo cs in cgs.CellSelectionInfos)
                {
                    if (cs.Selected == true)
                    {
                        return (true);
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// Gain and soft flags are both derived from the same whole-row check, so they always
        /// agree. All five properties are raised afterwards so that the row buttons update
        /// together.
        /// </summary>
        internal void FireEventsForRowsSelectedProperties()
        {
            _allGainCellsSelected = false;
            _allGainCellsSelectedHoverOnly = false;
            bool tmp = false;
            if (IsWholeRowSelected(out tmp))
            {
                _allSoftCellsSelected = true;
                _allSoftCellsSelectedHoverOnly = tmp;
            }
            else
            {
                _allSoftCellsSelected = false;
                _allSoftCellsSelectedHoverOnly = false;
            }

            _allGainCellsSelected = _allSoftCellsSelected;
            _allGainCellsSelectedHoverOnly = _allGainCellsSelected && _allSoftCellsSelectedHoverOnly;

            _atLeastOneSoftCellSelected = IsAtLeastOneCellOnRowSelected();

            RaisePropertyChanged("AllGainCellsSelected");
            RaisePropertyChanged("AllSoftCellsSelected");
            RaisePropertyChanged("AllGainCellsSelectedHoverOnly");
            RaisePropertyChanged("AllSoftCellsSelectedHoverOnly");
            RaisePropertyChanged("AtLeastOneSoftCellSelected");
        }

        public bool AllGainCellsSelected => _allGainCellsSelected;

        public bool AllGainCellsSelectedHoverOnly => _allGainCellsSelectedHoverOnly;

        public bool AllSoftCellsSelected => _allSoftCellsSelected;

        public bool AllSoftCellsSelectedHoverOnly => _allSoftCellsSelectedHoverOnly;

        /// <summary>
        /// True only for a partial selection: 2 of 8 cells selected gives true, all 8 gives false,
        /// none gives false.
        /// </summary>
        public bool AtLeastOneSoftCellSelected => _atLeastOneSoftCellSelected && !AllSoftCellsSelected;

        /// <summary>
        /// Clears all cells and then applies the manager's row toggle to the stimulus groups,
        /// inside one suppression context. The up/down lists are recomputed after the context ends.
        /// </summary>
        private DelegateCommand CreateInputLevelClickCommand()
        {
            return new DelegateCommand(obj =>
            {
                using (this.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    // This allows us to un-select everything on both rows
                    TinnitusSelectionManager.DeselectAllCells();
                    TinnitusSelectionManager.ToggleSelectAllCellsForRow(this.TinnitusSelectionManager.StimulusGroupsSelectionInfoList);
                }
                RecalcSelectedCellsForUpDownButton();
            });
        }
        #endregion

        #region SOFT INPUT LEVEL ROW BUTTON
        public DelegateCommand ClickSoftInputLevelCommand => CreateInputLevelClickCommand();

        /// <summary>
        /// Fills the translated template with the soft input level of the current side's
        /// instrument. It is computed on each read, so bindings only refresh it when
        /// OnTargetInputLevelsChanged raises the property.
        /// </summary>
        public string SoftButtonTooltip => String.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.Tinnitus_SoftButtonTooltip), Instruments[CurrentSide].ModelAndTargetParameters.SoftInputLevel);

        public void OnTargetInputLevelsChanged()
        {
            RaisePropertyChanged("SoftButtonTooltip");
        }
        #endregion

        #region INPUT LEVEL ROW BUTTONs
        /// <summary>
        /// Built anew on each read: clears all cells, applies the manager's select-all toggle, then
        /// recomputes the up/down lists once the context ends.
        /// </summary>
        public DelegateCommand ClickAllInputLevelsCommand => new(obj =>
                                                                     {
                                                                         using (this.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
                                                                         {
                                                                             // This allows us to un-select everything on both rows
                                                                             TinnitusSelectionManager.DeselectAllCells();
                                                                             TinnitusSelectionManager.ToggleSelectAllCells();
                                                                         }

                                                                         RecalcSelectedCellsForUpDownButton();
                                                                     });
        #endregion
        #endregion
    }
}
