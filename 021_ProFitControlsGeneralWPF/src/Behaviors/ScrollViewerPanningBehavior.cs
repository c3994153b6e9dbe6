using ProFit.Framework.Configuration;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ProFit.Controls.General.WPF.Behaviors
{
    // Adding default panning support for ScrollViewers via a attachable proerty to use custom styles for UI and custom 'hand over where you want to scroll' logic via the Mouse Wheel.
    public static class ScrollViewerPanningBehavior
    {
        /// <summary>
        /// Attached to a ScrollViewer; any other element type is ignored by the change handler, so
        /// setting it elsewhere has no effect.
        /// </summary>
        public static DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof (bool), typeof (ScrollViewerPanningBehavior), new PropertyMetadata(false, IsEnabledChanged));

        /// <summary>
        /// Upper bound, in device-independent pixels per timer tick, on how far one tick can move
        /// the offset.
        /// </summary>
        private static readonly double _maxPanSpeed = 30;
        /// <summary>
        /// Dead zone around the press point; the cursor must move more than this before any
        /// scrolling happens on an axis.
        /// </summary>
        private static readonly double _panStartDistance = 20;

        /// <summary>
        /// All state is static, so only one ScrollViewer in the process can be panning at a time;
        /// _panningScrollViewer marks which one.
        /// </summary>
        private static DispatcherTimer _panTimer;
        private static Point? _startMousePosition;
        private static ScrollViewer _panningScrollViewer;
        private static bool _canVerticallyPan = false;
        private static bool _canHorizontallyPan = false;

        static ScrollViewerPanningBehavior()
        {
            _panTimer = new DispatcherTimer();
            // Every 10 ms the tick recomputes speed from the current cursor distance, so speed
            // responds smoothly to cursor movement.
            _panTimer.Interval = TimeSpan.FromMilliseconds(10);
            _panTimer.Tick += PanTimer_Tick;
        }

        public static void SetIsEnabled(DependencyObject sender, bool isEnabled)
        { sender.SetValue(IsEnabledProperty, isEnabled); }

        public static bool GetIsEnabled(DependencyObject sender)
        { return (bool)sender.GetValue(IsEnabledProperty); }

        /// <summary>
        /// The app setting is read on every change, so when it is off at that moment no handler is
        /// ever added, and none is removed either.
        /// </summary>
        public static void IsEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer)
            {
                // Set up or remove mouse event handers 
                // if IsEnabled == true then we set up a mouse handler to begin mouse panning logic
                // if IsEnabled == false, we clean up any leftover mouse handlers and make sure we aren't still panning for that this.
                if (AppConfigSettings.GetAppSettingBool("EnableMousePanning") ?? false)
                {
                    if ((bool) e.NewValue)
                    {
                        scrollViewer.MouseDown += ScrollViewer_MouseDown;
                    }
                    else
                    {
                        scrollViewer.MouseDown -= ScrollViewer_MouseDown;
                        // Turning the property off while this viewer is mid-pan also tears down
                        // the window and capture handlers, not just MouseDown.
                        if (_panningScrollViewer == sender)
                        {
                            DisengagePanning();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A second middle click on the panning viewer ends panning; otherwise only a pure middle
        /// press, with no other button down, starts it.
        /// </summary>
        private static void ScrollViewer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_panningScrollViewer == sender)
            {
                DisengagePanning();
                e.Handled = true;
            }
            // If the sender is a ScrollViewer 
            // If we are not currently panning a scrollViewer
            // If the PanTimer is not currently running 
            // And the middle mouse button has just been pressed down.
            else if (sender is ScrollViewer smv
                && _panningScrollViewer == null
                && !_panTimer.IsEnabled
                && e.MiddleButton == MouseButtonState.Pressed
                && e.LeftButton == MouseButtonState.Released
                && e.RightButton == MouseButtonState.Released
                && e.XButton1 == MouseButtonState.Released
                && e.XButton2 == MouseButtonState.Released)
            {
                // True whenever there is any scroll range on that axis; it is false only when the
                // scrollable extent is zero.
                _canVerticallyPan = smv.VerticalOffset > 0 || smv.VerticalOffset < smv.ScrollableHeight;
                _canHorizontallyPan = smv.HorizontalOffset > 0 || smv.HorizontalOffset < smv.ScrollableWidth;

                if(!_canVerticallyPan && !_canHorizontallyPan)
                {
                    // Essentially, if we don't have scrollbars doing nothing!
                    return;
                }
                // Then we setup everything to start panning, and capture the mouse.
                // This state will loop around this function and eventually reach the first if we are panning.
                _panningScrollViewer = smv;
                SetPanningOverrideCursor();
                // Origin for both the start-drag threshold and the speed vector; it is cleared to
                // null whenever panning stops.
                _startMousePosition = e.GetPosition(_panningScrollViewer);
                // When the viewer sits inside a Window, any press in that window then ends
                // panning through Window_PreviewMouseDown.
                Window window = WPFUtilities.FindVisualAncestorByType<Window>(_panningScrollViewer);
                if (window != null)
                {
                    window.PreviewMouseDown += Window_PreviewMouseDown;
                }
                _panningScrollViewer.MouseUp += ScrollViewer_MouseUp;
                _panningScrollViewer.MouseMove += ScrollViewer_MouseMove;
                _panningScrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
                if (Mouse.Captured != _panningScrollViewer)
                {
                    if (_panningScrollViewer.CaptureMouse())
                    {
                        // Subscribed only when this call took the capture, so losing capture
                        // elsewhere can end the pan cleanly.
                        _panningScrollViewer.LostMouseCapture += ScrollViewer_LostMouseCapture;
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Tunnels before the viewer's own MouseDown, so any click anywhere in the window stops
        /// panning and is swallowed.
        /// </summary>
        private static void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DisengagePanning();
            e.Handled = true;
        }

        private static void ScrollViewer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the middle button ends panning only after a drag started the timer; a
            // plain click keeps the viewer in click-to-pan mode until the next press.
            if (_panningScrollViewer == sender && _panTimer.IsEnabled)
            {
                DisengagePanning();
                e.Handled = true;
            }
        }

        private static void ScrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            // If this is the panning ScrollViewer and the _panTimer has not been started yet.
            if (_panningScrollViewer == sender && !_panTimer.IsEnabled && _startMousePosition != null)
            {
                // The timer starts only once movement passes the system drag distance, which
                // separates a click from a drag.
                Vector mouseMoveVector = _startMousePosition.Value - e.GetPosition(_panningScrollViewer);
                // Check to see if the mouse has been moved past the 'minimum drag distance' to transition into panning mode.
                if (Math.Abs(mouseMoveVector.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(mouseMoveVector.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    _panTimer.Start();
                }
            }
        }

        private static void ScrollViewer_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Compares OriginalSource so that capture changes bubbling up from child elements do
            // not stop panning.
            if (_panningScrollViewer == e.OriginalSource && _panTimer.IsEnabled)
            {
                DisengagePanning();
                e.Handled = true;
            }
        }
    
        /// <summary>
        /// Stops the pan timer, resets all variables and event handlers, and releases the captured mouse.
        /// </summary>
        private static void DisengagePanning()
        {
            _startMousePosition = null;
            if (_panningScrollViewer != null)
            {
                // Unhooked before ReleaseMouseCapture so the release does not re-enter through the
                // LostMouseCapture handler.
                _panningScrollViewer.LostMouseCapture -= ScrollViewer_LostMouseCapture;
                _panningScrollViewer.ReleaseMouseCapture();
                Window window = WPFUtilities.FindVisualAncestorByType<Window>(_panningScrollViewer);
                if (window != null)
                {
                    window.PreviewMouseDown -= Window_PreviewMouseDown;
                }
                _panningScrollViewer.MouseUp -= ScrollViewer_MouseUp;
                _panningScrollViewer.MouseMove -= ScrollViewer_MouseMove;
                _panningScrollViewer.PreviewMouseWheel -= ScrollViewer_PreviewMouseWheel;
                _panningScrollViewer = null;
                Mouse.OverrideCursor = null; // Reset mouse cursor to default state
            }
            // Runs even when no viewer is set, so calling this twice is harmless.
            _panTimer.Stop();
        }

        private static void SetPanningOverrideCursor(double horizontalSpeed = 0, double verticalSpeed = 0)
        {
            // Zero speed shows the axis cursor for what can pan; that choice can still be replaced
            // by the direction checks below, since (0,0) matches none of them.
            if (horizontalSpeed == 0 && verticalSpeed == 0)
            {
                if (_canVerticallyPan && _canHorizontallyPan)
                {
                    Mouse.OverrideCursor = Cursors.ScrollAll;
                }
                else if (_canVerticallyPan)
                {
                    Mouse.OverrideCursor = Cursors.ScrollNS;
                }
                else if (_canHorizontallyPan)
                {
                    Mouse.OverrideCursor = Cursors.ScrollWE;
                }
            }

            if (horizontalSpeed > 0 && verticalSpeed == 0)
            {
                Mouse.OverrideCursor = Cursors.ScrollE;
            }
            else if (horizontalSpeed < 0 && verticalSpeed == 0)
            {
                Mouse.OverrideCursor = Cursors.ScrollW;
            }
            else if (horizontalSpeed == 0 && verticalSpeed > 0)
            {
                // Positive vertical speed means the cursor is below the origin, so the content
                // scrolls down.
                Mouse.OverrideCursor = Cursors.ScrollS;
            }
            else if (horizontalSpeed == 0 && verticalSpeed < 0)
            {
                Mouse.OverrideCursor = Cursors.ScrollN;
            }
            else if (horizontalSpeed > 0 && verticalSpeed > 0)
            {
                Mouse.OverrideCursor = Cursors.ScrollSE;
            }
            else if (horizontalSpeed < 0 && verticalSpeed > 0)
            {
                Mouse.OverrideCursor = Cursors.ScrollSW;
            }
            else if (horizontalSpeed > 0 && verticalSpeed < 0)
            {
                Mouse.OverrideCursor = Cursors.ScrollNE;
            }
            else if (horizontalSpeed < 0 && verticalSpeed < 0)
            {
                Mouse.OverrideCursor = Cursors.ScrollNW;
            }
        }

        /// <summary>
        /// This handler runs for the panning ScrollViewer, and while panning it marks mouse wheel events as handled so the standard scrolling does not move the container.
        /// </summary>
        private static void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = _panningScrollViewer != null;
        }

        /// <summary>
        /// Handler for the timer that runs the panning speed calculation/logic.
        /// </summary>
        private static void PanTimer_Tick(object sender, EventArgs e)
        {
            if (_panningScrollViewer != null && _startMousePosition != null)
            {
                // Cursor minus origin: dragging right or down gives positive values and scrolls
                // toward larger offsets.
                Vector mouseMoveVector = Mouse.GetPosition(_panningScrollViewer) - _startMousePosition.Value;
                double absoluteMouseMoveX = Math.Abs(mouseMoveVector.X);
                double absoluteMouseMoveY = Math.Abs(mouseMoveVector.Y);
                // Speed grows linearly beyond the dead zone and is capped: 70 px away gives
                // (70-20)/5 = 10 per tick; 200 px or more gives 30.
                double panXOffsetIncrease = _canHorizontallyPan
                    && absoluteMouseMoveX > _panStartDistance ? Math.Min((absoluteMouseMoveX - _panStartDistance)/5, _maxPanSpeed) : 0;
                double panYOffsetIncrease = _canVerticallyPan 
                    && absoluteMouseMoveY > _panStartDistance ? Math.Min((absoluteMouseMoveY - _panStartDistance)/5, _maxPanSpeed) : 0;

                // The magnitude above is from absolute values, so the sign of the drag is restored
                // here.
                if (mouseMoveVector.X < 0)
                {
                    panXOffsetIncrease *= -1;
                }

                if (mouseMoveVector.Y < 0)
                {
                    panYOffsetIncrease *= -1;
                }

                SetPanningOverrideCursor(panXOffsetIncrease, panYOffsetIncrease);
                _panningScrollViewer.ScrollToHorizontalOffset(_panningScrollViewer.HorizontalOffset + panXOffsetIncrease);
                _panningScrollViewer.ScrollToVerticalOffset(_panningScrollViewer.VerticalOffset + panYOffsetIncrease);
            }
        }
    }
}
