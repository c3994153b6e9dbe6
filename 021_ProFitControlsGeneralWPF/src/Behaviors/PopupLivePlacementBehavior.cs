/*
 * Reports which side a Popup actually opened on. Setting IsUsingBehavior to true subscribes to
 * Opened. On each opening the child's screen origin is compared with the popup's own, and the
 * read-only LivePlacement is set either to the requested Placement or to its opposite side.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ProFit.Controls.General.WPF.Behaviors
{
  public static class PopupLivePlacementBehavior
  {
    public static readonly DependencyProperty IsUsingBehaviorProperty =
        DependencyProperty.RegisterAttached("IsUsingBehavior", typeof(bool), typeof(PopupLivePlacementBehavior), new FrameworkPropertyMetadata(false, OnIsUsingBehaviorChanged));

    public static bool GetIsUsingBehavior(DependencyObject d)
    {
      return (bool)d.GetValue(IsUsingBehaviorProperty);
    }

    public static void SetIsUsingBehavior(DependencyObject d, bool value)
    {
      d.SetValue(IsUsingBehaviorProperty, value);
    }

    /// <summary>
    /// Acts only on Popups and only on false-to-true or true-to-false changes, keeping one Opened
    /// handler.
    /// </summary>
    static void OnIsUsingBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is Popup popup && e.NewValue != null)
      {
        if ((bool)e.NewValue && (e.OldValue == null || !(bool)e.OldValue))
        {
          popup.Opened += Popup_Opened;
        }
        else if (!(bool)e.NewValue && e.OldValue != null && (bool)e.OldValue)
        {
          popup.Opened -= Popup_Opened;
        }
      }
    }

    /// <summary>
    /// Written only through this private key, so outside code can read but not set it; Right is
    /// reported until the first opening with a side placement.
    /// </summary>
    static readonly DependencyPropertyKey LivePlacementPropertyKey =
        DependencyProperty.RegisterAttachedReadOnly("LivePlacement", typeof(PlacementMode), typeof(PopupLivePlacementBehavior), new FrameworkPropertyMetadata(PlacementMode.Right));

    public static readonly DependencyProperty LivePlacementProperty = LivePlacementPropertyKey.DependencyProperty;

    public static PlacementMode GetLivePlacement(DependencyObject d)
    {
      return (PlacementMode)d.GetValue(LivePlacementProperty);
    }

    static void SetLivePlacement(DependencyObject d, PlacementMode value)
    {
      d.SetValue(LivePlacementPropertyKey, value);
    }

    static void Popup_Opened(object sender, System.EventArgs e)
    {
      if (sender is Popup popup && popup.Child != null)
      {
        PlacementMode placement = popup.Placement;
        // PointToScreen yields device pixels, so VerticalOffset is scaled by M22, the vertical
        // DIP-to-device factor; for example, 10 at 150% scaling becomes 15.
        PresentationSource source = PresentationSource.FromVisual(popup);
        // ReSharper disable once PossibleNullReferenceException
        double offsetDeviceY = popup.VerticalOffset * source.CompositionTarget.TransformToDevice.M22;

        switch (popup.Placement)
        {
          // Example: with a popup origin at Y 400 and an offset of 15 device pixels, a child
          // origin at Y 420 exceeds 415, so Top is reported; at 410, Bottom stays.
          case PlacementMode.Bottom:
            if (popup.Child.PointToScreen(new Point(0.0, 0.0)).Y > popup.PointToScreen(new Point(0.0, 0.0)).Y + offsetDeviceY)
            {
              placement = PlacementMode.Top;
            }
            break;

          case PlacementMode.Left:
            if (popup.Child.PointToScreen(new Point(0.0, 0.0)).X > popup.PointToScreen(new Point(0.0, 0.0)).X + offsetDeviceY)
            {
              placement = PlacementMode.Right;
            }
            break;

          case PlacementMode.Right:
            if (popup.Child.PointToScreen(new Point(0.0, 0.0)).X < popup.PointToScreen(new Point(0.0, 0.0)).X + offsetDeviceY)
            {
              placement = PlacementMode.Left;
            }
            break;

          case PlacementMode.Top:
            if (popup.Child.PointToScreen(new Point(0.0, 0.0)).Y < popup.PointToScreen(new Point(0.0, 0.0)).Y + offsetDeviceY)
            {
              placement = PlacementMode.Bottom;
            }
            break;

          // Placements other than the four sides leave LivePlacement at its previous value.
          default:
            return;
        }

        SetLivePlacement(popup, placement);
      }
    }
  }
}
