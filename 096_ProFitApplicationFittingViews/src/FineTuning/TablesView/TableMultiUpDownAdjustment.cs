/*
 * Drives several selected fine-tuning table adjustments as one up/down control. The selection
 * manager's SelectedChanged marks the cached selection dirty. The next call to
 * GetSelectedAdjustments rebuilds the list of child gain or max-output adjustments from the
 * hard-selected channels or cells, re-subscribes to their events and refreshes the two name
 * override strings. Setting Position only looks at the direction of the change and nudges each
 * child that still has room by one step. IsMax and IsMin report whether every child is already at
 * its highest or lowest enabled position, and child position changes re-raise those change events.
 */
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.TableView;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    public class TableMultiUpDownAdjustment : IMultiUpDownAdjustment
    {
        private FineTuningSelectionManager _fineTuningSelectionManager;
        private IFittingInstrument _fittingInstrument;
        private readonly MecoModelInputSource _mecoControlsSource;

        private List<IAdjustment<int>> _selectedAdjustments;
        private int _position;
        /// <summary>
        /// Starts dirty so the first query builds the child list; OnSelectionChanged sets it again
        /// whenever the selection changes.
        /// </summary>
        private bool _isSelectionDirty = true;

        public TableMultiUpDownAdjustment(FineTuningSelectionManager fineTuningSelectionManager, IFittingInstrument fittingInstrument, MecoModelInputSource mecoControlsSource)
        {
            _fineTuningSelectionManager = fineTuningSelectionManager;
            _fineTuningSelectionManager.SelectedChanged += OnSelectionChanged;
            _fittingInstrument = fittingInstrument;
            _mecoControlsSource = mecoControlsSource;
        }

        /// <summary>
        /// Child handlers are removed before the selection manager is released.
        /// </summary>
        public void Dispose()
        {
            UnhookAllChildAdjustmentEvents();
            _fineTuningSelectionManager.SelectedChanged -= OnSelectionChanged;
            _fineTuningSelectionManager = null;
            _fittingInstrument = null;
        }

        #region IMultiUpDownAdjustment implementation

        /// <summary>
        /// Reading any of these members may rebuild the child list first, so results always match
        /// the current selection.
        /// </summary>
        public List<int> GetChildAdjustmentHashCodes()
        {
            return GetSelectedAdjustments().Select(x => x.GetHashCode()).ToList();
        }

        /// <summary>
        /// Children without a position map are skipped, so the result can be shorter than the child
        /// list. Example: enabled positions 0, 2 and 4 with the child at 2 gives index 1; a
        /// position that is not enabled gives -1 from IndexOf.
        /// </summary>
        public List<int> GetChildAdjustmentPositionIndices()
        {
            var result = new List<int>();
            foreach (var childAdjustment in GetSelectedAdjustments())
            {
                if (childAdjustment.PositionMap != null)
                {
                    var childPosition = childAdjustment.Position;
                    var positions = childAdjustment.GetEnabledPositions().ToList();
                    result.Add(positions.IndexOf(childPosition));
                }
            }

            return result;
        }

        /// <summary>
        /// An empty selection counts as at maximum. Any exception also reads as true, such as Last
        /// throwing when no position is enabled or a map being null.
        /// </summary>
        public bool IsMax
        {
            get
            {
                try
                {
                    // Called for its side effect of refreshing _selectedAdjustments, which the
                    // loop below reads.
                    GetSelectedAdjustments();
                    if (_selectedAdjustments == null || _selectedAdjustments.Count() == 0)
                    {
                        return true;
                    }

                    foreach (var adjustment in _selectedAdjustments)
                    {
                        // The highest enabled key assumes ToOrderedEnumerable yields positions in
                        // ascending order; a single child below its highest enabled key makes the
                        // whole group not at maximum.
                        var maxItemPos = adjustment.PositionMap.ToOrderedEnumerable().Last(kvPair => kvPair.Value.Enabled).Key;

                        if (adjustment.Position < maxItemPos)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Mirrors IsMax using the lowest enabled key: empty selection or any exception reads as
        /// true, and one child above its minimum makes it false.
        /// </summary>
        public bool IsMin
        {
            get
            {
                try
                {
                    GetSelectedAdjustments();
                    if (_selectedAdjustments == null || !_selectedAdjustments.Any())
                    {
                        return true;
                    }

                    foreach (var adjustment in _selectedAdjustments)
                    {
                        var minItemPos = adjustment.PositionMap.ToOrderedEnumerable().First(kvPair => kvPair.Value.Enabled).Key;

                        if (adjustment.Position > minItemPos)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Undo text, tooltips and the PositionMap stay empty or null for this group object; the
        /// real positions live on the children.
        /// </summary>
        public string UndoText => "";

        public event EventHandler IsMaxChanged;
        public event EventHandler IsMinChanged;
        public event EventHandler Incremented;
        public event EventHandler Decremented;
        public event EventHandler AnyChildPositionItemChanged;

        #endregion

        #region IReadOnlyMultiUpDownAdjustment implementation

        private void FireIsMaxChanged()
        {
            IsMaxChanged?.Invoke(this, EventArgs.Empty);
        }

        private void FireIsMinChanged()
        {
            IsMinChanged?.Invoke(this, EventArgs.Empty);
        }

        private void FireIncremented()
        {
            Incremented?.Invoke(this, EventArgs.Empty);
        }

        private void FireDecremented()
        {
            Decremented?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The child's sender and arguments are forwarded unchanged, so listeners see which child
        /// map changed.
        /// </summary>
        private void OnAnyChildPositionItemChanged(object sender, EventArgs e)
        {
            AnyChildPositionItemChanged?.Invoke(sender, e);
        }

        #endregion

        #region IAdjustment implementation

        /// <summary>
        /// The stored value is only a counter for direction. Example: moving from 3 to 7 raises
        /// each eligible child by exactly one step, not four.
        /// </summary>
        public int Position
        {
            get { return _position; }
            set
            {
                if (value != _position)
                {
                    // The child list is fetched before _position changes, so the step uses the
                    // current selection.
                    var adjustments = GetSelectedAdjustments();
                    var incrementing = value > _position;
                    _position = value;
                    // All child steps run inside one scope from CreateEventTransaction, which is
                    // disposed after the loop.
                    using (_fittingInstrument.CreateEventTransaction())
                    {
                        if (incrementing)
                        {
                            foreach (IAdjustment<int> adjustment in adjustments)
                            {
                                // Children already at their top enabled key are left alone while
                                // the others move, so a mixed selection keeps stepping until all
                                // reach their limit.
                                if (ChildAdjustmentCanIncrement(adjustment))
                                {
                                    adjustment.Position++;
                                }
                            }
                        }
                        else
                        {
                            foreach (IAdjustment<int> adjustment in adjustments)
                            {
                                if (ChildAdjustmentCanDecrement(adjustment))
                                {
                                    adjustment.Position--;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same limit test as IsMax for a single child, but any exception means the child cannot
        /// move rather than reading as at maximum.
        /// </summary>
        private bool ChildAdjustmentCanIncrement(IAdjustment<int> adj)
        {
            try
            {
                var maxItemPos = adj.PositionMap.ToOrderedEnumerable().Last(kvPair => kvPair.Value.Enabled).Key;
                return adj.Position < maxItemPos;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lower-limit counterpart of ChildAdjustmentCanIncrement; a missing or fully disabled map
        /// blocks the step.
        /// </summary>
        private bool ChildAdjustmentCanDecrement(IAdjustment<int> adj)
        {
            try
            {
                var minItemPos = adj.PositionMap.ToOrderedEnumerable().First(kvPair => kvPair.Value.Enabled).Key;
                return adj.Position > minItemPos;
            }
            catch
            {
                return false;
            }
        }

        // This dummy PositionMap should never be used
        public IPositionMap<int> PositionMap { get; } = null;
        /// <summary>
        /// The explicit read-only interface view returns null too.
        /// </summary>
        IReadOnlyPositionMap<int> IReadOnlyAdjustment<int>.PositionMap => null;

        public event EventHandler<PositionChangedEventArgs<int>> PositionChanged;
        public event EventHandler EnabledChanged;
        public bool Enabled { get; set; }

        #endregion
        #region Custom Logic
        /// <summary>
        /// Must run before the list is replaced or the object disposed; otherwise old children keep
        /// calling these handlers and a rebuilt list would subscribe twice.
        /// </summary>
        private void UnhookAllChildAdjustmentEvents()
        {
            if (_selectedAdjustments != null)
            {
                foreach (var adjustment in _selectedAdjustments)
                {
                    adjustment.PositionChanged -= OnPositionChanged;
                    adjustment.PositionMap.AnyPositionItemChanged -= OnAnyChildPositionItemChanged;
                }
            }
        }

        /// <summary>
        /// Any child move can change whether the group is at a limit, so both notifications are
        /// raised and listeners re-query IsMax and IsMin.
        /// </summary>
        private void OnPositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            FireIsMaxChanged();
            FireIsMinChanged();
        }

        /// <summary>
        /// One hard-selected channel is enough to switch the whole rebuild into whole-channel mode.
        /// </summary>
        private bool EntireChannelsSelected()
        {
            return _fineTuningSelectionManager.AllChannelSelectionInfos.Any(chanSI => chanSI.IsHardSelected());
        }

        /// <summary>
        /// Returns the cached list while clean. Otherwise it unhooks the old children, builds a new
        /// list and subscribes to each new child's PositionChanged and map AnyPositionItemChanged.
        /// </summary>
        private List<IAdjustment<int>> GetSelectedAdjustments()
        {
            if (!_isSelectionDirty)
            {
                return _selectedAdjustments;
            }

            UnhookAllChildAdjustmentEvents();
            _selectedAdjustments = new List<IAdjustment<int>>();
            // Whole-channel and cell modes never mix: when any channel is hard-selected, cell and
            // max-output selections are ignored for every channel.
            var entireChannelsSelected = EntireChannelsSelected();
            var selectedChannelIndices = new List<int>();
            // A set, so a level selected in several channels appears once in the name; the channel
            // index list, in contrast, gets one entry per selected cell and can repeat.
            var curveInputs = new HashSet<CurveInputLevel>();
            // Without an instrument or hearing aid, the list stays empty but is still marked clean
            // below, and the name overrides keep their earlier values.
            if (_fittingInstrument != null && _fittingInstrument.VirtualHearingAid != null)
            {
                var controls = _fittingInstrument.GetMecoControls(_mecoControlsSource);
                // The channel count comes from the loud gain controls; AllChannelSelectionInfos
                // and MaxOutputCellSelectionInfoList are indexed with it and must have at least
                // that many entries.
                var channelCount = controls.UnconstrainedGainLoud.Count;
                for (var channelIndex = 0; channelIndex < channelCount; channelIndex++)
                {
                    var chanSI = _fineTuningSelectionManager.AllChannelSelectionInfos[channelIndex];
                    if (entireChannelsSelected)
                    {
                        if (chanSI.IsHardSelected())
                        {
                            // A whole selected channel uses its AllGains adjustment and is named
                            // as covering soft, average and loud input.
                            var adj = controls.AllGains[channelIndex];
                            _selectedAdjustments.Add(adj);
                            adj.PositionChanged += OnPositionChanged;
                            adj.PositionMap.AnyPositionItemChanged += OnAnyChildPositionItemChanged;
                            selectedChannelIndices.Add(channelIndex);
                            curveInputs.Add(CurveInputLevel.Soft);
                            curveInputs.Add(CurveInputLevel.Average);
                            curveInputs.Add(CurveInputLevel.Loud);
                        }
                    }
                    else
                    {
                        foreach (FineTuningCellSelectionInfo cellSI in chanSI.CellSelectionInfos)
                        {
                            if (cellSI.IsHardSelected())
                            {
                                selectedChannelIndices.Add(channelIndex);
                                CurveInputLevel curveInput = cellSI.CurveInputLevel;
                                // Each hard-selected cell maps its curve level to that channel's
                                // unconstrained gain for the level; cells with any other level add
                                // nothing but still record their channel index.
                                switch (curveInput)
                                {
                                    case CurveInputLevel.Loud:
                                        {
                                            var adj = controls.UnconstrainedGainLoud[channelIndex];
                                            _selectedAdjustments.Add(adj);
                                            adj.PositionChanged += OnPositionChanged;
                                            adj.PositionMap.AnyPositionItemChanged += OnAnyChildPositionItemChanged;
                                            curveInputs.Add(CurveInputLevel.Loud);
                                            break;
                                        }
                                    case CurveInputLevel.Soft:
                                        {
                                            var adj = controls.UnconstrainedGainSoft[channelIndex];
                                            _selectedAdjustments.Add(adj);
                                            adj.PositionChanged += OnPositionChanged;
                                            adj.PositionMap.AnyPositionItemChanged += OnAnyChildPositionItemChanged;
                                            curveInputs.Add(CurveInputLevel.Soft);
                                            break;
                                        }
                                    case CurveInputLevel.Average:
                                        {
                                            var adj = controls.UnconstrainedGainModerate[channelIndex];
                                            _selectedAdjustments.Add(adj);
                                            adj.PositionChanged += OnPositionChanged;
                                            adj.PositionMap.AnyPositionItemChanged += OnAnyChildPositionItemChanged;
                                            curveInputs.Add(CurveInputLevel.Average);
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            }
                        }

                        // Max output cells are tracked in a separate list, so a channel can
                        // contribute a max output adjustment in addition to its gain cells.
                        if (_fineTuningSelectionManager.MaxOutputCellSelectionInfoList[channelIndex].IsHardSelected())
                        {
                            var adj = controls.MaxOutput[channelIndex];
                            _selectedAdjustments.Add(adj);
                            adj.PositionChanged += OnPositionChanged;
                            adj.PositionMap.AnyPositionItemChanged += OnAnyChildPositionItemChanged;
                            selectedChannelIndices.Add(channelIndex);
                            curveInputs.Add(CurveInputLevel.MaxOutput);
                        }
                    }
                }
            }

            // Cleared even when nothing was found, so an empty selection is not rebuilt on every
            // query until the selection changes again.
            _isSelectionDirty = false;
            // The name overrides are only built when an instrument is available.
            if (_fittingInstrument != null && _fittingInstrument.VirtualHearingAid != null)
            {
                // Both strings come from the same levels and channel indices; only the normalized
                // flag differs.
                LocalizedAdjustmentNameOverride = GetSessionAdjustmentString(curveInputs, selectedChannelIndices, _fittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels);
                NormalizedAdjustmentNameOverride = GetSessionAdjustmentString(curveInputs, selectedChannelIndices, _fittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels, true);
            }
            return _selectedAdjustments;
        }

        #endregion

        #region IAdjustment

        /// <summary>
        /// Subscribes to the independent adjustment and, on each of its position changes, applies
        /// the rule with this group as the dependent side. The returned disposable is the one from
        /// SubscribeToPositionChanged.
        /// </summary>
        public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment,
            IAdjustmentPositionDependencyRule<TIndependentPosition, int> positionDependencyRule)
        {
            var positionChangedSubscriberDisposable = independentAdjustment.SubscribeToPositionChanged(
                (s, e) =>
                {
                    positionDependencyRule.Apply(independentAdjustment, e, this);
                });

            return positionChangedSubscriberDisposable;
        }

        public string ToolTipTextBase => "";

        public string ToolTipTextWithSide => "";

        public string LocalizedAdjustmentNameOverride { get; private set; }

        public string NormalizedAdjustmentNameOverride { get; private set; }

        /// <summary>
        /// Rebuilding is deferred to the next read; raising both events prompts listeners to read
        /// IsMax and IsMin, which performs that rebuild.
        /// </summary>
        public void OnSelectionChanged()
        {
            _isSelectionDirty = true;
            FireIsMaxChanged();
            FireIsMinChanged();
        }

        /// <summary>
        /// Joins the input level text and the channel frequency text with one space, passing the
        /// normalized flag to both converters.
        /// </summary>
        private static string GetSessionAdjustmentString(IEnumerable<CurveInputLevel> curveInputLevels, IEnumerable<int> channelIndices, IReadOnlyList<PRINOZO.TeldeLia.Definition.ProductStructures.IProductChannel> productChannels, bool normalized = false)
        {
            var parts = new List<string>
            {
                AdjustmentEngineUtilities.ConvertInputLevelsToLocalizedString(curveInputLevels, normalized),
                AdjustmentEngineUtilities.ChannelIndicesToFrequencyDisplayString(channelIndices, productChannels, normalized),
            };

            return string.Join(" ", parts);
        }
        #endregion
    }
}
