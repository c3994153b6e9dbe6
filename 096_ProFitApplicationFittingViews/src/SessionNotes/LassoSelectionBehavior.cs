/*
 * Attached behavior that lets the user drag a rectangle over a host element and reports each
 * ILassoable data context under it to the host's ILassoManager. Setting EnableLassoSelection hooks
 * the host's Loaded and Unloaded events, and those attach and detach the mouse handlers.
 * Mouse-down draws an adorner and captures the mouse. Each move resizes the adorner, hit-tests the
 * host and sends the current items to the manager, and mouse-up or capture loss ends the gesture.
 * When ScrollViewerName names an ancestor ScrollViewer, a timer scrolls it while the pointer is
 * near its edges. All gesture state is static, so one lasso is tracked at a time across all hosts.
 */
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ProFit.Application.FittingViews.SessionNotes
{
    public static class LassoSelectionBehavior
    {
        /// <summary>
        /// Allows the tracking of lassoable items with a custom drag rectangle
        /// </summary>
        public static readonly DependencyProperty EnableLassoSelectionProperty =
            DependencyProperty.RegisterAttached("EnableLassoSelection", typeof(bool), typeof(LassoSelectionBehavior), new PropertyMetadata(false, OnEnableLassoSelectionChanged));

        /// <summary>
        /// The ILassoManager that receives the lassoed items; without one, a mouse-down on the host
        /// starts no lasso.
        /// </summary>
        public static readonly DependencyProperty LassoManagerProperty =
            DependencyProperty.RegisterAttached("LassoManager", typeof(ILassoManager), typeof(LassoSelectionBehavior));

        /// <summary>
        /// Name of an ancestor ScrollViewer to auto-scroll during a lasso; when it is empty or no
        /// ancestor matches, no scrolling happens.
        /// </summary>
        public static readonly DependencyProperty ScrollViewerNameProperty =
            DependencyProperty.RegisterAttached("ScrollViewerName", typeof(string), typeof(LassoSelectionBehavior), new PropertyMetadata());

        /// <summary>
        /// Adorner for the gesture in progress; it is replaced on each mouse-down and removed from
        /// the adorner layer when the gesture ends.
        /// </summary>
        private static LassoAdorner _lassoAdorner;
        /// <summary>
        /// Host-relative bounds per element, filled the first time an element is hit during a
        /// gesture and cleared when a gesture starts or ends, so each element is transformed only
        /// once per gesture.
        /// </summary>
        private static readonly Dictionary<FrameworkElement, Rect> _rectCache = new Dictionary<FrameworkElement, Rect>();
        /// <summary>
        /// True between a mouse-down that began a lasso and its mouse-up or capture loss; the move
        /// and end handlers return early while it is false.
        /// </summary>
        private static bool _isLassoing;
        private static Point _lassoStart;
        private static ScrollViewer _scrollViewer;
        /// <summary>
        /// Scroll timer and per-tick pixel offsets: Host_MouseMove sets the speeds and starts or
        /// stops the timer, and each tick adds the speeds to the scroll offsets.
        /// </summary>
        private static DispatcherTimer _scrollTimer;
        private static double _horizontalScrollSpeed;
        private static double _verticalScrollSpeed;

        public static bool GetEnableLassoSelection(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableLassoSelectionProperty);
        }

        public static void SetEnableLassoSelection(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableLassoSelectionProperty, value);
        }

        /// <summary>
        /// Non-FrameworkElement targets are ignored. Mouse handlers are attached on each Loaded and
        /// removed on each Unloaded, so a host that is reloaded is wired once per load.
        /// </summary>
        private static void OnEnableLassoSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = d as FrameworkElement;
            if (host == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                host.Loaded += Host_Loaded;
                host.Unloaded += Host_Unloaded;
            }
            else
            {
                host.Loaded -= Host_Loaded;
                host.Unloaded -= Host_Unloaded;
            }
        }

        public static ILassoManager GetLassoManager(DependencyObject obj)
        {
            return (ILassoManager)obj.GetValue(LassoManagerProperty);
        }

        public static void SetLassoManager(DependencyObject obj, ILassoManager value)
        {
            obj.SetValue(LassoManagerProperty, value);
        }

        public static string GetScrollViewerName(DependencyObject obj)
        {
            return (string)obj.GetValue(ScrollViewerNameProperty);
        }

        public static void SetScrollViewerName(DependencyObject obj, string value)
        {
            obj.SetValue(ScrollViewerNameProperty, value);
        }

        private static void Host_Loaded(object sender, RoutedEventArgs e)
        {
            var host = sender as FrameworkElement;
            if (host == null)
            {
                return;
            }

            host.MouseLeftButtonDown += Host_MouseLeftButtonDown;
            host.MouseMove += Host_MouseMove;
            host.MouseLeftButtonUp += Host_MouseLeftButtonUp;
            host.LostMouseCapture += Host_LostMouseCapture;
        }

        private static void Host_Unloaded(object sender, RoutedEventArgs e)
        {
            var host = sender as FrameworkElement;
            if (host == null)
            {
                return;
            }

            host.MouseLeftButtonDown -= Host_MouseLeftButtonDown;
            host.MouseMove -= Host_MouseMove;
            host.MouseLeftButtonUp -= Host_MouseLeftButtonUp;
            host.LostMouseCapture -= Host_LostMouseCapture;
        }

        private static void Host_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var host = sender as FrameworkElement;
            if (host == null)
            {
                return;
            }

            // The host needs both an adorner layer to draw in and a manager to report to; without
            // either, no lasso starts.
            var layer = AdornerLayer.GetAdornerLayer(host);
            var manager = GetLassoManager(host);
            if (layer == null || manager == null)
            {
                return;
            }

            _lassoStart = e.GetPosition(host);

            // The adorner starts as a zero-size rectangle at the press point. Capturing the mouse
            // keeps move and up events coming to the host even after the pointer leaves it.
            _lassoAdorner = new LassoAdorner(host) { StartPoint = _lassoStart, EndPoint = _lassoStart };
            layer.Add(_lassoAdorner);
            _isLassoing = true;
            host.CaptureMouse();
            _rectCache.Clear();

            // A timer from an earlier gesture is stopped before a new one may replace it.
            _scrollTimer?.Stop();
            string scrollViewerName = GetScrollViewerName(host);
            if (!string.IsNullOrEmpty(scrollViewerName))
            {
                // The predicate matches only a ScrollViewer whose Name equals the attached
                // ScrollViewerName.
                _scrollViewer = WPFUtilities.FindVisualAncestor(host, x => (x as ScrollViewer)?.Name == scrollViewerName) as ScrollViewer;
                if (_scrollViewer != null)
                {
                    _scrollTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(10)
                    };
                    // Every 10 ms tick adds the current speeds to both offsets. The timer stops
                    // itself once the vertical offset and the horizontal offset are both at an end
                    // (0 or the scrollable extent).
                    _scrollTimer.Tick += (s, e) =>
                    {
                        _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset + _horizontalScrollSpeed);
                        _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset + _verticalScrollSpeed);
                        if (_scrollViewer.VerticalOffset <= 0 || _scrollViewer.VerticalOffset >= _scrollViewer.ScrollableHeight)
                        {
                            if (_scrollViewer.HorizontalOffset <= 0 || _scrollViewer.HorizontalOffset >= _scrollViewer.ScrollableWidth)
                            {
                                _scrollTimer.Stop();
                            }
                        }
                    };
                }
            }
        }

        private static void Host_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isLassoing || !(sender is FrameworkElement host))
            {
                return;
            }

            var mousePosition = e.GetPosition(host);
            _lassoAdorner.Update(mousePosition);

            var lassoableItems = new List<ILassoable>();
            // The filter callback does the collecting. Disabled, hidden or non-hit-testable
            // elements are skipped together with their subtrees. Elements without an ILassoable
            // DataContext, and ContentPresenters, are skipped, but their children are still
            // searched.
            VisualTreeHelper.HitTest(host, o =>
            {
                if (o is not FrameworkElement element || !element.IsEnabled || !element.IsVisible || !element.IsHitTestVisible)
                {
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }

                if (element.DataContext is not ILassoable lassoable || element is ContentPresenter)
                {
                    return HitTestFilterBehavior.ContinueSkipSelf;
                }

                // Bounds are the element's top-left corner mapped into host coordinates plus its
                // ActualWidth and ActualHeight. For example, an element at (40,120) in the host
                // that is 200×30 gives Rect(40,120,200,30).
                if (!_rectCache.TryGetValue(element, out Rect rect))
                {
                    rect = new Rect(element.TransformToAncestor(host).Transform(new Point(0, 0)), new Size(element.ActualWidth, element.ActualHeight));
                    _rectCache[element] = rect;
                }

                // Several elements can share one data context, so each item is added only once.
                if (rect.IntersectsWith(_lassoAdorner.LassoBounds) && !lassoableItems.Contains(lassoable))
                {
                    lassoableItems.Add(lassoable);
                }
                return HitTestFilterBehavior.Continue;
            }, HitTestCallback, new GeometryHitTestParameters(new RectangleGeometry(_lassoAdorner.LassoBounds)));

            // The manager gets the full current set on every move, including an empty list when
            // nothing intersects.
            var manager = GetLassoManager(host);
            manager.ProcessLassoedItems(lassoableItems);

            if (_scrollViewer != null)
            {
                var ptMouse = e.GetPosition(_scrollViewer);

                // A direction counts only when the pointer is within 50 px of that edge, or past
                // it, and the offset is not already at that end.
                bool shouldScrollTop = ptMouse.Y < 50 && _scrollViewer.VerticalOffset != 0;
                bool shouldScrollBottom = ptMouse.Y > _scrollViewer.ActualHeight - 50 && _scrollViewer.VerticalOffset != _scrollViewer.ScrollableHeight;
                bool shouldScrollLeft = ptMouse.X < 50 && _scrollViewer.HorizontalOffset != 0;
                bool shouldScrollRight = ptMouse.X > _scrollViewer.ActualWidth - 50 && _scrollViewer.HorizontalOffset != _scrollViewer.ScrollableWidth;

                if (shouldScrollTop || shouldScrollBottom || shouldScrollLeft || shouldScrollRight)
                {
                    // Speed grows by 1 px per tick for every 5 px of depth into the band, capped
                    // at 30. For example, pointer Y = 20 gives (50-20)/5 = 6, which becomes -6 px
                    // per tick upward; Y = ActualHeight-10 gives 40/5 = 8 px downward.
                    _horizontalScrollSpeed = shouldScrollLeft ? Math.Min((50 - ptMouse.X) / 5, 30) * -1 : shouldScrollRight ? Math.Min((ptMouse.X - (_scrollViewer.ActualWidth - 50)) / 5, 30) : 0;
                    _verticalScrollSpeed = shouldScrollTop ? Math.Min((50 - ptMouse.Y) / 5, 30) * -1 : shouldScrollBottom ? Math.Min((ptMouse.Y - (_scrollViewer.ActualHeight - 50)) / 5, 30) : 0;
                    _scrollTimer.Start();
                }
                else
                {
                    // Outside every band the timer stops, so scrolling lasts only while the
                    // pointer stays near an edge.
                    _scrollTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Results need no handling here because the filter has already collected the items;
        /// Continue lets the test visit every hit.
        /// </summary>
        private static HitTestResultBehavior HitTestCallback(HitTestResult result)
        {
            return HitTestResultBehavior.Continue;
        }

        private static void Host_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Only a capture loss raised on the host itself ends the lasso. This path removes the
            // adorner and stops the timer without releasing capture, since capture is already
            // gone.
            if (!_isLassoing || !(sender is FrameworkElement host) || !ReferenceEquals(e.OriginalSource, host))
            {
                return;
            }

            _isLassoing = false;
            AdornerLayer.GetAdornerLayer(host)?.Remove(_lassoAdorner);
            _rectCache.Clear();

            _scrollTimer?.Stop();
        }

        private static void Host_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isLassoing || !(sender is FrameworkElement host))
            {
                return;
            }

            // The flag is cleared before ReleaseMouseCapture, so the LostMouseCapture that the
            // release raises returns early and does not end the gesture a second time.
            _isLassoing = false;
            host.ReleaseMouseCapture();

            var layer = AdornerLayer.GetAdornerLayer(host);
            layer.Remove(_lassoAdorner);
            _rectCache.Clear();

            _scrollTimer?.Stop();
        }
    }
}
