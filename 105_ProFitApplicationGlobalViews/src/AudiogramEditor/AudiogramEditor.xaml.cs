/*
 * Code-behind for the modal audiogram editor dialog, which shows one graph per ear and forwards
 * user actions to the AudiogramEditorViewModel found in DataContext. A mouse click on either graph
 * is turned from pixels into frequency and level values and passed to UpdateCurveValue with that
 * graph's side. Context-menu handlers either remove one point or empty a whole curve, taking the
 * curve from the menu item's Tag, and then ask the view model to refresh its curves. Three
 * dependency properties hold view state: whether each graph shows its gradient background (both
 * start false) and whether the text input area is expanded (starts true).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ProFit.Application.FittingViews;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;

using ProFit.Controls;
using ProFit.Framework.Utils;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Framework.Components;

using Zenrovio.AudiogramModule.Data;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// Interaction logic for AudiogramEditor.xaml
    /// </summary>
    public partial class AudiogramEditor : TopMostDialog
    {
        /// <summary>
        /// Both gradient flags start false and are flipped by the toggle handlers further down.
        /// </summary>
        public static readonly DependencyProperty DisplayRightGradientProperty = DependencyProperty.Register("DisplayRightGradient",
            typeof(bool), typeof(AudiogramEditor), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty DisplayLeftGradientProperty = DependencyProperty.Register("DisplayLeftGradient",
            typeof(bool), typeof(AudiogramEditor), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsTextInputExpandedProperty =
            DependencyProperty.Register("IsTextInputExpanded", typeof(bool), typeof(AudiogramEditor), new FrameworkPropertyMetadata(true));

        public bool DisplayRightGradient
        {
            get { return (bool)GetValue(DisplayRightGradientProperty); }
            set { SetValue(DisplayRightGradientProperty, value); }
        }

        public bool DisplayLeftGradient
        {
            get { return (bool)GetValue(DisplayLeftGradientProperty); }
            set { SetValue(DisplayLeftGradientProperty, value); }
        }

        public bool IsTextInputExpanded
        {
            get { return (bool)GetValue(IsTextInputExpandedProperty); }
            set { SetValue(IsTextInputExpandedProperty, value); }
        }

        public AudiogramEditor()
        {
            InitializeComponent();
            // The dialog is modal and shows no system menu.
            IsModal = true;
            ShowSystemMenu = false;
        }

        void rightgraphcontrol_mousedown(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                // The position is taken relative to the graph, and the margins are subtracted so
                // that pixel zero is the plot area's origin before FromPix converts it to axis
                // units.
                Point mousePos = e.GetPosition(RightGraphControl);
                IAxis XAxis = RightGraphControl.XAxis;
                IAxis YAxis = RightGraphControl.YAxis;
                double leftMargin = RightGraphControl.LeftMargin;
                double topMargin = RightGraphControl.TopMargin;
                double X = XAxis.FromPix(mousePos.X - leftMargin);
                double Y = YAxis.FromPix(mousePos.Y - topMargin);
                if (Y > 120d) // Since adjusting values halfway to next level, HL must be re-adjusted from Max Y value
                    Y = 120d;
                // Only points strictly inside the grid count; a click on a boundary or in the
                // margins sets no value.
                bool pointInGridLimits = ((Y > RightGraphControl.YAxisData.Min) && (Y < RightGraphControl.YAxisData.Max)) &&
                    ((X > RightGraphControl.MinX) && (X < RightGraphControl.MaxX));

                AudiogramEditorViewModel audiogramEditor = DataContext as AudiogramEditorViewModel;
                if (audiogramEditor != null && pointInGridLimits)
                {
                    audiogramEditor.UpdateCurveValue(Zenrovio.AudiogramModule.Data.Side.Right, X, Y);
                }
                // The event is marked handled even when no value was set, so the click never
                // reaches parent elements.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same steps as the right-graph handler, but against LeftGraphControl and Side.Left.
        /// </summary>
        void leftgraphcontrol_mousedown(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                Point mousePos = e.GetPosition(LeftGraphControl);
                IAxis XAxis = LeftGraphControl.XAxis;
                IAxis YAxis = LeftGraphControl.YAxis;
                double leftMargin = LeftGraphControl.LeftMargin;
                double topMargin = LeftGraphControl.TopMargin;
                double X = XAxis.FromPix(mousePos.X - leftMargin);
                double Y = YAxis.FromPix(mousePos.Y - topMargin);
                if (Y > 120d) // Since adjusting values halfway to next level, HL must be re-adjusted from Max Y value
                    Y = 120d;
                bool pointInGridLimits = ((Y > LeftGraphControl.YAxisData.Min) && (Y < LeftGraphControl.YAxisData.Max)) &&
                    ((X > LeftGraphControl.MinX) && (X < LeftGraphControl.MaxX));

                AudiogramEditorViewModel audiogramEditor = DataContext as AudiogramEditorViewModel;
                if (audiogramEditor != null && pointInGridLimits)
                {
                    audiogramEditor.UpdateCurveValue(Zenrovio.AudiogramModule.Data.Side.Left, X, Y);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each call flips the flag, so repeated calls alternate the left gradient on and off.
        /// </summary>
        private void DisplayLeftGradientBackground(object sender, EventArgs e)
        {
            DisplayLeftGradient = !DisplayLeftGradient;
        }

        private void DisplayRightGradientBackground(object sender, EventArgs e)
        {
            DisplayRightGradient = !DisplayRightGradient;
        }

        /// <summary>
        /// The menu item's Tag must hold the owning AudiogramCurve and its DataContext the point;
        /// if either is missing, nothing is removed.
        /// </summary>
        private void DeletePoint(object sender, RoutedEventArgs e)
        {
            FrameworkElement menuItem = sender as FrameworkElement;
            if (menuItem != null)
            {
                AudiogramCurve curve = menuItem.Tag as AudiogramCurve;
                AudiogramPoint data = menuItem.DataContext as AudiogramPoint;
                if (curve != null && curve.ObservableCurvePoints != null && data != null)
                {
                    curve.ObservableCurvePoints.Remove(data);
                    // Removing an item does not change the collection property, so the change is
                    // raised by hand before the view model redraws.
                    curve.RaiseObservableCurvePointsChanged();
                    AudiogramEditorViewModel audiogramEditor = DataContext as AudiogramEditorViewModel;
                    if (audiogramEditor != null)
                    {
                        audiogramEditor.RefreshCurves();
                    }
                }
            }
        }

        private void DeleteCurve(object sender, RoutedEventArgs e)
        {
            FrameworkElement menuItem = sender as FrameworkElement;
            if (menuItem != null)
            {
                AudiogramCurve curve = menuItem.Tag as AudiogramCurve;
                if (curve != null)
                {
                    // A new empty collection replaces the old one instead of clearing it. The
                    // setter already raises the change, and the next line raises it once more.
                    curve.ObservableCurvePoints = new ObservableCollection<AudiogramPoint>();
                    curve.RaiseObservableCurvePointsChanged();
                    AudiogramEditorViewModel audiogramEditor = DataContext as AudiogramEditorViewModel;
                    if (audiogramEditor != null)
                    {
                        audiogramEditor.RefreshCurves();
                    }
                }
            }
        }
    }
}
