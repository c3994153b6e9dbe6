/*
 * Drives every hard-selected tinnitus band of the current preset as one up/down control. Band
 * indices come from the order of the selection manager's cell selection infos.
 * GetSelectedAdjustments maps those indices to the preset's band adjustments, caches the list and
 * subscribes to each band's events until a selection change invalidates the cache. Writing
 * Position moves each selected band by one enabled step in the direction of the change, inside one
 * instrument event transaction. IsMax and IsMin report whether any selected band still has room to
 * move, and Dispose detaches both the band handlers and the selection handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Tinnitus;


namespace ProFit.Application.FittingViews.Tinnitus.TableControl
{
    public class TinnitusTablesMultiUpDownAdjustment : IMultiUpDownAdjustment, IDisposable
    {
        private TinnitusSelectionManager _tinnitusSelectionManager;
        /// <summary>
        /// Set to false by a selection change, so the next GetSelectedAdjustments call rebuilds the
        /// cached list and subscribes to it again.
        /// </summary>
        private bool _isSelectionListValid;
        private List<IAdjustment<int>> _selectedAdjustments;
        /// <summary>
        /// Last value written to Position; it only tells the setter which way to move and is not
        /// derived from the bands.
        /// </summary>
        private int _position;
        protected IFittingInstrument FittingInstrument { get; }
        protected ITinnitusFeaturePreset FeaturePreset { get; private set; }

        public TinnitusTablesMultiUpDownAdjustment(TinnitusSelectionManager tinnitusSelectionManager, IFittingInstrument fittingInstrument)
        {
            _tinnitusSelectionManager = tinnitusSelectionManager;
            _tinnitusSelectionManager.SelectedChanged += OnSelectionChanged;

            FittingInstrument = fittingInstrument;
            // Taken once, from the preset at CurrentPresetIndex when the control is constructed;
            // it is null when there is no virtual hearing aid or tinnitus feature.
            FeaturePreset = fittingInstrument.VirtualHearingAid?.GetComponent<ITinnitusFeature>()?.FeaturePresets[fittingInstrument.CurrentPresetIndex];
        }

        public void Dispose()
        {
            // Handlers come off the cached bands before the manager reference is cleared.
            UnhookAllPositionChangeAttemptedEvents();
            _tinnitusSelectionManager.SelectedChanged -= OnSelectionChanged;
            _tinnitusSelectionManager = null;
            FeaturePreset = null;
        }

        //get a hashcode for each selected child adjustment - for use in the session notes
        public List<int> GetChildAdjustmentHashCodes()
        {
            return GetSelectedAdjustments().Select(x => x.GetHashCode()).ToList();
        }

        //get a list that has position indices instead of positions for each selected child adjustment - for use in treat-as-individual mode
        public List<int> GetChildAdjustmentPositionIndices()
        {
            var selectedIndices = new List<int>();
            // Bands without a position map are skipped, so the result can be shorter than the
            // selection, and a position not in the enabled list gives -1 from IndexOf; enabled [0,
            // 2, 4] with position 4 gives index 2.
            foreach (var adjustment in GetSelectedAdjustments())
            {
                if (adjustment.PositionMap != null)
                {
                    var position = adjustment.Position;
                    var positionList = adjustment.GetEnabledPositions().ToList();
                    selectedIndices.Add(positionList.IndexOf(position));
                }
            }
            return selectedIndices;
        }

        private void UnhookAllPositionChangeAttemptedEvents()
        {
            // Null before the first GetSelectedAdjustments call, when nothing has been hooked yet.
            if (_selectedAdjustments != null)
            {
                foreach (var adj in _selectedAdjustments)
                {
                    adj.PositionChanged -= ChildAdjustment_PositionChanged;
                    adj.PositionMap.AnyPositionItemChanged -= FireAnyChildPositionItemChanged;
                }
            }
        }

        public void OnSelectionChanged()
        {
            // The band list is rebuilt lazily, and limit listeners are told to requery because the
            // selected set changed.
            _isSelectionListValid = false;
            FireIsMaxChanged();
            FireIsMinChanged();
        }

        #region IUpDownAdjustment implementation

        /// <summary>
        /// True when no selected band can move up, including an empty selection, because Any
        /// returns false then; bands 1 and 3 with band 3 one below its top enabled key give false.
        /// </summary>
        public bool IsMax => !SelectedBands.Any(b => CanChildAdjustmentIncrement(FeaturePreset.Bands[b]));

        public bool IsMin => !SelectedBands.Any(b => CanChildAdjustmentDecrement(FeaturePreset.Bands[b]));

        /// <summary>
        /// The lowest enabled key in map order is the floor; First throws when the map has no
        /// enabled entry.
        /// </summary>
        private bool CanChildAdjustmentDecrement(IAdjustment<int> adjustment)
        {
            var minValue = adjustment.PositionMap
                             .ToOrderedEnumerable()
                             .Where(kvPair => kvPair.Value.Enabled)
                             .First()
                             .Key;
            return adjustment.Position > minValue;
        }

        /// <summary>
        /// Same check against the highest enabled key; Last throws when nothing is enabled.
        /// </summary>
        private bool CanChildAdjustmentIncrement(IAdjustment<int> adjustment)
        {
            var maxValue = adjustment.PositionMap
                             .ToOrderedEnumerable()
                             .Where(kvPair => kvPair.Value.Enabled)
                             .Last()
                             .Key;
            return adjustment.Position < maxValue;
        }

        public event EventHandler IsMaxChanged;

        public event EventHandler IsMinChanged;

        /// <summary>
        /// Relays a position-map item change from any cached band, with the band as sender.
        /// </summary>
        public event EventHandler AnyChildPositionItemChanged;

        public string UndoText => String.Empty;

        protected void FireIsMaxChanged()
        {
            IsMaxChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void FireIsMinChanged()
        {
            IsMinChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        private List<int> SelectedBands
        {
            get
            {
                var selectedBands = new List<int>();

                int i = 0;
                // The counter advances for every info, hard-selected or not, so a band index is
                // its place in this sequence; infos [not hard, hard, not hard, hard] give bands
                // [1, 3].
                foreach (var selectionInfo in _tinnitusSelectionManager.GetCellSelectionInfosByIdentifier())
                {
                    if (selectionInfo.IsHardSelected())
                    {
                        selectedBands.Add(i);
                    }
                    i++;
                }

                return selectedBands;
            }
        }

        protected List<IAdjustment<int>> GetSelectedAdjustments()
        {
            if (_isSelectionListValid)
                return _selectedAdjustments;

            // Detaching from the old list first keeps a band that stays selected from being
            // subscribed twice.
            UnhookAllPositionChangeAttemptedEvents();
            _selectedAdjustments = new List<IAdjustment<int>>();

            foreach (var bandIndex in SelectedBands)
            {
                var adjustment = FeaturePreset.Bands[bandIndex];
                adjustment.PositionChanged += ChildAdjustment_PositionChanged;
                adjustment.PositionMap.AnyPositionItemChanged += FireAnyChildPositionItemChanged;
                _selectedAdjustments.Add(adjustment);
            }
            _isSelectionListValid = true;

            return _selectedAdjustments;
        }

        private void ChildAdjustment_PositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            FireIsMaxChanged();
            FireIsMinChanged();
        }

        private void FireAnyChildPositionItemChanged(object sender, EventArgs e)
        {
            AnyChildPositionItemChanged?.Invoke(sender, e);
        }

        public virtual int Position
        {
            get { return _position; }
            set
            {
                // Only the sign of the change matters: going from 3 to 7 moves each selected band
                // up one step, not four, and a band already at its limit stays put.
                if (value != _position)
                {
                    var selectedAdjustments = GetSelectedAdjustments();
                    var goingUp = value > _position;
                    _position = value;

                    // All band moves happen inside the instrument's event transaction, which is
                    // disposed only after every band has moved.
                    using (FittingInstrument.CreateEventTransaction())
                    {
                        if (goingUp)
                        {
                            foreach (var adjustment in selectedAdjustments)
                            {
                                if (CanChildAdjustmentIncrement(adjustment))
                                {
                                    adjustment.Position += 1;
                                }
                            }
                        }
                        else
                        {
                            foreach (var adjustment in selectedAdjustments)
                            {
                                if (CanChildAdjustmentDecrement(adjustment))
                                {
                                    adjustment.Position -= 1;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both names come from the selected band indices and the tinnitus channel configuration;
        /// they differ only in the final flag passed.
        /// </summary>
        public string LocalizedAdjustmentNameOverride => AdjustmentEngineUtilities.ChannelIndicesToFrequencyDisplayString(SelectedBands, FittingInstrument.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels, false);

        public string NormalizedAdjustmentNameOverride => AdjustmentEngineUtilities.ChannelIndicesToFrequencyDisplayString(SelectedBands, FittingInstrument.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels, true);

        public bool Enabled { get; set; }

        /// <summary>
        /// No single map covers several bands, so both map views return null.
        /// </summary>
        public IPositionMap<int> PositionMap => null;

        IReadOnlyPositionMap<int> IReadOnlyAdjustment<int>.PositionMap => null;

        #region Unused interface implementation

        public string ToolTipTextBase => throw new NotSupportedException();

        public string ToolTipTextWithSide => throw new NotSupportedException();

        #pragma warning disable 67
        public event EventHandler EnabledChanged;
        public event EventHandler<PositionChangedEventArgs<int>> PositionChanged;
        public event EventHandler Decremented;
        public event EventHandler Incremented;
        #pragma warning restore 67

        /// <summary>
        /// Applies the rule to this control on each position change of the independent adjustment
        /// and returns the subscription handle.
        /// </summary>
        public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment, IAdjustmentPositionDependencyRule<TIndependentPosition, int> positionDependencyRule)
        {
            return independentAdjustment.SubscribeToPositionChanged((s, e) =>
           {
               positionDependencyRule.Apply(independentAdjustment, e, this);
           });
        }

        #endregion

    }
}
