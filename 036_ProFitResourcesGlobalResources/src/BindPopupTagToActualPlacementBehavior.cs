/*
 * Adds an attached boolean property that, when true on a Popup, records in its Tag the side on
 * which the popup actually opened relative to its placement target. Turning it on subscribes
 * Popup_Opened; turning it off unsubscribes and clears Tag. On each open, the screen positions of
 * the child's and the target's top-left corners are compared along the axis of the requested
 * Placement, so a popup that opened on the opposite side reports that side.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ProFit.Resources.GlobalResources;

public static class BindPopupTagToActualPlacementBehavior
{
    public static readonly DependencyProperty BindPopupTagToActualPlacementProperty =
        DependencyProperty.RegisterAttached(
            "BindPopupTagToActualPlacement",
            typeof(bool),
            typeof(Popup),
            new FrameworkPropertyMetadata(false, OnBindPopupTagToActualPlacementChanged));

    public static void SetBindPopupTagToActualPlacement(DependencyObject obj, bool value)
    {
        obj.SetValue(BindPopupTagToActualPlacementProperty, value);
    }

    public static bool GetBindPopupTagToActualPlacement(DependencyObject obj)
    {
        return (bool)obj.GetValue(BindPopupTagToActualPlacementProperty);
    }

    private static void OnBindPopupTagToActualPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Popup pop)
        {
            return;
        }

        // The change callback runs only when the value actually changes, so setting true again
        // does not attach a second handler.
        if (GetBindPopupTagToActualPlacement(pop))
        {
            pop.Opened += Popup_Opened;
        }
        else
        {
            pop.Opened -= Popup_Opened;
            pop.Tag = null;
        }
    }

    private static void Popup_Opened(object? sender, EventArgs e)
    {
        if (sender is Popup pop)
        {
            // Both corners are converted to screen coordinates so that popup and target positions
            // are comparable even though they live in different visual trees.
            var childPoint = pop.Child.PointToScreen(new Point(0, 0));
            // Requires PlacementTarget and Child to be set; otherwise this throws.
            var placementTargetPoint = pop.PlacementTarget.PointToScreen(new Point(0, 0));

            if (pop.Placement is PlacementMode.Top or PlacementMode.Bottom)
            {
                // With Placement Bottom, a target at screen Y 500 and a child opening at Y 300,
                // Tag becomes Top.
                if (childPoint.Y < placementTargetPoint.Y)
                {
                    pop.Tag = PlacementMode.Top;
                }
                else
                {
                    pop.Tag = PlacementMode.Bottom;
                }
            }
            else if (pop.Placement is PlacementMode.Left or PlacementMode.Right)
            {
                if (childPoint.X < placementTargetPoint.X)
                {
                    pop.Tag = PlacementMode.Left;
                }
                else
                {
                    pop.Tag = PlacementMode.Right;
                }
            }
            else
            {
                // Any other placement mode, such as Center or Mouse, leaves Tag null.
                pop.Tag = null;
            }
        }
    }
}
