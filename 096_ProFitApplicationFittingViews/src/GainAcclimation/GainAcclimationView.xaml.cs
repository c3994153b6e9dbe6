/*
 * Code-behind for the gain acclimation view. Mouse enter and leave on the experience level and
 * starting level buttons turn the preview flag of the bound choice on and off. A click on a
 * starting level button records the chosen position through data tracking.
 */
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    public partial class GainAcclimationView : UserControl
    {
        public GainAcclimationView()
        {
            InitializeComponent();
        }

        #region Event Handlers
        private void ExperienceLevelButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            var button = (FrameworkElement) sender;
            // WPF gives a container that has been detached from its items a placeholder
            // DataContext whose text is {DisconnectedItem}. That object is not an
            // IOptionAdjustmentChoice, so the handler returns before the cast.
            if(button.DataContext.ToString().Contains("DisconnectedItem"))
            {
                return;
            }
            ((IOptionAdjustmentChoice)button.DataContext).IsSelectionPreviewed = true;
        }

        private void ExperienceLevelButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            var button = (FrameworkElement)sender;
            if (button.DataContext.ToString().Contains("DisconnectedItem"))
            {
                return;
            }
            ((IOptionAdjustmentChoice)button.DataContext).IsSelectionPreviewed = false;
        }

        private void StartinglevelButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ((IOptionAdjustmentChoice)((FrameworkElement)sender).DataContext).IsSelectionPreviewed = true;
        }

        private void StartinglevelButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ((IOptionAdjustmentChoice)((FrameworkElement)sender).DataContext).IsSelectionPreviewed = false;
        }

        private void StartinglevelButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (FrameworkElement)sender;
            var option = (NGIOptionAdjustmentChoice<int>)button.DataContext;
            // Only a real change is tracked: clicking the choice that is already selected, or a
            // disabled button, records nothing.
            if (!option.IsSelected && button.IsEnabled)
            {
                TrackData.TrackAutoAccStartSetting(option.Position);
            }
        }
        #endregion

    }
}
