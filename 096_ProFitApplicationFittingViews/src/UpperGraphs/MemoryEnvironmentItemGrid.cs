/*
 * Makes a grid whose data context is an option adjustment choice act as a clickable, hoverable
 * item. A click selects the choice and records the change for tracking, and hovering turns the
 * choice's selection preview on and off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ProFit.DataTracking;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(MemoryEnvironmentItemGrid))]
    public class MemoryEnvironmentItemGrid : Grid
    {
        /// <summary>
        /// Handled in the tunneling preview phase, so selection happens before child elements
        /// handle the click.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            IOptionAdjustmentChoice modelItemThatWasClicked = DataContext as IOptionAdjustmentChoice;

            // Choices that own a child adjustment are neither selected nor tracked here. Any other
            // data context type is ignored, but the base handler still runs.
            if (modelItemThatWasClicked != null && modelItemThatWasClicked.ChildAdjustment == null)
            {
                modelItemThatWasClicked.IsSelected = true;
                TrackData.TrackMemoryChanged(modelItemThatWasClicked.ID.ToString(), "Environment Baloons");
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Enter and leave work as a pair, so a preview set on entry is cleared on exit.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            IOptionAdjustmentChoice modelItemThatWasClicked = DataContext as IOptionAdjustmentChoice;
            if (modelItemThatWasClicked != null)
            {
                modelItemThatWasClicked.IsSelectionPreviewed = true;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            IOptionAdjustmentChoice modelItemThatWasClicked = DataContext as IOptionAdjustmentChoice;
            if (modelItemThatWasClicked != null)
            {
                modelItemThatWasClicked.IsSelectionPreviewed = false;
            }
            base.OnMouseLeave(e);
        }
    }
}
