using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ProFit.Framework.Configuration;

namespace ProFit.Application.FittingViews.SessionNotes
{
    /// <summary>
    /// Handles selecting all adjustments, deselecting all adjustments, deselecting a list of adjustments,
    /// and selecting individual adjustments (through shift clicking and ctrl clicking)
    /// </summary>
    public class SessionNotesSelectionManager: ILassoManager
    {
        #region Member Fields
        private SessionAdjustmentViewModel _lastSelection;
        private readonly SessionNotesViewModel _parent;
        #endregion

        #region Constructors

        public SessionNotesSelectionManager(SessionNotesViewModel parent)
        {
            _parent = parent;
        }

        #endregion

        #region Methods

        public void SelectAllAdjustments()
        {
            // First, unselect everything
            foreach (var topic in _parent.Topics)
            {
                foreach (var adjustment in topic.Adjustments)
                {
                    adjustment.SetSelected(false);
                }
            }

            // Then, select everything
            foreach (var adjustment in _parent.AdjustmentGroups.SelectMany(x => x.Adjustments))
            {
                adjustment.SetSelected(true);
            }
            
            // Called after every change so the parent's view of the selection matches the flags.
            _parent.RefreshSelectedAdjustments();
        }

        public void DeselectAllAdjustments()
        {
            // Deselect all adjustment groups
            foreach (var adjustment in _parent.AdjustmentGroups.SelectMany(x => x.Adjustments))
            {
                adjustment.SetSelected(false);
            }

            // Deselect all topic items
            foreach (var topic in _parent.Topics)
            {
                foreach (var adjustment in topic.Adjustments)
                {
                    adjustment.SetSelected(false);
                }
            }

            _parent.RefreshSelectedAdjustments();
        }

        public void DeselectAdjustments(IEnumerable<SessionAdjustmentViewModel> adjustments)
        {
            foreach (var adjustment in adjustments)
            {
                adjustment.SetSelected(false);
            }

            _parent.RefreshSelectedAdjustments();
        }

        /// <summary>
        /// Groups are handled before topics, and each bucket either takes the click or is cleared.
        /// </summary>
        public void SelectAdjustment(SessionAdjustmentViewModel adjustment, bool isDrag)
        {
            // First determine which bucket this adjustment belongs to and process the selection logic for it
            ProcessAdjustmentSelectionForBucket(_parent.AdjustmentGroups.SelectMany(x => x.Adjustments), adjustment, isDrag);

            // Then determine which skipped topic this adjustment belongs to and process the selection logic for it
            foreach (var topic in _parent.Topics)
            {
                ProcessAdjustmentSelectionForBucket(topic.Adjustments, adjustment, isDrag);
            }

            _parent.RefreshSelectedAdjustments();
        }

        public void ProcessLassoedItems(IEnumerable<ILassoable> lassoedItems)
        {
            // Items that are not adjustments become null and never match any bucket.
            var adjustmentsToSelect = lassoedItems.Select(x => x as SessionAdjustmentViewModel);

            var adjustmentGroups = _parent.AdjustmentGroups.SelectMany(x => x.Adjustments);
            // Groups take priority: if any lassoed item is in a group, every topic is cleared,
            // even if topic items were lassoed too.
            if (adjustmentGroups.Intersect(adjustmentsToSelect).Any())
            {
                foreach (var adjustment in adjustmentGroups)
                {
                    if (adjustmentsToSelect.Contains(adjustment))
                    {
                        adjustment.SetSelected(true);
                    }
                    else
                    {
                        adjustment.SetSelected(false);
                    }
                }

                foreach (var topic in _parent.Topics)
                {
                    foreach (var adjustment in topic.Adjustments)
                    {
                        adjustment.SetSelected(false);
                    }
                }
            }
            else
            {
                foreach (var adjustment in adjustmentGroups)
                {
                    adjustment.SetSelected(false);
                }
                var foundTopic = false;
                foreach (var topic in _parent.Topics)
                {
                    // Only the first topic, in Topics order, that holds a lassoed item keeps its
                    // lassoed items; later topics are cleared.
                    if (topic.Adjustments.Intersect(adjustmentsToSelect).Any() && !foundTopic)
                    {
                        foundTopic = true;
                        foreach (var adjustment in topic.Adjustments)
                        {
                            if (adjustmentsToSelect.Contains(adjustment))
                            {
                                adjustment.SetSelected(true);
                            }
                            else
                            {
                                adjustment.SetSelected(false);
                            }
                        }
                    }
                    else
                    {
                        foreach (var adjustment in topic.Adjustments)
                        {
                            adjustment.SetSelected(false);
                        }
                    }
                }
            }

            _parent.RefreshSelectedAdjustments();
        }

