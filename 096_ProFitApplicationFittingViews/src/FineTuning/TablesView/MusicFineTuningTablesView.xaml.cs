/*
 * Handles mouse events for the music fine-tuning tables view. Entering or leaving a cell, cell
 * group, channel-group subheader, column header or All/Loud/Soft button turns hover selection on
 * or off for the matching cells. Each enter handler sets HoverSelectionChangesOnlyFlag on the page
 * view model's selection manager before changing hover state. Group-wide changes are wrapped in
 * the manager's suppress-selection-changed context. Most cell and header handlers cast their
 * sender and DataContext inside a try block whose catch is empty, so content of an unexpected type
 * leaves hover state unchanged. A mouse press directly on the outer grid clears the selection.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingViews.TableView;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    /// <summary>
    /// Interaction logic for MusicFineTuningTablesView.xaml
    /// </summary>
    public partial class MusicFineTuningTablesView
    {
        public MusicFineTuningTablesView()
        {
            // Loads the XAML-defined elements, including _outerGrid used by the mouse-down
            // handler.
            InitializeComponent();
        }

        void OnCellMouseEnter(object sender, MouseEventArgs e)
        { 
            try
            {
                // Both casts throw InvalidCastException if the sender or DataContext is of another
                // type, and the empty catch then swallows it.
                var cc = (ContentControl)sender;
                var vm = (FineTuningTablesViewModel)DataContext;
                vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
                // Gain cells carry hover state in their CellSelectionInfo, while compression-ratio
                // cells carry it themselves; content of any other type is left untouched.
                if (cc.Content is SingleCellViewModel scvm) 
                {
                    scvm.CellSelectionInfo.HoverSelected = true;
                }
                else if (cc.Content is SingleCompressionRatioCellViewModel scrvm)
                {
                    scrvm.HoverSelected = true;
                } 
            } 
            catch {}
        }

        void OnCellMouseLeave(object sender, MouseEventArgs e)
        { 
            try
            {
                var cc = (ContentControl)sender;
                var vm = (FineTuningTablesViewModel)DataContext;
                vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
                if (cc.Content is SingleCellViewModel scvm) 
                {
                    scvm.CellSelectionInfo.HoverSelected = false;
                }
                else if (cc.Content is SingleCompressionRatioCellViewModel scrvm)
                {
                    scrvm.HoverSelected = false;
                } 
            }
            catch {}
        }

        void OnCellGroupMouseEnter(object sender, MouseEventArgs e)
        { 
            try
            {
                // A direct cast, so content that is not an IGroupCellViewModel throws and ends the
                // handler through the catch.
                var ccell = (IGroupCellViewModel)((ContentControl)sender).Content;

                var vm = (FineTuningTablesViewModel)DataContext;
                vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
                // The using block disposes the suppress context when the group update ends,
                // including when it throws.
                using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    ccell.SetHoverSelectEnable(true);
                }
            }
            catch { }
        }

        void OnCellGroupMouseLeave(object sender, MouseEventArgs e)
        { 
            try
            {
                var ccell = (IGroupCellViewModel)((ContentControl)sender).Content;

                var vm = (FineTuningTablesViewModel)DataContext;
                vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
                using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    ccell.SetHoverSelectEnable(false);
                }
            }
            catch { }
        }

        void OnGroupSubHeaderMouseEnter(object sender, MouseEventArgs e)
        { 
            try
            {
                var cgroup = (ChannelGroup)((ContentControl)sender).Content;
                var vm = (FineTuningTablesViewModel)DataContext;
                vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
                using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    // Walks every channel of the group and then every cell of each channel, so the
                    // whole group is hover-selected in one step.
                    cgroup.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(chanSI =>
                    {
                        chanSI.CellSelectionInfos.ForEach(csi =>
                        {
                            csi.HoverSelected = true;
                        });
                    });
                }
            }
            catch { }
        }

        void OnGroupSubHeaderMouseLeave(object sender, MouseEventArgs e)
        { 
            try
            {
                var cgroup = (ChannelGroup)((ContentControl)sender).Content;
                var vm = (FineTuningTablesViewModel)DataContext;
                vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
                using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    cgroup.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(chanSI =>
                    {
                        chanSI.CellSelectionInfos.ForEach(csi =>
                        {
                            csi.HoverSelected = false;
                        });
                    });
                }
            }
            catch { }
        }

        void OnColumnHeaderMouseEnter(object sender, MouseEventArgs e)
        { 
            try
            {
                // A column header's content is a Channel, so all of that channel's cells change
                // together.
                var column = (Channel)((ContentControl)sender).Content;
                var vm = (FineTuningTablesViewModel)DataContext;
                vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
                using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    column.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi =>
                    {
                        csi.HoverSelected = true;   
                    });
                }
            }
            catch { }
        }

        void OnColumnHeaderMouseLeave(object sender, MouseEventArgs e)
        { 
            try
            {
                var column = (Channel)((ContentControl)sender).Content;
                var vm = (FineTuningTablesViewModel)DataContext;
                vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
                using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    column.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi =>
                    {
                        csi.HoverSelected = false;
                    });
                }
            }
            catch { }
        }

        void AllButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // The flag goes on the page's view model, while the hover change goes to the button's
            // own DataContext. That DataContext must be a DualCompressionFittingViewModel, and
            // with no try block here a mismatch throws.
            var vm = (FineTuningTablesViewModel)DataContext;
            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            ((DualCompressionFittingViewModel)((FrameworkElement)sender).DataContext).HoverSelectAllGainCells(true);
        }

        void AllButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ((DualCompressionFittingViewModel)((FrameworkElement)sender).DataContext).HoverSelectAllGainCells(false);
        }

        void LoudButton_MouseEnter(object sender, MouseEventArgs e)
        {
            var vm = (FineTuningTablesViewModel)DataContext;
            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            ((DualCompressionFittingViewModel)((FrameworkElement)sender).DataContext).HoverSelectAllCellsOnRow(CurveInputLevel.Loud, true);
        }

        void LoudButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ((DualCompressionFittingViewModel)((FrameworkElement)sender).DataContext).HoverSelectAllCellsOnRow(CurveInputLevel.Loud, false);
        }

        void SoftButton_MouseEnter(object sender, MouseEventArgs e)
        {
            var vm = (FineTuningTablesViewModel)DataContext;
            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            ((DualCompressionFittingViewModel)((FrameworkElement)sender).DataContext).HoverSelectAllCellsOnRow(CurveInputLevel.Soft, true);
        }

        void SoftButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ((DualCompressionFittingViewModel)((FrameworkElement)sender).DataContext).HoverSelectAllCellsOnRow(CurveInputLevel.Soft, false);
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press whose original source is the grid itself clears the selection; presses
            // on cells or headers inside it have other original sources and keep it.
            if (e.OriginalSource.Equals(_outerGrid)) DeselectAllCells();
        }

        private void DeselectAllCells()
        {
            var viewModel = (FineTuningTablesViewModel) DataContext;
            // Cells are deselected before the up/down button recalculation, so that recalculation
            // sees the emptied selection.
            viewModel.DualCompressionFittingViewModel.FineTuningSelectionManager.DeselectAllCells();
            viewModel.DualCompressionFittingViewModel.RecalcSelectedCellsForUpDownButton();
        }
    }
}
