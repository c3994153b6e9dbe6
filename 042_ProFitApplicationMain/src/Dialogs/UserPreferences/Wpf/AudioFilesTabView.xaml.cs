#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ProFit.Application.GlobalViews.AudioFiles;

#endregion

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{

    /// <summary>
    /// Interaction logic for AudioFilesTabView.xaml
    /// </summary>
    public partial class AudioFilesTabView
    {

        /// <summary>
        /// Flag to ensure the two list views do not update each other.  If not then there is an infinite loop
        /// </summary>
        private static bool _selectionIsChanging;

        /// <summary>
        /// when the user selects an audio file we need to record it
        /// this is used when the user selects a large range of audio files
        /// </summary>
        private static AudioFile _previousAudioFile;

        /// <summary>
        /// initializes a new instance of the AudioFilesTabView class
        /// </summary>
        public AudioFilesTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// when we change categories get the files for that category
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">SelectionChanged e</param>
        private void CategoryListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((AudioFilesTabViewModel)DataContext).RefreshAudioFiles();
        }

        /// <summary>
        /// when the user selects file in the list box view them to our internal list view
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">SelectionChanged e</param>
        private void AudioFileListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-entry guard: the Add/Clear calls below raise this same handler again, and without
            // this return each nested call would rewrite the selection while the outer call is
            // still working on it.
            if (_selectionIsChanging)
            {
                return;
            }

            // The try/finally resets the flag even if a cast or index throws, so later selection
            // changes are not ignored for good.
            try
            {
                _selectionIsChanging = true;

                // A change that only removes items means the last selected file was deselected; it
                // is put back so the selection never becomes empty.
                if (e.AddedItems.Count == 0 && e.RemovedItems.Count > 0)
                {
                    // make sure there is at least one item selected
                    // currently the main manager does not handle the case where no audio
                    // files have been selected

                    ((ListView)sender).SelectedItems.Add(e.RemovedItems[0]);
                    e.Handled = true;
                }
                else
                {
                    var selectedFiles = ((ListView)sender).SelectedItems;
                    // control and shift have different behaviors
                    // control == end selected items with first item clicked
                    // shift == add all items as selected
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // get the index of clicked item and previously clicked item
                        var firstItem = 0;
                        // Both ends default to index 0, so a shift-click with no previously
                        // clicked file selects from the top of the list down to the clicked file.
                        var lastItem = 0;
                        // The previous file is kept in a static field, so it is shared by every
                        // instance of this view and outlives a category change.
                        if (_previousAudioFile != null)
                        {
                            firstItem = ((ListView)sender).Items.IndexOf(_previousAudioFile);
                        }

                        if (e.AddedItems.Count > 0)
                        {
                            lastItem = ((ListView)sender).Items.IndexOf(e.AddedItems[0]);
                        }

                        // IndexOf returns -1 when the previous file is not in the current list,
                        // for example after a category switch, and the range then shrinks to the
                        // clicked item alone.
                        if (firstItem < 0)
                        {
                            // the previously clicked item is not in this list
                            firstItem = lastItem;
                        }

                        // Shift without Ctrl replaces the selection with the range, while
                        // Shift+Ctrl adds the range to what is already selected.
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            // not in multiple select mode so clear all the other selections
                            ((ListView)sender).SelectedItems.Clear();
                        }

                        // Swapping the ends lets the range run upward or downward; with the
                        // previous file at index 7 and a click at index 2, items 2 to 7 are
                        // selected.
                        if (firstItem > lastItem)
                        {
                            // if user clicked before the previous click range
                            // then flip the numbers so user can select a
                            // range either above or below
                            var temp = firstItem;
                            firstItem = lastItem;
                            lastItem = temp;
                        }

                        // iterate the range of items and add them to the selected list
                        // this will add them to the item list for the view
                        for (var i = firstItem; i <= lastItem; i++)
                        {
                            // Because of the re-entry guard, the Add calls in this loop do not run
                            // the handler again.
                            if (!((ListView)sender).SelectedItems.Contains(((ListView)sender).Items[i]))
                            {
                                // only add the item if it isn't already there
                                // there were errors where a clicked item wasn't added to the list
                                // this was causing errors in the backend part
                                ((ListView)sender).SelectedItems.Add(((ListView)sender).Items[i]);
                            }
                        }
                    }

                    // if neither key is down clear the selection
                    else if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        // not in multiple select mode so clear all the other selections
                        ((ListView)sender).SelectedItems.Clear();
                        // A plain click leaves only the clicked file selected, even though the
                        // list is in Multiple selection mode.
                        if (e.AddedItems.Count > 0)
                        {
                            ((ListView)sender).SelectedItems.Add(e.AddedItems[0]);
                        }
                    }

                    // send the audio files to the vm
                    var viewModel = (AudioFilesTabViewModel)DataContext;
                    // The selection is read again because the Clear and Add calls above have
                    // changed it since it was first read.
                    selectedFiles = ((ListView)sender).SelectedItems;
                    viewModel.SetSelectedAudioFiles(selectedFiles);

                    // The manager gets its own List copy, so later changes to the ListView's live
                    // SelectedItems collection do not change what the manager holds.
                    var selectedAudioFiles = new System.Collections.Generic.List<AudioFile>();
                    // now handle the actual backend selected files
                    foreach (AudioFile file in selectedFiles)
                    {
                        selectedAudioFiles.Add(file);
                    }

                    // set the manager
                    AudioFilesManagementManager.Instance.SelectedAudioFiles = selectedAudioFiles;

                    // The anchor moves only when something was added, so a deselect keeps the
                    // previous anchor for the next shift-click.
                    if (e.AddedItems.Count > 0)
                    {
                        // record the last audio file selected
                        _previousAudioFile = (AudioFile)e.AddedItems[0];
                    }
                }
            }
            finally
            {
                _selectionIsChanging = false;
            }
        }

        /// <summary>
        /// Keeps the clicked toggle button checked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs e</param>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as ToggleButton).IsChecked = true;
        }
    }
}