        private void ProcessAdjustmentSelectionForBucket(IEnumerable<SessionAdjustmentViewModel> bucket, SessionAdjustmentViewModel newestSelection, bool isDrag)
        {
            // Check if the provided adjustment belongs to this bucket
            if (!bucket.Contains(newestSelection))
            {
                // This adjustment doesn't belong to this bucket, so unselect them all and return
                foreach (var adjustment in bucket)
                {
                    adjustment.SetSelected(false);
                }
                return;
            }

            // A missing setting counts as false, which gives simple selection, where only drags
            // select.
            if (!(AppConfigSettings.GetAppSettingBool("UseAdvancedSessionNotesSelection") ?? false))
            {
                // If we don't have advanced selection, we know this is a drag operation (there's no single select on simple select),
                // we can just simply select it, return and let drag/drop logic handle the rest
                if (isDrag)
                {
                    newestSelection.SetSelected(true);
                }

                return;
            }

            // Otherwise process shift/ctrl
            // SHIFT
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // We're shift selecting

                // First find the rage of adjustments we need to select
                var adjustments = bucket.ToList();
                // Null if nothing in the bucket is selected yet; the value is not used further.
                var firstSelection = adjustments.FirstOrDefault(x => x.IsSelected);
                // The index of the item just clicked, which is one end
                // of the Shift range.
                var newestSelectionIndex = adjustments.IndexOf(newestSelection);
                // The anchor counts only if it is in this bucket; an anchor from another group or
                // topic gives -1 and the click acts as a plain single select.
                var lastSelectionIndex = _lastSelection != null && bucket.Contains(_lastSelection) ? adjustments.IndexOf(_lastSelection) : -1;
                if (lastSelectionIndex == -1 || lastSelectionIndex == newestSelectionIndex)
                {
                    // We're shift selecting the first one, simply select it and unselect everything else
                    foreach (var adjustment in adjustments)
                    {
                        adjustment.SetSelected(adjustment == newestSelection);
                    }
                }
                else
                {
                    // We're select multiple. Figure out where we're going and select those
                    var startRangeIndex = Math.Min(lastSelectionIndex, newestSelectionIndex);
                    var endRangeIndex = Math.Max(lastSelectionIndex, newestSelectionIndex);
                    foreach (var adjustment in adjustments)
                    {
                        // IndexOf returns the first match, so a duplicate entry in the bucket
                        // takes the position of its first occurrence.
                        var index = adjustments.IndexOf(adjustment);
                        if (index >= startRangeIndex && index <= endRangeIndex)
                        {
                            // This adjustment needs to be selected
                            adjustment.SetSelected(true);
                        }
                        else
                        {
                            // This adjustment needs to be deselected if we're not control selecting
                            if(!Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftCtrl))
                            {
                                adjustment.SetSelected(false);
                            }
                        }
                    }
                }
                
            }
            // CTRL
            else if ((Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl)))
            {
                // Ctrl only ever selects here: a drag selects, and a plain Ctrl click keeps the
                // current state, so this never deselects.
                newestSelection.SetSelected(isDrag || newestSelection.IsSelected);
                _lastSelection = newestSelection;
                return;
            }
            // Normal
            else
            {
                // Dragging an already selected item keeps the rest of the multi-selection, so the
                // whole set can be dragged.
                if (!isDrag || (isDrag && !newestSelection.IsSelected))
                {
                    foreach (var adjustment in bucket)
                    {
                        adjustment.SetSelected(adjustment == newestSelection);
                    }
                }

                // Shift clicks never move the anchor, so repeated Shift clicks all extend from the
                // same start point.
                _lastSelection = newestSelection;
                return;
            }
        }

        #endregion
    }
}
