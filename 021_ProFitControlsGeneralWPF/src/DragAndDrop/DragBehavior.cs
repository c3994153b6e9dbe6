/*
 * Implements mouse-driven drag and drop through attached properties. Setting DragSource on an
 * element hooks its load, unload and visibility events, and those hook the left-button handlers. A
 * press copies the element's settings into static fields and starts listening for moves. Once the
 * mouse passes the system drag threshold and the source allows an effect, a copy of the element
 * (or an override element) goes onto a named Canvas inside the scope ancestor, and that Canvas
 * captures the mouse. Moves then reposition the copy, auto-scroll near scroll viewer edges and
 * pick the compatible drop target with the largest overlap, and release ends with an animation and
 * Drop. All state is static, so one gesture runs at a time and ClearCapturedControls must reset
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Zenrovio.Shared.Controls.WPF;

using ZenrovioControlsWPF = Zenrovio.Shared.Controls.WPF;

namespace ProFit.Controls.General.WPF.DragAndDrop
{
    public class DragBehavior
    {
        /// <summary>
        /// Null until the first press. It is in scope-element coordinates and is used for the drag
        /// threshold, the adorner's first position and the SlideToStartPoint target.
        /// </summary>
        private static Point? _startPointRelativeToScope;
        /// <summary>
        /// Offset of the press inside the dragged element. It is used to shift the adorner layer so
        /// the grabbed point stays under the cursor.
        /// </summary>
        private static Point _startPointRelativeToDraggedElement;

        /// <summary>
        /// Canvas, found by name below the scope element, that hosts the adorner during a drag.
        /// ClearCapturedControls empties and collapses it.
        /// </summary>
        private static Canvas _adornerLayer;
        private static FrameworkElement _adorner;
        /// <summary>
        /// When set, this size replaces the adorner's actual size in drop-target hit testing. It is
        /// set when the element's descendant bounds differ from its layout size.
        /// </summary>
        private static Size? _adornerHitTestSizeOverride;
        /// <summary>
        /// Ancestor named by DragAncestorContext. Adorner positions, the cursor bounds check and
        /// hit testing are all relative to it.
        /// </summary>
        private static FrameworkElement _currentScopeElement;
        private static FrameworkElement _currentDragElement;
        /// <summary>
        /// Drop target last entered, kept so OnDragLeave can be sent to it before another target is
        /// entered.
        /// </summary>
        private static IDropTarget _currentDropTarget;
        private static IDragSource _currentDragSource;
        /// <summary>
        /// Data returned by the source's GetData at drag start and passed to the targets' enter and
        /// leave calls.
        /// </summary>
        private static Object _currentDragData;

        /// <summary>
        /// Copied from the attached properties on each press. A false value freezes the adorner on
        /// that axis while moving.
        /// </summary>
        private static bool _allowHorizontalDragMovement;
        private static bool _allowVerticalDragMovement;

        private static bool _supportScroll;
        private static ScrollViewer _scrollViewerElement;
        /// <summary>
        /// Created on the first press that names a scroll viewer and reused afterwards. Its tick
        /// reads the current _scrollViewerElement and speeds each time.
        /// </summary>
        private static DispatcherTimer _scrollTimer;
        /// <summary>
        /// Pixels added per 10 ms tick. Values are negative toward left or top and at most 30 in
        /// magnitude.
        /// </summary>
        private static double _horizontalScrollSpeed;
        private static double _verticalScrollSpeed;

        private static TimeSpan _animationDuration;
        /// <summary>
        /// True from the moment the visual drag starts until release. It is checked under _dragLock
        /// so repeated move events start the drag only once.
        /// </summary>
        private static bool _drag = false;
        private static readonly object _dragLock = new object();

        /// <summary>
        /// DragSource is the only property with a change callback; it turns the behaviour on or off
        /// for an element. The other properties are read from the pressed element at each press, so
        /// changes take effect on the next gesture.
        /// </summary>
        public static readonly DependencyProperty DragSourceProperty = DependencyProperty.RegisterAttached("DragSource", typeof(IDragSource), typeof(DragBehavior), new PropertyMetadata(null, OnDragSourcePropertyChanged));
        public static readonly DependencyProperty DropTargetProperty = DependencyProperty.RegisterAttached("DropTarget", typeof(IDropTarget), typeof(DragBehavior), new PropertyMetadata(null));
        /// <summary>
        /// Name of the Canvas, searched below the scope element, that hosts the adorner.
        /// </summary>
        public static readonly DependencyProperty AdornerLayerProperty = DependencyProperty.RegisterAttached("AdornerLayer", typeof(string), typeof(IDragSource), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DragAdornerElementOverrideProperty = DependencyProperty.RegisterAttached("DragAdornerElementOverride", typeof(UIElement), typeof(IDragSource), new UIPropertyMetadata(null));
        /// <summary>
        /// Name of the visual ancestor that bounds the drag and serves as the coordinate space.
        /// </summary>
        public static readonly DependencyProperty DragAncestorContextProperty = DependencyProperty.RegisterAttached("DragAncestorContext", typeof(string), typeof(IDragSource), new PropertyMetadata(null));
        public static readonly DependencyProperty AllowHorizontalDragProperty = DependencyProperty.RegisterAttached("AllowHorizontalDrag", typeof(bool), typeof(IDragSource), new UIPropertyMetadata(true));
        public static readonly DependencyProperty AllowVerticalDragProperty = DependencyProperty.RegisterAttached("AllowVerticalDrag", typeof(bool), typeof(IDragSource), new UIPropertyMetadata(true));
        /// <summary>
        /// Duration in seconds of the drop animations and of the delay before cleanup; the default
        /// is 0.25.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.RegisterAttached("AnimationDuration", typeof(double), typeof(IDragSource), new UIPropertyMetadata(0.25));
        public static readonly DependencyProperty SupportScrollProperty = DependencyProperty.RegisterAttached("SupportScroll", typeof(bool), typeof(IDragSource), new UIPropertyMetadata(false));
        /// <summary>
        /// Name of the ScrollViewer ancestor used for edge auto-scrolling when SupportScroll is
        /// true.
        /// </summary>
        public static readonly DependencyProperty ScrollViewerNameProperty = DependencyProperty.RegisterAttached("ScrollViewerName", typeof(string), typeof(IDragSource), new PropertyMetadata(null));

        public static IDragSource GetDragSource(DependencyObject dependencyObject) { return (IDragSource)dependencyObject.GetValue(DragSourceProperty); }
        public static void SetDragSource(DependencyObject dependencyObject, IDragSource value) { dependencyObject.SetValue(DragSourceProperty, value); }
        public static IDropTarget GetDropTarget(DependencyObject dependencyObject) { return (IDropTarget)dependencyObject.GetValue(DropTargetProperty); }
        public static void SetDropTarget(DependencyObject dependencyObject, IDropTarget value) { dependencyObject.SetValue(DropTargetProperty, value); }
        public static string GetAdornerLayer(DependencyObject obj) { return (string)obj.GetValue(AdornerLayerProperty); }
        public static void SetAdornerLayer(DependencyObject obj, string value) { obj.SetValue(AdornerLayerProperty, value); }
        public static UIElement GetDragAdornerElementOverride(DependencyObject obj) { return (UIElement)obj.GetValue(DragAdornerElementOverrideProperty); }
        public static void SetDragAdornerElementOverride(DependencyObject obj, UIElement value) { obj.SetValue(DragAdornerElementOverrideProperty, value); }
        public static string GetDragAncestorContext(DependencyObject obj) { return (string)obj.GetValue(DragAncestorContextProperty); }
        public static void SetDragAncestorContext(DependencyObject obj, string value) { obj.SetValue(DragAncestorContextProperty, value); }
        public static bool GetAllowHorizontalDrag(DependencyObject dependencyObject) { return (bool)dependencyObject.GetValue(AllowHorizontalDragProperty); }
        public static void SetAllowHorizontalDrag(DependencyObject dependencyObject, bool value) { dependencyObject.SetValue(AllowHorizontalDragProperty, value); }
        public static bool GetAllowVerticalDrag(DependencyObject dependencyObject) { return (bool)dependencyObject.GetValue(AllowVerticalDragProperty); }
        public static void SetAllowVerticalDrag(DependencyObject dependencyObject, bool value) { dependencyObject.SetValue(AllowVerticalDragProperty, value); }
        public static double GetAnimationDuration(DependencyObject dependencyObject) { return (double)dependencyObject.GetValue(AnimationDurationProperty); }
        public static void SetAnimationDuration(DependencyObject dependencyObject, double value) { dependencyObject.SetValue(AnimationDurationProperty, value); }
        public static bool GetSupportScroll(DependencyObject dependencyObject) { return (bool)dependencyObject.GetValue(SupportScrollProperty); }
        public static void SetSupportScroll(DependencyObject dependencyObject, bool value) { dependencyObject.SetValue(SupportScrollProperty, value); }
        public static string GetScrollViewerName(DependencyObject obj) { return (string)obj.GetValue(ScrollViewerNameProperty); }
        public static void SetScrollViewerName(DependencyObject obj, string value) { obj.SetValue(ScrollViewerNameProperty, value); }

        /// <summary>
        /// A non-null source attaches the lifecycle handlers and a cleared source detaches them.
        /// The mouse-button handlers themselves are attached only while the element is loaded and
        /// visible.
        /// </summary>
        private static void OnDragSourcePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = (FrameworkElement)dependencyObject;
            if (e.NewValue != null && e.NewValue != DependencyProperty.UnsetValue)
            {
                frameworkElement.Unloaded += FrameworkElement_Unloaded;
                frameworkElement.Loaded += FrameworkElement_Loaded;
                frameworkElement.IsVisibleChanged += FrameworkElement_IsVisibleChanged;
            }
            else
            {
                frameworkElement.Unloaded -= FrameworkElement_Unloaded;
                frameworkElement.Loaded -= FrameworkElement_Loaded;
                frameworkElement.IsVisibleChanged -= FrameworkElement_IsVisibleChanged;
            }
        }

        /// <summary>
        /// Mirrors visibility into the mouse-button subscription, so hidden elements cannot start a
        /// drag.
        /// </summary>
        private static void FrameworkElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement)
            {
                if (frameworkElement.IsVisible)
                {
                    frameworkElement.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                    frameworkElement.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
                }
                else
                {
                    frameworkElement.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
                    frameworkElement.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
                }
            }
        }

        /// <summary>
        /// Covers elements that are already visible when loaded and so raise no IsVisibleChanged.
        /// </summary>
        private static void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement)
            {
                if (frameworkElement.IsVisible) //ListBoxItems do not cause IsVisibleChanged when added to the tree
                {
                    frameworkElement.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                    frameworkElement.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
                }
            }
        }

        /// <summary>
        /// Removes the button handlers so an unloaded element no longer starts gestures.
        /// </summary>
        private static void FrameworkElement_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement)
            {
                frameworkElement.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
                frameworkElement.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            }
        }

        /// <summary>
        /// Begins a new gesture without starting the visual drag. It resolves the scope, the
        /// adorner Canvas and the scroll viewer from the pressed element's names, copies its
        /// settings into the static fields, records both start points, then waits for movement.
        /// </summary>
        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drops handlers and references left from a previous gesture before the fields are
            // overwritten.
            ClearCapturedControls();

            _currentDragElement = sender as FrameworkElement;

            string adornerLayerName = GetAdornerLayer(sender as DependencyObject);
            string scopeElementName = GetDragAncestorContext(sender as DependencyObject);
            // Ancestor chosen by FindVisualAncestor with a predicate matching the FrameworkElement
            // whose Name equals DragAncestorContext.
            _currentScopeElement = (FrameworkElement)ZenrovioControlsWPF.WPFUtilities.FindVisualAncestor(_currentDragElement, x => ((DependencyObject)x as FrameworkElement)?.Name == scopeElementName);

            _allowHorizontalDragMovement = GetAllowHorizontalDrag(sender as DependencyObject);
            _allowVerticalDragMovement = GetAllowVerticalDrag(sender as DependencyObject);

            // Converts the seconds value, so the default 0.25 becomes 250 ms.
            _animationDuration = TimeSpan.FromSeconds(GetAnimationDuration(sender as DependencyObject));

            _supportScroll = GetSupportScroll(sender as DependencyObject);
            string scrollViewerName = GetScrollViewerName(sender as DependencyObject);
            if (!string.IsNullOrEmpty(scrollViewerName))
            {
                _scrollViewerElement = (ScrollViewer)ZenrovioControlsWPF.WPFUtilities.FindVisualAncestor(_currentDragElement, x => ((DependencyObject)x as ScrollViewer)?.Name == scrollViewerName);
                // The timer is shared across gestures and its handler reads the current static
                // fields, so it is built only once.
                if (_scrollTimer == null)
                {
                    _scrollTimer = new DispatcherTimer();
                    _scrollTimer.Interval = TimeSpan.FromMilliseconds(10);
                    // Every 10 ms both offsets move by the current speeds. The timer stops once
                    // each axis sits at either end of its range; for example, VerticalOffset 0
                    // together with HorizontalOffset equal to ScrollableWidth stops it.
                    _scrollTimer.Tick += (s, e) =>
                    {
                        _scrollViewerElement.ScrollToHorizontalOffset(_scrollViewerElement.HorizontalOffset + _horizontalScrollSpeed);
                        _scrollViewerElement.ScrollToVerticalOffset(_scrollViewerElement.VerticalOffset + _verticalScrollSpeed);
                        if ((_scrollViewerElement.VerticalOffset <= 0 || _scrollViewerElement.VerticalOffset >= _scrollViewerElement.ScrollableHeight) &&
                            (_scrollViewerElement.HorizontalOffset <= 0 || _scrollViewerElement.HorizontalOffset >= _scrollViewerElement.ScrollableWidth)) 
                        {
                            _scrollTimer.Stop();
                        }
                    };
                }
            }

            // The adorner Canvas is searched as a descendant of the scope, so it must lie inside
            // the scope element.
            _adornerLayer = (Canvas)ZenrovioControlsWPF.WPFUtilities.FindVisualDescendant(_currentScopeElement, x => ((DependencyObject)x as Canvas)?.Name == adornerLayerName);

            // Both points come from the same press, in scope and element coordinates respectively.
            _startPointRelativeToScope = e.GetPosition(_currentScopeElement);
            _startPointRelativeToDraggedElement = e.GetPosition(_currentDragElement);

            // Moves are listened to on the pressed element only until the drag starts;
            // ClearCapturedControls removes this handler.
            _currentDragElement.PreviewMouseMove += CurrentDragElement_PreviewMouseMove;
        }

        /// <summary>
        /// A release before the threshold is crossed ends the gesture without any drag.
        /// </summary>
        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClearCapturedControls();
        }

        /// <summary>
        /// Turns a press into a visual drag once. It validates the gesture, waits for the
        /// threshold, asks the source whether dragging is allowed, builds the adorner and captures
        /// the mouse to the adorner layer, which receives all later moves and the release.
        /// </summary>
        private static void CurrentDragElement_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A move reported by any element other than the pressed one cancels the gesture.
            if (sender != _currentDragElement)
            {
                ClearCapturedControls();
                return;
            }
            // Cancels when the button is no longer down, no press was recorded or the state was
            // already cleared.
            if (e.LeftButton != MouseButtonState.Pressed || !_startPointRelativeToScope.HasValue || _currentDragElement == null)
            {
                ClearCapturedControls();
                return;
            }

            if (!HasMouseMovedFarEnough(e)) { return; }

            IDragSource dragSource = GetDragSource(_currentDragElement);

            // The source can refuse a drag for a given DataContext by returning None.
            if (dragSource.GetDragEffects(_currentDragElement.DataContext) == DragDropEffects.None)
            {
                ClearCapturedControls();
                return;
            }

            // After _drag is set, further move events on the element do nothing until
            // AdornerLayer_MouseUp resets it.
            lock (_dragLock)
            {
                if (!_drag)
                {
                    _drag = true;
                    _currentDragSource = dragSource;

                    // An override element is used as it is: it gets the dragged element's
                    // DataContext and its width is pinned to the element's width rounded up.
                    FrameworkElement customAdorner = (FrameworkElement)GetDragAdornerElementOverride(_currentDragElement);
                    if (customAdorner != null)
                    {
                        _adorner = customAdorner;
                        _adorner.DataContext = _currentDragElement.DataContext;
                        _adorner.MaxWidth = Math.Ceiling(_currentDragElement.ActualWidth);
                        _adorner.MinWidth = Math.Ceiling(_currentDragElement.ActualWidth);
                    }
                    else
                    {
                        // Otherwise the adorner is a non-hit-testable Rectangle painted with a
                        // VisualBrush of the element at natural size and sized to its descendant
                        // bounds.
                        VisualBrush brush = new VisualBrush(_currentDragElement) { Stretch = Stretch.None };
                        Rect rectBounds = VisualTreeHelper.GetDescendantBounds(_currentDragElement);
                        // When the drawn bounds differ from the layout size, drop-target overlap
                        // is computed with the layout size instead.
                        if (rectBounds.Width != _currentDragElement.ActualWidth || rectBounds.Height != _currentDragElement.ActualHeight)
                        {
                            _adornerHitTestSizeOverride = new Size(_currentDragElement.ActualWidth, _currentDragElement.ActualHeight);
                        }
                        _adorner = new Rectangle
                        {
                            Width = rectBounds.Width,
                            Height = rectBounds.Height,
                            Fill = brush,
                            IsHitTestVisible = false,
                        };

                        // Keeps the painted copy's size in step with the element while dragging.
                        _currentDragElement.SizeChanged += CurrentDragElement_SizeChanged;
                    }

                    // OnDragStart is called before GetData, and the data is kept for the enter and
                    // leave notifications.
                    _currentDragSource.OnDragStart(_currentDragElement);
                    _currentDragData = _currentDragSource.GetData(_currentDragElement.DataContext);

                    // The ActualHeight terms cancel, so the margin is just the negated press
                    // offset. For example, a press 12 px below the element's top gives a top
                    // margin of -12. Placing the adorner at the cursor position then puts the
                    // grabbed point under the cursor.
                    double localTopMargin = (-_adorner.ActualHeight / 2) - (_startPointRelativeToDraggedElement.Y - _adorner.ActualHeight / 2);
                    double localLeftMargin = (-_adorner.ActualWidth / 2) - (_startPointRelativeToDraggedElement.X - _adorner.ActualWidth / 2);

                    _adornerLayer.Margin = new Thickness(localLeftMargin, localTopMargin, 0, 0);
                    _adornerLayer.Visibility = Visibility.Visible;
                    _adornerLayer.Children.Add(_adorner);
                    // Capturing to the layer makes moves and the release arrive there even outside
                    // the dragged element.
                    Mouse.Capture(_adornerLayer);

                    // Starts the adorner at the press point; with the margin shift it covers the
                    // original element.
                    Canvas.SetLeft(_adorner, _startPointRelativeToScope.Value.X);
                    Canvas.SetTop(_adorner, _startPointRelativeToScope.Value.Y);

                    // These handlers stay attached until AdornerLayer_MouseUp removes them.
                    _adornerLayer.LostMouseCapture += AdornerLayer_LostMouseCapture;
                    _adornerLayer.PreviewMouseMove += AdornerLayer_MouseMove;
                    _adornerLayer.PreviewMouseUp += AdornerLayer_MouseUp;
                }
            }
        }

        /// <summary>
        /// Handles the adorner layer losing mouse capture while a drag is in progress.
        /// </summary>
        private static void AdornerLayer_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_adorner != null)
            {
                AdornerLayer_MouseUp(null, null); //If we lost mouse capture when the adorner is not null, then we should simulate a mouse up to end the drag drop.
            }
        }

        /// <summary>
        /// For each captured move, follows the cursor on the allowed axes. Near a scroll viewer
        /// edge it auto-scrolls instead of retargeting; otherwise it chooses the drop target and
        /// sets the cursor.
        /// </summary>
        private static void AdornerLayer_MouseMove(object sender, MouseEventArgs e)
        {
            if (_adorner == null) { return; }

            Point position = e.GetPosition(_currentScopeElement);

            if (_allowHorizontalDragMovement)
            {
                Canvas.SetLeft(_adorner, position.X);
            }
            if (_allowVerticalDragMovement)
            {
                Canvas.SetTop(_adorner, position.Y);
            }

            if (_supportScroll)
            {
                ScrollViewer scrollViewer = _scrollViewerElement;
                Point scrollViewerPosition = e.GetPosition(scrollViewer);

                // Edge bands are 50 px wide, and a band counts only while the viewer can still
                // scroll in that direction.
                bool mouseInTopScrollRegion = scrollViewerPosition.Y < 50 && scrollViewer.VerticalOffset != 0;
                bool mouseInBottomScrollRegion = scrollViewerPosition.Y > scrollViewer.ActualHeight - 50 && scrollViewer.VerticalOffset != scrollViewer.ScrollableHeight;
                bool mouseInLeftScrollRegion = scrollViewerPosition.X < 50 && scrollViewer.HorizontalOffset != 0;
                bool mouseInRightScrollRegion = scrollViewerPosition.X > scrollViewer.ActualWidth - 50 && scrollViewer.HorizontalOffset != scrollViewer.ScrollableWidth;

                if (mouseInTopScrollRegion || mouseInBottomScrollRegion || mouseInLeftScrollRegion || mouseInRightScrollRegion)
                {
                    _currentDropTarget?.OnDragLeave(_currentDragData);
                    // Speed is the depth into the band divided by 5, capped at 30 and negative
                    // toward left or top. For example, Y = 10 gives (50 - 10) / 5 = 8, so -8 px
                    // per tick; Y = -200, above the viewer, gives 250 / 5 = 50, capped to -30.
                    _horizontalScrollSpeed = mouseInLeftScrollRegion ? Math.Min((50 - scrollViewerPosition.X) / 5, 30) * -1 : mouseInRightScrollRegion ? Math.Min((scrollViewerPosition.X - (scrollViewer.ActualWidth - 50)) / 5, 30) : 0;
                    _verticalScrollSpeed = mouseInTopScrollRegion ? Math.Min((50 - scrollViewerPosition.Y)/5, 30) * -1 : mouseInBottomScrollRegion ? Math.Min((scrollViewerPosition.Y - (scrollViewer.ActualHeight - 50))/5, 30) : 0;
                    _scrollTimer.Start();
                    // While auto-scrolling, no new target is chosen for this move.
                    return;
                }
                else
                {
                    _scrollTimer.Stop();
                }
            }


            (IDropTarget dropTarget, UIElement dropElement) = GetSpecificDropTarget();

            // Leave and enter are raised on every processed move, even when the new target is the
            // same object as before.
            _currentDropTarget?.OnDragLeave(_currentDragData);
            dropTarget?.OnDragEnter(_currentDragData);
            _currentDropTarget = dropTarget;

            // Shows the No cursor while the pointer is outside the scope element's bounds; null
            // restores the normal cursor.
            Mouse.OverrideCursor = position.X < 0 || position.X > _currentScopeElement.ActualWidth || position.Y < 0 || position.Y > _currentScopeElement.ActualHeight ? Cursors.No : null;
        }

        /// <summary>
        /// Ends the drag, on a real release or from AdornerLayer_LostMouseCapture with null
        /// arguments, which are not read. The layer handlers are removed first so a later capture
        /// loss cannot re-enter this method.
        /// </summary>
        private static void AdornerLayer_MouseUp(object sender, MouseEventArgs e)
        {
            if (_adornerLayer == null) { return; }

            _adornerLayer.LostMouseCapture -= AdornerLayer_LostMouseCapture;
            _adornerLayer.PreviewMouseMove -= AdornerLayer_MouseMove;
            _adornerLayer.PreviewMouseUp -= AdornerLayer_MouseUp;

            Mouse.OverrideCursor = null;

            _scrollTimer?.Stop();

            // Resets the flag so the next gesture can start a drag.
            _drag = false;

            (IDropTarget dropTarget, UIElement dropElement) specificDropTarget = GetSpecificDropTarget();
            IDropTarget dropTarget = specificDropTarget.dropTarget;

            // With no compatible overlapping target, the source is told the drag was aborted and
            // the last target gets a leave.
            if (dropTarget == null)
            {
                _currentDragSource.OnDragAborted();
                _currentDropTarget?.OnDragLeave(_currentDragElement.DataContext);
            }

            // The source chooses the end animation, given the chosen target or null.
            DropAnimation dropAnimation = _currentDragSource.OnDragEnd(dropTarget);

            _currentDropTarget = null;
            _adorner?.ReleaseMouseCapture();

            ExponentialEase easingMode = new ExponentialEase { EasingMode = EasingMode.EaseOut };

            if (dropAnimation == DropAnimation.SlideToStartPoint || dropAnimation == DropAnimation.SlideToDestinationPoint)
            {
                // SlideToStartPoint returns the adorner to the press point.
                // SlideToDestinationPoint maps the drop element's point at the negated layer
                // margin into scope coordinates, so that after the margin shift the copy's
                // top-left lands on the element's top-left. For example, a margin of (-30,-12)
                // maps (30,12) inside the element.
                Point slideToPoint = dropAnimation == DropAnimation.SlideToStartPoint ? _startPointRelativeToScope.Value : specificDropTarget.dropElement.TransformToAncestor(_currentScopeElement).Transform(new Point(_adornerLayer.Margin.Left * -1, _adornerLayer.Margin.Top * -1));
                DoubleAnimation opacityAnimationX = new DoubleAnimation { From = Canvas.GetLeft(_adorner), To = slideToPoint.X, Duration = _animationDuration, EasingFunction = easingMode };
                DoubleAnimation opacityAnimationY = new DoubleAnimation { From = Canvas.GetTop(_adorner), To = slideToPoint.Y, Duration = _animationDuration, EasingFunction = easingMode };

                _adorner.BeginAnimation(Canvas.LeftProperty, opacityAnimationX);
                _adorner.BeginAnimation(Canvas.TopProperty, opacityAnimationY);

                // Locals are captured because a new press can clear or overwrite the static fields
                // before the delayed callback runs.
                FrameworkElement adorner = _adorner;
                IDragSource dragSource = _currentDragSource;
                FrameworkElement dragElement = _currentDragElement;
                FrameworkElement scopeElement = _currentScopeElement;
                // After the animation duration, clearing the animations lets Left and Top fall
                // back to their set values.
                Dispatcher.CurrentDispatcher.DelayInvoke(_animationDuration, () =>
                {
                    adorner.BeginAnimation(Canvas.LeftProperty, null);
                    adorner.BeginAnimation(Canvas.TopProperty, null);

                    // For the destination slide, Drop happens only after the animation, with data
                    // fetched again from the source.
                    if (dropAnimation == DropAnimation.SlideToDestinationPoint && dropTarget != null)
                    {
                        Object dragData = dragSource.GetData(dragElement.DataContext);
                        dropTarget.Drop(dragData, dragElement, scopeElement);

                        (specificDropTarget.dropElement as FrameworkElement)?.BringIntoView();
                    }
                    // Clears only if no newer drag has replaced the adorner in the meantime.
                    if (_adorner == adorner)
                    {
                        ClearCapturedControls();
                    }
                });
            }
            else if (dropAnimation == DropAnimation.Shrink)
            {
                // Shrink scales the adorner from 1 to 0 around its centre, then cleans up after
                // the same delay.
                DoubleAnimation animation = new DoubleAnimation { From = 1.0, To = 0.0, Duration = _animationDuration, EasingFunction = easingMode };

                var transform = new ScaleTransform();
                _adorner.RenderTransform = transform;
                _adorner.RenderTransformOrigin = new Point(0.5, 0.5);

                transform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
                transform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);

                FrameworkElement adorner = _adorner;
                Dispatcher.CurrentDispatcher.DelayInvoke(_animationDuration, () =>
                {
                    transform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                    transform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                    if (_adorner == adorner)
                    {
                        ClearCapturedControls();
                    }
                });
            }
            else if (dropAnimation == DropAnimation.None)
            {
                // With no animation, the drop and cleanup happen immediately.
                _adorner.BeginAnimation(Canvas.LeftProperty, null);
                _adorner.BeginAnimation(Canvas.TopProperty, null);

                if (dropTarget != null)
                {
                    Object data = _currentDragSource.GetData(_currentDragElement.DataContext);
                    dropTarget.Drop(data, _currentDragElement, _currentScopeElement);
                }

                ClearCapturedControls();
            }
        }

        /// <summary>
        /// Keeps the painted copy sized to the element's drawn bounds and recomputes whether hit
        /// testing needs the layout size.
        /// </summary>
        private static void CurrentDragElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Rect rectBounds = VisualTreeHelper.GetDescendantBounds(_currentDragElement);
            if (rectBounds.Width != _currentDragElement.ActualWidth || rectBounds.Height != _currentDragElement.ActualHeight)
            {
                _adornerHitTestSizeOverride = new Size(_currentDragElement.ActualWidth, _currentDragElement.ActualHeight);
            }
            else
            {
                _adornerHitTestSizeOverride = null;
            }
            _adorner.Width = rectBounds.Width;
            _adorner.Height = rectBounds.Height;
        }

        /// <summary>
        /// Detaches the per-gesture handlers, empties and hides the adorner layer and nulls the
        /// drag references. The start point, settings, _drag and _currentDropTarget are left; the
        /// next press overwrites the fields it reads.
        /// </summary>
        private static void ClearCapturedControls()
        {
            if (_currentDragElement != null)
            {
                _currentDragElement.PreviewMouseMove -= CurrentDragElement_PreviewMouseMove;
                _currentDragElement.SizeChanged -= CurrentDragElement_SizeChanged;
            }
            if (_adornerLayer != null)
            {
                _adornerLayer.Children.Clear();
                _adornerLayer.Visibility = Visibility.Collapsed;
            }
            _adornerLayer = null;
            _adorner = null;
            _currentDragElement = null;
            _currentScopeElement = null;
            _scrollViewerElement = null;
            _currentDragSource = null;
            _currentDragData = null;
            _adornerHitTestSizeOverride = null;
        }

        /// <summary>
        /// Finds the compatible drop target that overlaps the adorner most. It hit-tests the scope
        /// with the adorner's rectangle in scope coordinates, does all the work in the filter
        /// callback and uses a result callback that just continues. For example, overlaps of 40x20
        /// = 800 and 10x30 = 300 pick the first.
        /// </summary>
        private static (IDropTarget dropTarget, UIElement dropElement) GetSpecificDropTarget()
        {
            Point adornerTopCorner = _adorner.TransformToAncestor(_currentScopeElement).Transform(new Point(0, 0));
            Size size = new Size(_adornerHitTestSizeOverride.HasValue ? _adornerHitTestSizeOverride.Value.Width : _adorner.ActualWidth, _adornerHitTestSizeOverride.HasValue ? _adornerHitTestSizeOverride.Value.Height : _adorner.ActualHeight);
            Rect adornerRect = new Rect(adornerTopCorner, size);

            double largestIntersection = Double.MinValue;
            IDropTarget specificDropTarget = null;
            UIElement specificDropElement = null;
            VisualTreeHelper.HitTest(
                _currentScopeElement,
                o =>
                {
                    // Elements without a compatible DropTarget are skipped, but their children are
                    // still visited, so nested targets are found.
                    IDropTarget dropTarget = GetDropTarget(o);
                    if (dropTarget == null || !dropTarget.CompatibleWithDragSource(_currentDragSource))
                    {
                        return HitTestFilterBehavior.ContinueSkipSelf;
                    }

                    // Disabled, invisible or non-hit-testable targets are pruned together with
                    // their subtree.
                    if (!(o is FrameworkElement frameworkElement) || !frameworkElement.IsEnabled || !frameworkElement.IsVisible || !frameworkElement.IsHitTestVisible)
                    {
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                    }

                    Point elementTopCorner = frameworkElement.TransformToAncestor(_currentScopeElement).Transform(new Point(0, 0));
                    Rect elementRect = new Rect(elementTopCorner, new Size(frameworkElement.ActualWidth, frameworkElement.ActualHeight));
                    // With no overlap, Intersect gives Rect.Empty, whose negative-infinite width
                    // and height multiply to positive infinity; the IsInfinity check excludes that
                    // case.
                    elementRect.Intersect(adornerRect);
                    double intersectionArea = elementRect.Width * elementRect.Height;
                    // The strict comparison means that on a tie the first target visited is kept.
                    if (intersectionArea > largestIntersection && !double.IsInfinity(intersectionArea))
                    {
                        largestIntersection = intersectionArea;
                        specificDropTarget = dropTarget;
                        specificDropElement = frameworkElement;
                    }

                    return HitTestFilterBehavior.Continue;
                },
        
                o => HitTestResultBehavior.Continue,

                new GeometryHitTestParameters(new RectangleGeometry(adornerRect))
            );

            return specificDropTarget == null ? (null, null) : (specificDropTarget, specificDropElement);
        }

        /// <summary>
        /// Each axis is checked separately against the system minimum drag distance. For example,
        /// with a minimum of 4, a move of (3,5) passes on Y.
        /// </summary>
        private static bool HasMouseMovedFarEnough(MouseEventArgs e)
        {
            Vector diff = _startPointRelativeToScope.Value - e.GetPosition(_currentScopeElement);

            return Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                   Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance;
        }
    }
}
