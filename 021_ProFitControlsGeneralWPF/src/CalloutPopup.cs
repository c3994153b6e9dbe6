/*
 * Popup that, when opened, records in LivePlacement which side of a reference point it actually
 * appeared on. The reference point is the mouse position, or the placement target's top-left
 * corner when mouse use is turned off. If the mouse is not used and there is no target,
 * LivePlacement is left unchanged. The child's top-left screen position is compared with the
 * reference point, and base.OnOpened runs last so Opened handlers see the updated value.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ProFit.Controls.General.WPF
{
    public class CalloutPopup : TopMostNoActivatePopup
    {
        /// <summary>
        /// Only Left, Right, Top and Bottom placements update this; any other Placement keeps the
        /// previous value, starting from Bottom.
        /// </summary>
        public static readonly DependencyProperty LivePlacementProperty =
            DependencyProperty.Register(nameof(LivePlacement), typeof(PlacementMode), typeof(CalloutPopup),
                new FrameworkPropertyMetadata(PlacementMode.Bottom));

        public static readonly DependencyProperty IsMousePositionUsedInDeterminingPlacementProperty =
            DependencyProperty.Register(nameof(IsMousePositionUsedInDeterminingPlacement), typeof(bool), typeof(CalloutPopup),
                new FrameworkPropertyMetadata(true));

        #region Constructor

        public CalloutPopup()
        {
        }

        #endregion

        #region Public Properties

        public PlacementMode LivePlacement
        {
            get => (PlacementMode) GetValue(LivePlacementProperty);
            set => SetValue(LivePlacementProperty, value);
        }

        public bool IsMousePositionUsedInDeterminingPlacement
        {
            get => (bool) GetValue(IsMousePositionUsedInDeterminingPlacementProperty);
            set => SetValue(IsMousePositionUsedInDeterminingPlacementProperty, value);
        }
        #endregion

        #region Protected Methods

        protected override void OnOpened(EventArgs e)
        {
            Point target;

            if (IsMousePositionUsedInDeterminingPlacement)
            {
                // The mouse position relative to the popup is converted to screen coordinates so
                // it can be compared with the child's screen point.
                target = PointToScreen(Mouse.GetPosition(this));
            }
            else if (PlacementTarget != null)
            {
                target = PlacementTarget.PointToScreen(new Point(0, 0));
            }
            else
            {
                base.OnOpened(e);
                return;
            }

            // Needs a Child that is already connected to a presentation source, because
            // PointToScreen works in screen space.
            var popup = Child.PointToScreen(new Point(0, 0));

            switch (Placement)
            {
                case PlacementMode.Right:
                case PlacementMode.Left:
                    // Example: target X 400 and popup X 350 gives Left. Equal X gives Right, but
                    // equal Y in the vertical case below gives Top.
                    if (popup.X < target.X)
                        LivePlacement = PlacementMode.Left;
                    else if (popup.X >= target.X)
                        LivePlacement = PlacementMode.Right;
                    break;
                case PlacementMode.Bottom:
                case PlacementMode.Top:
                    if (popup.Y <= target.Y)
                        LivePlacement = PlacementMode.Top;
                    else if (popup.Y > target.Y)
                        LivePlacement = PlacementMode.Bottom;
                    break;
            }

            base.OnOpened(e);
        }
        #endregion
    }
}
