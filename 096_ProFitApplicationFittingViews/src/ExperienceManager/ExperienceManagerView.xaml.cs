/*
 * Code-behind for the experience manager view, plus a one-way converter that appends a localized,
 * lower-cased months label to a value. The mouse handlers toggle the preview flag on the option
 * choice bound to the hovered button, setting it on enter and clearing it on leave. The
 * starting-level click handler records a data-tracking event for the chosen position.
 */
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    public class TotalDurationConverter : IValueConverter
    {
        /// <summary>
        /// A non-string value becomes null, leaving just the space and the label. For example, "6"
        /// with a translation of "Months" gives "6 months"; if no translation comes back, the
        /// result is the value followed by a space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var valueString = value as string;
            var monthString = UITranslator.GetString(ProFitStringKeys.Adjustments_Label_Months);
            return $"{valueString} {monthString?.ToLower(System.Globalization.CultureInfo.CurrentUICulture)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way only; a two-way binding through this converter throws on
            // write-back.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Interaction logic for ExperienceManagerView.xaml
    /// </summary>
    public partial class ExperienceManagerView
    {
        public ExperienceManagerView()
        {
            InitializeComponent();
        }

        private void ExperienceLevelButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;

            // When WPF detaches an item container, its DataContext becomes the DisconnectedItem
            // sentinel. Without this check, the cast below would throw for a mouse event that
            // arrives during that window.
            if (fe.DataContext.ToString().Contains("DisconnectedItem"))
            {
                return;
            }

            var optionAdjustmentChoice = (IOptionAdjustmentChoice)fe.DataContext;

            optionAdjustmentChoice.IsSelectionPreviewed = true;
        }

        private void ExperienceLevelButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;

            if (fe.DataContext.ToString().Contains("DisconnectedItem"))
            {
                return;
            }

            var optionAdjustmentChoice = (IOptionAdjustmentChoice)fe.DataContext;

            optionAdjustmentChoice.IsSelectionPreviewed = false;
        }

        private void StartinglevelButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            var optionAdjustmentChoice = (IOptionAdjustmentChoice)((FrameworkElement)sender).DataContext;

            optionAdjustmentChoice.IsSelectionPreviewed = true;
        }

        private void StartinglevelButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            var optionAdjustmentChoice = (IOptionAdjustmentChoice)((FrameworkElement)sender).DataContext;

            optionAdjustmentChoice.IsSelectionPreviewed = false;
        }

        private void StartinglevelButton_Click(object sender, RoutedEventArgs e)
        {
            var fe = (FrameworkElement)sender;
            var choice = (NGIOptionAdjustmentChoice<int>)fe.DataContext;

            // Only a change of level is tracked: clicking the level that is already selected, or a
            // disabled button, records nothing. The cast requires the choice to be integer-valued.
            if(!choice.IsSelected && fe.IsEnabled)
            {
                TrackData.TrackAutoAccStartSetting(choice.Position);
            }
        }
    }
}
