/*
 * Keeps an expandable navigation rail open only while the user is working inside it. Checking
 * MenuToggleButton captures the mouse for the rail's whole subtree, and unchecking releases that
 * capture. While the rail is open, any of these sets the toggle back to false: a mouse down
 * outside, a click on a button other than the toggle or PatientButton, focus or capture moving
 * outside the rail, or a bubble tip that hides on click. Ancestry checks through the visual or
 * logical tree decide whether focus or capture still belongs to this rail.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.GlobalViews.Navigation
{
    /// <summary>
    /// Interaction logic for NavRail.xaml
    /// </summary>
    public partial class NavRail
    {
        public NavRail()
        {
            InitializeComponent();

            // PatientButton toggles the menu itself. NavRail_Click skips it as an original source,
            // so the same click does not undo this toggle.
            PatientButton.Click += (s, e) =>
            {
                MenuToggleButton.IsChecked = !MenuToggleButton.IsChecked;
            };

            MenuToggleButton.Checked += MenuToggleButton_Checked;
            MenuToggleButton.Unchecked += MenuToggleButton_Unchecked;

            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(NavRail_Click));
            // Registered with handledEventsToo so that the re-capture still happens when a child,
            // such as a button, has already marked the mouse up handled.
            AddHandler(MouseUpEvent, new RoutedEventHandler(NavRail_MouseUp), true);
            AddHandler(LostFocusEvent, new RoutedEventHandler(NavRail_LostFocus));
            AddHandler(BubbleTipTarget.BubbleTipShownEvent, new RoutedEventHandler(NavRail_BubbleTipShown));
        }

        /// <summary>
        /// Handles the lost focus event and collapses the nav rail if the visual root is not focused.
        /// </summary>
        private void NavRail_LostFocus(object sender, RoutedEventArgs e)
        {
            // The new focus is looked up at the visual root. When nothing is focused the result is
            // treated as outside the rail.
            var newFocus = FocusManager.GetFocusedElement(WPFUtilities.FindVisualRoot(this)) as DependencyObject;

            if (newFocus == null || !IsNavRailParentOf(newFocus))
            {
                MenuToggleButton.IsChecked = false;
            }
        }

        private void MenuToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            BeginMouseCapturing();
        }

        private void MenuToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            EndMouseCapturing();
        }

        private void NavRail_Click(object sender, RoutedEventArgs e)
        {
            // Any click other than on the menu toggle or patient button collapses the nav rail
            if (e.OriginalSource != MenuToggleButton && e.OriginalSource !=PatientButton)
            {
                MenuToggleButton.IsChecked = false;
            }
        }

        private void NavRail_MouseUp(object sender, RoutedEventArgs e)
        {
           // IsChecked is a nullable bool, so comparing with true excludes both false and null.
           if(MenuToggleButton.IsChecked == true)
            {
                // Re-capture the mouse to overcome cases where a child element steals focus away
                // such as content control on the menu grid rendering it's children after click.
                BeginMouseCapturing();
            }
        }

        /// <summary>
        /// Collapses the menu when a bubble tip is opened.
        /// </summary>
        /// <remarks>
        /// The bubble tip needs focus to work correctly and therefore bubble tips will trigger the collapsing
        /// of the nav rail via the lost focus event. Also, bubble tips don't themselves cause the mouse to
        /// be released. For example, navigating mouse over a bubble tip of the NavRail with the mouse down
        /// triggers a nav click event that should have collapsed the nav rail.
        /// </remarks>
        private void NavRail_BubbleTipShown(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is BubbleTipTarget bubbleTipTarget && bubbleTipTarget.HideOnClick)
            {
                MenuToggleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// This handler is only attached while BeginMouseCapturing holds subtree capture, and that
        /// capture routes a press outside the rail here.
        /// </summary>
        private void NavRail_PreviewMouseDownOutsideCapturedElement(object sender, MouseButtonEventArgs e)
        {
            // A mouse down outside the nav rail collapses it
            MenuToggleButton.IsChecked = false;
        }

        protected override void OnIsMouseCapturedChanged(DependencyPropertyChangedEventArgs e)
        {
            // It is acceptable that screens that perform MessageBox.Show will also cause the nav rail
            // to collapse.
            if (!(Mouse.Captured is DependencyObject newCapturedObject) || !IsNavRailParentOf(newCapturedObject))
            {
                MenuToggleButton.IsChecked = false;
            }

            base.OnIsMouseCapturedChanged(e);
        }

        private void BeginMouseCapturing()
        {
            // The check keeps the outside-click handler from being added twice when
            // NavRail_MouseUp re-captures while this rail already holds capture.
            if (Mouse.Captured != this)
            {
                Mouse.Capture(this, CaptureMode.SubTree);
                AddHandler(Mouse.PreviewMouseDownOutsideCapturedElementEvent,
                    new MouseButtonEventHandler(NavRail_PreviewMouseDownOutsideCapturedElement),
                    true);
            }
        }

        private void EndMouseCapturing()
        {
            ReleaseMouseCapture();
            RemoveHandler(Mouse.PreviewMouseDownOutsideCapturedElementEvent,
                new MouseButtonEventHandler(NavRail_PreviewMouseDownOutsideCapturedElement));
        }

        /// <summary>
        /// Requires DataContext to be a NavViewModel, because the direct cast throws otherwise.
        /// </summary>
        private void navRailAlertIcon_Storyboard_Completed(object sender, EventArgs e)
        {
            ((NavViewModel) DataContext).HasNewWarnings = false;
        }

        private bool IsNavRailParentOf(DependencyObject element)
        {
            // Visual elements are looked up through the visual tree, all others through the logical tree.
            return element is Visual || element is Visual3D
                ? WPFUtilities.FindVisualAncestorByType<NavRail>(element) == this
                : WPFUtilities.FindLogicalAncestorByType<NavRail>(element) == this;
        }
    }
}
