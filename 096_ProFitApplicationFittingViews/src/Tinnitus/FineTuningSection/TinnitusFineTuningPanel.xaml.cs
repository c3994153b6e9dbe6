/*
 * Code-behind for the tinnitus fine-tuning panel, which holds a right and a left tinnitus table
 * control. On Loaded it looks up an UpDownControl inside each table and stores both in fields that
 * all handlers share. It then subscribes to their IsEnabledChanged, and Unloaded removes those
 * subscriptions again. Mouse enter and leave handlers on cells, cell groups, group sub-headers,
 * column headers and the All button set or clear HoverSelected on the matching selection infos.
 * They reach the selection manager through a DataContext that must be a
 * TinnitusFineTuningPanelViewModel. A mouse down directly on the outer grid clears the selection,
 * and each mouse down reaching the handler hides and refocuses the up-down controls.
 */
using System;
using Zenrovio.Shared.Controls.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ProFit.Application.FittingViews.TableView;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.Tinnitus.FineTuningSection
{
    /// <summary>
    /// Interaction logic for TinnitusFineTuningPanel.xaml
    /// </summary>
    public partial class TinnitusFineTuningPanel : UserControl
    {
        #region private members
        /// <summary>
        /// Set on Loaded from the right table control and null when none is found, so every use is
        /// null-checked; it is not cleared on Unloaded, which lets that handler detach from the
        /// same instance.
        /// </summary>
        private UpDownControl _rightUpDownControl;
        private UpDownControl _leftUpDownControl;
        #endregion

        /// <summary>
        /// Class Constructor
        /// </summary>
        public TinnitusFineTuningPanel()
        {
            InitializeComponent();
            Loaded += TinnitusFineTuningPanel_Loaded;
            Unloaded += TinnitusFineTuningPanel_Unloaded;
        }

        /// <summary>
        /// When the panel is loaded find the 
        /// UpDownControls and hock into the is enabled event.
        /// </summary>
        private void TinnitusFineTuningPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The lookup runs on each Loaded, so a panel that is unloaded and loaded again
            // re-reads both controls after Unloaded has removed the earlier subscriptions.
            _rightUpDownControl = _rightTinnitusTableControl.FindVisualDescendantByType<UpDownControl>();
            _leftUpDownControl = _leftTinnitusTableControl.FindVisualDescendantByType<UpDownControl>();

            // Each side is checked on its own, so a table without an UpDownControl does not stop
            // the other side from being hooked.
            if (_rightUpDownControl != null)
            {
                _rightUpDownControl.IsEnabledChanged += UpDownControl_IsEnabledChanged;
            }
            if (_leftUpDownControl != null)
            {
                _leftUpDownControl.IsEnabledChanged += UpDownControl_IsEnabledChanged;
            }
        }

        /// <summary>
        /// Unhock the events
        /// </summary>
        private void TinnitusFineTuningPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches from exactly the controls Loaded subscribed to, because it uses the same
            // fields.
            if (_rightUpDownControl != null)
            {
                _rightUpDownControl.IsEnabledChanged -= UpDownControl_IsEnabledChanged;
            }
            if (_leftUpDownControl != null)
            {
                _leftUpDownControl.IsEnabledChanged -= UpDownControl_IsEnabledChanged;
            }
        }

        /// <summary>
        /// The up down controls are focused when enabled
        /// </summary>
        private void UpDownControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Deferred to Loaded priority so focus is set after the enable change has been
            // processed. Both sides are read inside the callback; a side whose control was not
            // found counts as disabled.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                bool rightUpDownControlIsEnabled = _rightUpDownControl?.IsEnabled == true;
                bool leftUpDownControlIsEnabled = _leftUpDownControl?.IsEnabled == true;

                // Either control's change runs this callback, and both sides are read. When both
                // are enabled, right is focused first and then left, so the left control ends up
                // with keyboard focus.
                if (rightUpDownControlIsEnabled)
                {
                    _rightUpDownControl?.Focus();
                }
                if (leftUpDownControlIsEnabled)
                {
                    _leftUpDownControl?.Focus();
                }
            }), DispatcherPriority.Loaded);
        }

        private void OnCellMouseEnter(object sender, MouseEventArgs e)
        {
            // The sender's Content must be a SingleCellViewModel and DataContext a
            // TinnitusFineTuningPanelViewModel; any failed cast or null in that chain is caught
            // below and the hover change is silently skipped.
            try
            {
                ProFit.Application.FittingViews.TableView.SingleCellViewModel viewModel =
                    (ProFit.Application.FittingViews.TableView.SingleCellViewModel)((ContentControl)sender).Content;
                ((TinnitusFineTuningPanelViewModel)DataContext).TinnitusTablesViewModel.TinnitusSelectionManager.HoverSelectionChangesOnlyFlag = true;
                // A single cell is written directly, without the suppression context that the
                // group handlers wrap around their batch writes.
                viewModel.CellSelectionInfo.HoverSelected = true;
            }
            catch
            {
            }
        }

        private void OnCellMouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                ProFit.Application.FittingViews.TableView.SingleCellViewModel viewModel = (ProFit.Application.FittingViews.TableView.SingleCellViewModel)((ContentControl)sender).Content;
                ((TinnitusFineTuningPanelViewModel)DataContext).TinnitusTablesViewModel.TinnitusSelectionManager.HoverSelectionChangesOnlyFlag = true;
                // Mirrors OnCellMouseEnter but clears HoverSelected; the flag is still set to true
                // rather than reset.
                viewModel.CellSelectionInfo.HoverSelected = false;
            }
            catch
            {
            }
        }

        private void OnCellGroupMouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                ProFit.Application.FittingViews.TableView.GroupCellViewModel viewModel = (ProFit.Application.FittingViews.TableView.GroupCellViewModel)((ContentControl)sender).Content;
                TinnitusFineTuningPanelViewModel dataContext = (TinnitusFineTuningPanelViewModel)this.DataContext;
                dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.HoverSelectionChangesOnlyFlag = true;
                // All HoverSelected writes for the group happen inside the context returned by
                // AcquireSuppressSelectionChangedContext, and the using block disposes it after
                // the last cell, also when a setter throws, before the catch swallows the
                // exception.
                using (dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    // One write per cell in the group: a group of three cells gets three
                    // HoverSelected writes, all inside the one context.
                    viewModel.CellGroupSelectionInfo.CellSelectionInfos.ForEach(csi => csi.HoverSelected = true);
                }
            }
            catch
            {
            }
        }

        private void OnCellGroupMouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                ProFit.Application.FittingViews.TableView.GroupCellViewModel viewModel = (ProFit.Application.FittingViews.TableView.GroupCellViewModel)((ContentControl)sender).Content;
                TinnitusFineTuningPanelViewModel dataContext = (TinnitusFineTuningPanelViewModel)this.DataContext;
                dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.HoverSelectionChangesOnlyFlag = true;
                using (dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    // Mirrors OnCellGroupMouseEnter, clearing HoverSelected on every cell of the
                    // group inside the same kind of context.
                    viewModel.CellGroupSelectionInfo.CellSelectionInfos.ForEach(csi => csi.HoverSelected = false);
                }
            }
            catch
            {
            }
        }

        private void OnGroupSubHeaderMouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                ProFit.Application.FittingViews.TableView.ChannelGroup viewModel = (ProFit.Application.FittingViews.TableView.ChannelGroup)((ContentControl)sender).Content;
                TinnitusFineTuningPanelViewModel dataContext = (TinnitusFineTuningPanelViewModel)this.DataContext;
                dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.HoverSelectionChangesOnlyFlag = true;
                using (dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    // Nested ForEach covers each channel of the group and then each cell of that
                    // channel, so a group of 2 channels with 4 cells each marks 8 cells.
                    viewModel.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(chanSI => chanSI.CellSelectionInfos.ForEach(csi => csi.HoverSelected = true));
                }
            }
            catch
            {
            }
        }

        private void OnGroupSubHeaderMouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                ProFit.Application.FittingViews.TableView.ChannelGroup viewModel = (ProFit.Application.FittingViews.TableView.ChannelGroup)((ContentControl)sender).Content;
                TinnitusFineTuningPanelViewModel dataContext = (TinnitusFineTuningPanelViewModel)this.DataContext;
                dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.HoverSelectionChangesOnlyFlag = true;
                using (dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    // Clears the same channel-by-cell set that OnGroupSubHeaderMouseEnter marked.
                    viewModel.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(chanSI => chanSI.CellSelectionInfos.ForEach(csi => csi.HoverSelected = false));
                }
            }
            catch
            {
            }
        }

        private void OnColumnHeaderMouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                ProFit.Application.FittingViews.TableView.Channel viewModel = (ProFit.Application.FittingViews.TableView.Channel)((ContentControl)sender).Content;
                TinnitusFineTuningPanelViewModel dataContext = (TinnitusFineTuningPanelViewModel)this.DataContext;
                dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.HoverSelectionChangesOnlyFlag = true;
                using (dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    // A column header stands for one channel, so every cell of that channel is
                    // marked.
                    viewModel.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi => csi.HoverSelected = true);
                }
            }
            catch
            {
            }
        }

        private void OnColumnHeaderMouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                ProFit.Application.FittingViews.TableView.Channel viewModel = (ProFit.Application.FittingViews.TableView.Channel)((ContentControl)sender).Content;
                TinnitusFineTuningPanelViewModel dataContext = (TinnitusFineTuningPanelViewModel)this.DataContext;
                dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.HoverSelectionChangesOnlyFlag = true;
                using (dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    viewModel.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi => csi.HoverSelected = false);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The flag is set through the panel's view model, but HoverSelectAllGainCells is called on
        /// the button's own DataContext, which must be a TinnitusTablesViewModel; with no try/catch
        /// here, a failed cast or a sender that is not a FrameworkElement throws.
        /// </summary>
        private void AllButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ((TinnitusFineTuningPanelViewModel)DataContext).TinnitusTablesViewModel.TinnitusSelectionManager.HoverSelectionChangesOnlyFlag = true;
            ((FittingViews.Tinnitus.TableControl.TinnitusTablesViewModel)(sender as FrameworkElement).DataContext).HoverSelectAllGainCells(true);
        }

        /// <summary>
        /// Clears the all-cells hover without setting HoverSelectionChangesOnlyFlag, unlike the
        /// enter handler.
        /// </summary>
        private void AllButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ((FittingViews.Tinnitus.TableControl.TinnitusTablesViewModel)(sender as FrameworkElement).DataContext).HoverSelectAllGainCells(false);
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // if we click anywhere within the panel then we clear the selection,
            // fix for bugs 11167 and 11275: for tinnitus and tone generator panels
            // respectively.
            // Only do this if mouse down occurred on container canvas.
            if (e.OriginalSource.Equals(_outerGrid))
            {
                // Uses the sender's DataContext, not this.DataContext, so the element carrying
                // this handler must have the panel view model as its data context.
                TinnitusFineTuningPanelViewModel dataContext = (TinnitusFineTuningPanelViewModel)(sender as FrameworkElement).DataContext;
                dataContext.TinnitusTablesViewModel.TinnitusSelectionManager.DeselectAllCells();
                // Runs after DeselectAllCells so the recalculation starts from the cleared
                // selection.
                dataContext.TinnitusTablesViewModel.RecalcSelectedCellsForUpDownButton();
            }
            // This and the following lines run on each mouse down reaching this handler, not only
            // on the outer grid; the argument is passed as given to TableControlAnimations.
            _rightUpDownControl?.BeginAnimation(UIElement.OpacityProperty, TableControlAnimations.GetHideUpDownControlAnimation(10));
            _leftUpDownControl?.BeginAnimation(UIElement.OpacityProperty, TableControlAnimations.GetHideUpDownControlAnimation(10));
            // Right is focused before left, so when both can take focus the left control keeps it.
            _rightUpDownControl?.Focus();
            _leftUpDownControl?.Focus();
        }
    }
}
