using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using System.Linq;

using ProFit.Framework.Undo;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.Main.Toolbars
{
    /// <summary>
    /// View for the Undo/Redo History Popup
    /// </summary>
    public partial class UndoRedoHistoryPopupView : Popup, INotifyPropertyChanged
    {
        /// <summary>
        /// Guards the one-time PreviewKeyDown subscription, because Loaded can fire each time the
        /// popup reopens.
        /// </summary>
        private bool _initialized;

        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public UndoRedoHistoryPopupView()
        {
            InitializeComponent();
            this.UndoRedoListBox.Loaded += this.UndoRedoListBox_Loaded;
            this.UndoRedoListBox.SelectionChanged += this.UndoRedoListBox_SelectionChanged;
        }
        #endregion

        #region UI Handlers
        /// <summary>
        /// Hides the polygon when no item is selected
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">unused</param>
        private void UndoRedoListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = sender as ListBox;

            // The arrow is shown only while at least one item is selected.
            if (list != null && list.SelectedItems != null && list.SelectedItems.Count > 0)
            {
                this._selectedPolygon.Visibility = Visibility.Visible;
            }
            else
            {
                this._selectedPolygon.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Find and focus on the first item in the popup
        /// </summary>
        public void PerformFocus()
        {
            // Focus the popup window to enable handling of the keyboard input
            this.UndoRedoListBox.Focus();
            Keyboard.Focus(this.UndoRedoListBox);
            // Restores the Slide animation, which the Enter and click paths set to None before
            // executing.
            this.PopupAnimation = PopupAnimation.Slide;
        }

        /// <summary>
        /// Called when the list box is loaded
        /// </summary>
        /// <param name="sender">the popup list box</param>
        /// <param name="e">unused</param>
        private void UndoRedoListBox_Loaded(object sender, RoutedEventArgs e)
        {
            PerformFocus();

            if (!_initialized)
            {
                // Attach a PreviewKeyDown event handler in order to handle the corresponding
                // event (the @Popup is already attached to @Window's PreviewKeyDown event)
                this.UndoRedoListBox.PreviewKeyDown += UndoRedoListBox_PreviewKeyDown;
                _initialized = true;
            }
        }

        /// <summary>
        /// Called when a key down happens on the popup
        /// </summary>
        /// <param name="sender">the popup list box</param>
        /// <param name="e">holds key information</param>
        private void UndoRedoListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handles the DOWN key that means to proceed to the next item, 
            // meaning the item right after the current selected item
            // in the items source
            if (e.Key == Key.Down)
            {
                // Selection is always a leading run of items, so Down extends it by selecting the
                // first unselected item.
                foreach (UndoRedoItem item in this.UndoRedoListBox.Items)
                {
                    if (!item.IsSelected)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }

            // Handles the UP key that means to proceed to the previous item, 
            // meaning the item right before the current selected item
            // in the items source
            if (e.Key == Key.Up)
            {
                // Up shrinks the run by deselecting its last selected item. With nothing selected,
                // nothing happens.
                for (int i = (this.UndoRedoListBox.Items.Count - 1); i >= 0; i--)
                {
                    UndoRedoItem item = (UndoRedoItem)this.UndoRedoListBox.Items[i];
                    if (item.IsSelected)
                    {
                        item.IsSelected = false;
                        break;
                    }
                }
            }

            // Handles the Enter (and Return) keys that mean to invokes the
            // undo or redo actions
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                // Enter executes the last selected item, the end of the run. With nothing
                // selected, nothing runs.
                for (int i = this.UndoRedoListBox.Items.Count - 1; i >= 0; i--)
                {
                    UndoRedoItem item = (UndoRedoItem)this.UndoRedoListBox.Items[i];
                    if (item.IsSelected)
                    {
                        // Turns off animation so the closing caused by the undo or redo is not
                        // animated.
                        this.PopupAnimation = PopupAnimation.None;
                        item.ExecuteUndoRedo();
                        break;
                    }
                }
            }

            // Handles the Escape key that means to close the popup
            if (e.Key == Key.Escape)
            {
                this.IsOpen = false;
            }
        }

        /// <summary>
        /// Event handler for item's mouse enter
        /// </summary>
        /// <param name="sender">the list box item in the popup</param>
        /// <param name="e">unused</param>
        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            UndoRedoItem selected = (sender as ListBoxItem).DataContext as UndoRedoItem;

            foreach (UndoRedoItem item in this.UndoRedoListBox.Items)
            {
                // check the _index to choose where the _selectedPolygon arrow appears
                if (item.Index <= selected.Index)
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Executes the undo/redo when the user clicks on an list box item
        /// </summary>
        /// <param name="sender"> this list box item</param>
        /// <param name="e">unused </param>
        private void ListBoxItem_MouseDown(object sender, MouseEventArgs e)
        {
            UndoRedoItem undoRedoItem = (sender as ListBoxItem).DataContext as UndoRedoItem;

            // Close the popup
            this.PopupAnimation = PopupAnimation.None;
            this.IsOpen = false;

            undoRedoItem.ExecuteUndoRedo();
        }

        /// <summary>
        /// Helper method to handle the opened event of the Popup control
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Popup_Opened(object sender, EventArgs e)
        {
            // Set the popup animation to normal once, to allow the popup to animate when it opens.
            // This property will be set to false/None in the code-behind when the user 
            // selects an item (because this popup closes immediately).
            this.PopupAnimation = PopupAnimation.Fade;
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
