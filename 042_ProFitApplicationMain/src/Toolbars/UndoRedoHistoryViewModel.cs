/*
 * Backs a drop-down that lists either the undo or the redo history, with the mode fixed at
 * construction. It builds one UndoRedoItem for each entry in the matching UndoRedoManager stack,
 * giving each its position and a reference back to this view model. When an item's selection
 * changes, it calls UpdateText, which re-raises the summary text. Running an entry closes the
 * drop-down, queues the undo or redo on the UI dispatcher, restores the cursor once that work
 * completes or is aborted, and records the toolbar click.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ProFit.Application.TechnicalToolbox;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

#endregion

namespace ProFit.Application.Main.Toolbars
{
    public class UndoRedoHistoryViewModel : PropertyChangedViewModel
    {
        #region Fields

        /// <summary>
        /// Selects both the source stack and the translated strings for the whole lifetime of the
        /// instance.
        /// </summary>
        private UndoRedoMode _mode;
        private bool _isOpen;
        private IEnumerable<UndoRedoItem> _undoRedoStack;
        #endregion

        #region Constructor

        public UndoRedoHistoryViewModel(UndoRedoMode mode)
        {
            _mode = mode;
            UpdateUndoRedoStack();
        }
        #endregion

        #region Properties

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value, () => IsOpen); }
        }

        public IEnumerable<UndoRedoItem> UndoRedoStack
        {
            // A null list, including one assigned through the setter, is rebuilt from the manager
            // on the next read.
            get { if (_undoRedoStack == null) UpdateUndoRedoStack(); return _undoRedoStack; }
            set { SetProperty(ref _undoRedoStack, value, () => UndoRedoStack); }
        }

        public string UndoRedoActionsText
        {
            get
            {
                // Ends as Index + 1 of the last selected item, i.e. the number of actions; items
                // 0, 1 and 2 selected give 3, and none selected gives 0, which takes the plural
                // text.
                int selectedIndex = 0;

                foreach (UndoRedoItem item in UndoRedoStack)
                {
                    if (item.IsSelected)
                    {
                        selectedIndex = item.Index + 1;
                    }
                }

                if (_mode == UndoRedoMode.Undo)
                {
                    if (selectedIndex == 1)
                    {
                        // The singular text is returned as is, without a count inserted.
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UndoRedoTooltip_UndoSingularWithCount);
                    }
                    else
                    {
                        return string.Format(System.Globalization.CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UndoRedoTooltip_UndoPluralWithCount), selectedIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                }

                if (selectedIndex == 1)
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UndoRedoTooltip_RedoSingularWithCount);
                }

                return string.Format(System.Globalization.CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UndoRedoTooltip_RedoPluralWithCount), selectedIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        #endregion

        #region Methods

        #region Public

        public void ExecuteUndoRedo(int index)
        {
            IsOpen = false;

            // Background priority lets the pending close of the drop-down and the bindings be
            // processed before the undo or redo runs.
            var dispatch = System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate() 
            {
                    if (_mode == UndoRedoMode.Undo)
                    {
                        UndoRedoManager.Undo(index);
                    }
                    else
                    {
                        UndoRedoManager.Redo(index);
                    }
                });
            // Handling Aborted as well restores the cursor even when the queued operation never
            // runs.
            dispatch.Completed += dispatch_Completed;
            dispatch.Aborted += dispatch_Completed;

            // Bindings re-read the property, but since the list is not null the same items are
            // returned; only UpdateUndoRedoStack builds a new list.
            OnPropertyChanged("UndoRedoStack");

            if (_mode == UndoRedoMode.Undo)
            {
                TrackData.ToolbarItemClicked("Undo (Multiple)");
            }
            else
            {
                TrackData.ToolbarItemClicked("Redo (Multiple)");
            }
        }

        private void dispatch_Completed(object sender, EventArgs e)
        {
            ApplicationCursorManager.RestoreFromCursor(CursorType.WaitDebug);
        }

        public void UpdateText()
        {
            OnPropertyChanged("UndoRedoActionsText");
        }

        /// <summary>
        /// Index follows the enumeration order of the manager's stack starting at 0, which is what
        /// ExecuteUndoRedo passes to Undo or Redo.
        /// </summary>
        public void UpdateUndoRedoStack()
        {
            var list = new List<UndoRedoItem>();
            int i = 0;
            var stack = _mode == UndoRedoMode.Undo ? UndoRedoManager.UndoStack : UndoRedoManager.RedoStack;
            foreach (UndoRedoStackItem item in stack)
            {
                list.Add(new UndoRedoItem(item.UndoRedoText, i, this));
                i++;
            }
            UndoRedoStack = list;
        }
        #endregion
        #endregion
    }
}
