/*
 * Keeps the selection and preview flags of frequency ranges, their groups and one all-ranges item
 * consistent, and reports changes through two events. The constructor subscribes to every group,
 * every range each group returns, and the all-ranges item. The handlers push a change down (all or
 * group to ranges) or up (range to group and all). A shared guard flag makes the handlers fired by
 * those writes return at once. Dispose detaches the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
    public class FrequencyRangeMapping : BaseNotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Set while a selection handler or SelectFrequencyRanges writes IsSelected values, so the
        /// handlers those writes trigger return without acting.
        /// </summary>
        bool _alreadyHandlingSelectionChange;
        /// <summary>
        /// Set while the all-ranges preview state is spread over the groups; the group preview
        /// handler holds back its event while it is set.
        /// </summary>
        bool _handlingMultipleGroupChanges;
        /// <summary>
        /// Set while the all-ranges selection is spread over the ranges; the range handler holds
        /// back its event while it is set.
        /// </summary>
        bool _handlingMultipleRangeChanges;
        /// <summary>
        /// Set while a group copies its preview state into its ranges, so the range preview handler
        /// raises no event per range.
        /// </summary>
        bool _handlingSelectionPreviewChanged;

        #region Constructor(s).

        public FrequencyRangeMapping(params FrequencyRangeGroup[] frequencyRangeGroups)
        {
            // Ranges are collected group by group, so FrequencyRanges lists each group's ranges
            // one after another.
            var ranges = new List<FrequencyRange>();
            var groups = new List<FrequencyRangeGroup>();
            foreach (var group in frequencyRangeGroups)
            {
                ((INotifyPropertyChanged)group).PropertyChanged += group_PropertyChanged;
                groups.Add(group);
                foreach (var range in group.GetFrequencyRanges())
                {
                    ((INotifyPropertyChanged)range).PropertyChanged += range_PropertyChanged;
                    ranges.Add(range);
                }
            }
            FrequencyRanges = ranges;
            FrequencyRangeGroups = groups;
            // The all-ranges item starts unselected and is recomputed only when a selection
            // handler or SelectFrequencyRanges runs.
            AllFrequencyRanges = new AllFrequencyRangesViewModel();
            AllFrequencyRanges.PropertyChanged += AllFrequencyRanges_PropertyChanged;
        }

        #endregion

        #region Dispose method.

        /// <summary>
        /// Unsubscribes from the ranges each group returns now, so GetFrequencyRanges must return
        /// the same ranges it returned in the constructor.
        /// </summary>
        public void Dispose()
        {
            foreach (var frequencyRangeGroup in FrequencyRangeGroups)
            {
                ((INotifyPropertyChanged)frequencyRangeGroup).PropertyChanged -= group_PropertyChanged;
                foreach (var frequencyRange in frequencyRangeGroup.GetFrequencyRanges())
                {
                    ((INotifyPropertyChanged)frequencyRange).PropertyChanged -= range_PropertyChanged;
                }
            }
            AllFrequencyRanges.PropertyChanged -= AllFrequencyRanges_PropertyChanged;
        }

        #endregion

        #region Event handler routine(s).

        private void range_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast holds because this handler is attached only to FrequencyRange instances.
            var itemChanged = (FrequencyRange)sender;
            if (e.PropertyName == "IsSelected")
            {
                HandleRangeSelectedChanged(itemChanged);
            }
            if (e.PropertyName == "IsSelectionPreviewed")
            {
                HandleRangeSelectionPreviewChanged();
            }
        }

        private void group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var itemChanged = (FrequencyRangeGroup)sender;
            if (e.PropertyName == "IsSelected")
            {
                HandleGroupSelectedChanged(itemChanged);
            }
            if(e.PropertyName == "IsSelectionPreviewed")
            {
                HandleGroupSelectionPreviewChanged(itemChanged);
            }
        }

        private void AllFrequencyRanges_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                HandleAllFrequenciesSelectedChanged();
                return;
            }
            if (e.PropertyName == "IsSelectionPreviewed")
            {
                HandleAllFrequenciesSelectionPreviewChanged();
            }
        }

        #endregion

        #region IFrequencyMapping methods.

        /// <summary>
        /// Selects exactly the ranges whose Index appears in rangesToSelect and clears all others;
        /// an empty sequence clears every range. Ranges are matched by Index, not by reference, and
        /// rangesToSelect is scanned once per range. Groups and the all-ranges item are recomputed
        /// under the guard, and one event is raised only if some range's IsSelected was assigned.
        /// </summary>
        public void SelectFrequencyRanges(IEnumerable<FrequencyRange> rangesToSelect)
        {
            var selectedRangesChanged = false;
            try
            {
                _alreadyHandlingSelectionChange = true;
                foreach (var range in FrequencyRanges)
                {
                    var rangeShouldBeSelected = rangesToSelect.Any(r => r.Index == range.Index);
                    if (range.IsSelected != rangeShouldBeSelected)
                    {
                        range.IsSelected = rangeShouldBeSelected;
                        selectedRangesChanged = true;
                    }
                }
                foreach (var group in FrequencyRangeGroups)
                {
                    // A group with no ranges counts as selected, because All returns true on an
                    // empty sequence.
                    group.IsSelected = @group.GetFrequencyRanges().All(r => r.IsSelected);
                }
                RefreshAllFrequenciesSelected();
            }
            finally
            {
                _alreadyHandlingSelectionChange = false;
            }
            // Raised after the guard is cleared, so selection changes made by listeners reach the
            // handlers.
            if (selectedRangesChanged)
                OnSelectedFrequencyRangesChanged();
        }

        #endregion

        #region Event handler helper method(s).

        /// <summary>
        /// Pushes one range change up. For example, in a group of three ranges with two already
        /// selected, selecting the third selects the group, and also the all-ranges item if every
        /// other range is selected. The group write reaches HandleGroupSelectedChanged, which
        /// returns because the guard is set.
        /// </summary>
        private void HandleRangeSelectedChanged(FrequencyRange range)
        {
            if (!_alreadyHandlingSelectionChange)
            {
                try
                {
                    _alreadyHandlingSelectionChange = true;
                    var group = range.ParentFrequencyRangeGroup;
                    if (group != null)
                    {
                        group.IsSelected = @group.GetFrequencyRanges().All(r => r.IsSelected);
                    }
                    RefreshAllFrequenciesSelected();
                }
                finally
                {
                    _alreadyHandlingSelectionChange = false;
                }
                if (!_handlingMultipleRangeChanges)
                {
                    OnSelectedFrequencyRangesChanged();
                }
            }
        }

        /// <summary>
        /// Copies the group's IsSelected into each of its ranges, whose handlers are skipped by the
        /// guard. It then recomputes the all-ranges item and raises one event for the whole group.
        /// </summary>
        private void HandleGroupSelectedChanged(FrequencyRangeGroup group)
        {
            if (!_alreadyHandlingSelectionChange)
            {
                try
                {
                    _alreadyHandlingSelectionChange = true;
                    foreach (var range in @group.GetFrequencyRanges())
                    {
                        range.IsSelected = @group.IsSelected;
                    }
                    RefreshAllFrequenciesSelected();
                }
                finally
                {
                    _alreadyHandlingSelectionChange = false;
                }
                if (!_handlingMultipleGroupChanges && !_alreadyHandlingSelectionChange)
                {
                    OnSelectedFrequencyRangesChanged();
                }
            }
        }

        /// <summary>
        /// Copies the all-ranges state to every range and then every group; the guard keeps their
        /// handlers from running, and one event follows.
        /// </summary>
        private void HandleAllFrequenciesSelectedChanged()
        {
            if (!_alreadyHandlingSelectionChange)
            {
                try
                {
                    _alreadyHandlingSelectionChange = true;
                    _handlingMultipleRangeChanges = true;
                    foreach (var range in FrequencyRanges)
                    {
                        range.IsSelected = AllFrequencyRanges.IsSelected;
                    }
                    foreach (var group in FrequencyRangeGroups)
                    {
                        group.IsSelected = AllFrequencyRanges.IsSelected;
                    }
                }
                finally
                {
                    _handlingMultipleRangeChanges = false;
                    _alreadyHandlingSelectionChange = false;
                }
                OnSelectedFrequencyRangesChanged();
            }
        }

        /// <summary>
        /// Setting this flag reaches HandleAllFrequenciesSelectedChanged; every caller runs it with
        /// the guard set, so that handler does nothing.
        /// </summary>
        private void RefreshAllFrequenciesSelected()
        {
            AllFrequencyRanges.IsSelected = FrequencyRanges.All(r => r.IsSelected);
        }

        private void HandleRangeSelectionPreviewChanged()
        {
            if (!_handlingSelectionPreviewChanged)
            {
                OnSelectionPreviewedFrequencyRangesChanged();
            }
        }

        /// <summary>
        /// Copies the group's preview state into its ranges with their notifications held back. The
        /// preview event is raised unless the all-ranges preview is being spread over the groups.
        /// </summary>
        private void HandleGroupSelectionPreviewChanged(FrequencyRangeGroup group)
        {
            try
            {
                _handlingSelectionPreviewChanged = true;
                foreach (var range in @group.GetFrequencyRanges())
                {
                    range.IsSelectionPreviewed = @group.IsSelectionPreviewed;
                }
            }
            finally
            {
                _handlingSelectionPreviewChanged = false;
            }
            if (!_handlingSelectionPreviewChanged && !_handlingMultipleGroupChanges)
            {
                OnSelectionPreviewedFrequencyRangesChanged();
            }
        }

        private void HandleAllFrequenciesSelectionPreviewChanged()
        {
            try
            {
                _handlingMultipleGroupChanges = true;
                foreach (var group in FrequencyRangeGroups)
                {
                    // The flag is cleared before the last group is written, so among the group
                    // handlers only that last group's raises the preview event.
                    if (FrequencyRangeGroups.Last() == group) _handlingMultipleGroupChanges = false;
                    group.IsSelectionPreviewed = AllFrequencyRanges.IsSelectionPreviewed;
                }
            }
            finally
            {
                _handlingSelectionPreviewChanged = false;
                _handlingMultipleGroupChanges = false;
            }
            if (!_handlingSelectionPreviewChanged)
            {
                OnSelectionPreviewedFrequencyRangesChanged();
            }
        }

        #endregion

        #region Properties.

        public IEnumerable<FrequencyRange> FrequencyRanges { get; }

        public IEnumerable<FrequencyRangeGroup> FrequencyRangeGroups { get; }

        public AllFrequencyRangesViewModel AllFrequencyRanges { get; }

        #endregion

        #region Events and event raising.

        public event EventHandler SelectedFrequencyRangesChanged;
        private void OnSelectedFrequencyRangesChanged()
        {
            // Carries no data; listeners read FrequencyRanges to learn the new selection.
            SelectedFrequencyRangesChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SelectionPreviewedFrequencyRangesChanged;
        private void OnSelectionPreviewedFrequencyRangesChanged()
        {
            SelectionPreviewedFrequencyRangesChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
