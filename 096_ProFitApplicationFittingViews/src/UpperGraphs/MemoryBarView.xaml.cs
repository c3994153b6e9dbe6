using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.FittingViews.Memories;
using ProFit.Application.FittingViews.AdjustmentBinding;


namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    ///     Interaction logic for MemoryBarView.xaml
    /// </summary>
    public partial class MemoryBarView : UserControl
    {
        public MemoryBarView()
        {
            InitializeComponent();
        }

        #region Environment Selector methods
        private EnvironmentName _leftID;
        private EnvironmentName _rightID;

        /// <summary>
        /// The close is queued at Background priority so it runs after the pending work of this
        /// data context change, and the drop-down ends up closed even when it was opened by touch.
        /// </summary>
        private void envCombo_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //close the drop down after the command is executed.
            //This is so that the combobox drop down in envelope mode closes even when the 
            //command is complete. This is required for touch on CA8830. 
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        (sender as ComboBox).IsDropDownOpen = false;
                    }
                ), DispatcherPriority.Background);
        }

        /// <summary>
        /// Compares the selections captured when the drop-down opened with the ones now selected,
        /// and tracks at most one memory change for each close.
        /// </summary>
        private void envCombo_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            BinauralOptionAdjustmentCompositeViewModel vm = cb.DataContext as BinauralOptionAdjustmentCompositeViewModel;

            // when switching from manageMemories to ManualMemory the Right graph or left graph could be defunct since one of the type could
            // be different to manage Memories from ManualMemory.
            // for e.g. leftEnvironmentViewModel type - BinauralOptionAdjustmentCompositeViewModel while the rightEnvironmentViewModel type - OptionAdjustmentViewModel.
            if (vm == null)
            {
                return;
            }

            // These stay null when a side has no adjustment, has no selection, or its choice is
            // not an environment choice.
            EnvironmentName rightID = null;
            if (vm.RightAdjustment != null && vm.RightAdjustment.SelectedChoice != null)
            {
                rightID = (vm.RightAdjustment.SelectedChoice as NGIOptionAdjustmentChoice<EnvironmentName>)?.Position;
            }
            EnvironmentName leftID = null;
            if (vm.LeftAdjustment != null && vm.LeftAdjustment.SelectedChoice != null)
            {
                leftID = (vm.LeftAdjustment.SelectedChoice as NGIOptionAdjustmentChoice<EnvironmentName>)?.Position;
            }

            // A left change takes precedence over a right one. When both sides changed in the same
            // close, only the left change is tracked.
            if (leftID != null && _leftID != leftID)
            {
                DataTracking.TrackData.TrackMemoryChanged(leftID.ToString(), "Memory screens");
            }
            else if (rightID != null && _rightID != rightID)
            {
                DataTracking.TrackData.TrackMemoryChanged(rightID.ToString(), "Memory screens"); 
            }
        }

        // capture mode on opening the dropdown to capture the user input of memory change . 
        private void envCombo_DropDownOpened(object sender, EventArgs e)
        {
            // Both values are reset first, so a context that is not binaural leaves nothing stale
            // for the next close to compare against.
            _leftID = null;
            _rightID = null;
            ComboBox cb = sender as ComboBox;
            BinauralOptionAdjustmentCompositeViewModel vm = cb.DataContext as BinauralOptionAdjustmentCompositeViewModel;
            if (vm == null)
            {
                return;
            }

            if (vm.RightAdjustment != null && vm.RightAdjustment.SelectedChoice != null)
            {
                _rightID = (vm.RightAdjustment.SelectedChoice as NGIOptionAdjustmentChoice<EnvironmentName>)?.Position;
            }
            if (vm.LeftAdjustment != null && vm.LeftAdjustment.SelectedChoice != null)
            {
                _leftID = (vm.LeftAdjustment.SelectedChoice as NGIOptionAdjustmentChoice<EnvironmentName>)?.Position;
            }
        }
        #endregion
        private void frameworkElement_MouseEvent(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // The search covers only five levels below the parent, so any marquee text nested
            // deeper never receives the forwarded event.
            var treeItems = (sender as FrameworkElement)?.Parent.FindVisualDescendants<MarqueeTextBlock>(5); //5 levels deep for performance and efficiency
            treeItems?.ForEach(mtb =>
                {
                    // The same enter or leave event args are re-raised on each marquee text block
                    // found.
                    mtb.RaiseEvent(e);
                });
        }

    }
}
