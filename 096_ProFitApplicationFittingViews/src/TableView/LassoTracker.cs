/*
 * Rubber-band (lasso) selection in WPF, driven by attached properties. Setting LassoGroup on a
 * container attaches a TrackingInfo to it, and setting SelectableObject on a descendant hooks that
 * descendant's left mouse button press. A press walks up the visual tree to the nearest
 * TrackingInfo. That TrackingInfo records the bounds of every visible selectable descendant in
 * container coordinates, asks the monitor whether to start, and then captures the mouse on the
 * container. Each mouse move reports the elements under the drag rectangle, and button release or
 * lost capture ends the lasso and unhooks the container handlers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.TableView
{
    public class LassoTracker
    {
        /// <summary>
        /// Monitor contract: OnBeginLasso can refuse a lasso by returning false,
        /// OnLassoedElementsChanged always receives the complete current set rather than a change,
        /// and OnEndLasso gets abort true only when capture was lost mid-lasso.
        /// </summary>
        public interface ILassoGroupMonitor
        {
            bool OnBeginLasso(FrameworkElement startElem,
                              bool Shift, bool Ctrl);
            void OnLassoedElementsChanged(List<FrameworkElement> elements);
            void OnEndLasso(bool abort);
        }

        public static readonly DependencyProperty LassoGroupProperty =
            DependencyProperty.RegisterAttached(
                "LassoGroup",
                typeof(ILassoGroupMonitor),
                typeof(LassoTracker),
                new UIPropertyMetadata(null, OnLassoGroupPropertyChanged));
        public static ILassoGroupMonitor GetLassoGroup(DependencyObject obj)
        {
            return obj.GetValue(LassoGroupProperty) as ILassoGroupMonitor;
        }
        public static void SetLassoGroup(DependencyObject obj,
                                         ILassoGroupMonitor value)
        {
            obj.SetValue(LassoGroupProperty, value);
        }
        /// <summary>
        /// Each non-null assignment builds a new TrackingInfo, so the element must be a
        /// FrameworkElement or the cast below throws.
        /// </summary>
        public static void OnLassoGroupPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Clearing the group removes the tracking info too, so GetParentTrackingInfo no longer
            // stops at this element.
            if (e.NewValue == null)
            {
                SetTrackingInfo(d, null);
                return;
            }

            var elem = (FrameworkElement)d;
            var info = new TrackingInfo(
                elem, e.NewValue as ILassoGroupMonitor);
            SetTrackingInfo(d, info);
        }



        /// <summary>
        /// No change callback; this value is the marker that GetParentTrackingInfo searches for on
        /// the way up the tree.
        /// </summary>
        public static readonly DependencyProperty TrackingInfoProperty =
            DependencyProperty.RegisterAttached(
                "TrackingInfo",
                typeof(TrackingInfo),
                typeof(LassoTracker));
        public static TrackingInfo GetTrackingInfo(DependencyObject obj)
        {
            return obj.GetValue(TrackingInfoProperty) as TrackingInfo;
        }

        public static void SetTrackingInfo(DependencyObject obj, TrackingInfo value)
        {
            obj.SetValue(TrackingInfoProperty, value);
        }

        // This tracks an individual element that is itself lassoable.
        public static readonly DependencyProperty SelectableObjectProperty =
            DependencyProperty.RegisterAttached(
                "SelectableObject",
                typeof(object),
                typeof(LassoTracker),
                new UIPropertyMetadata(null, OnSelectableObjectChanged));
        public static object GetSelectableObject(DependencyObject obj)
        {
            return obj.GetValue(SelectableObjectProperty);
        }
        public static void SetSelectableObject(DependencyObject obj,
                                               object value)
        {
            obj.SetValue(SelectableObjectProperty, value);
        }
        public static void OnSelectableObjectChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var elem = (FrameworkElement)d;
            if (e.NewValue == null)
            {
                // Clearing the value unhooks the press handler, so the element can no longer start
                // a lasso.
                elem.MouseLeftButtonDown -= OnSelectableObjectMouseDown;
                return;
            }

            elem.MouseLeftButtonDown += OnSelectableObjectMouseDown;
        }

        //
        // This just routes the MouseLeftButtonDown event from a selectable
        // object to the tracking info for its parent.
        //
        public static void OnSelectableObjectMouseDown(
            object o, MouseButtonEventArgs args)
        {
            FrameworkElement elem = (FrameworkElement)o;
            // Expects an ancestor (or the element itself) with LassoGroup set, since the result is
            // used without a null check.
            var info = GetParentTrackingInfo(elem);
            // Taking the point relative to the top-level element puts it in the same coordinate
            // space as the rectangles in SelectableElementMap.
            var pt = args.GetPosition(info.TopLevelElement);
            info.OnMouseDown(elem, pt);
        }

        public static TrackingInfo GetParentTrackingInfo(
            DependencyObject elem)
        {
            // The search starts at elem itself and then moves to visual parents, so the nearest
            // host wins; it returns null once it passes the root.
            while (elem != null)
            {
                var info = GetTrackingInfo(elem);
                if (info != null)
                    return info;

                elem = VisualTreeHelper.GetParent(elem);
            }
            return null;
        }

        /// <summary>
        /// Per-container lasso state: the monitor, the start point, the element-to-rectangle map
        /// and the start element, which is null whenever no lasso is in progress.
        /// </summary>
        public class TrackingInfo
        {
            public FrameworkElement TopLevelElement { get; private set; }
            public TrackingInfo(FrameworkElement topLevelElement,
                                ILassoGroupMonitor lassoGroup)
            {
                TopLevelElement = topLevelElement;
                _lassoGroup = lassoGroup;
            }
            

            public void OnMouseDown(FrameworkElement elem,
                                    Point startPoint)
            {
                _lassoStartElement = elem;
                _startPoint = startPoint;
                // The map is built at press time, before the monitor is asked, so the rectangles
                // reflect the layout when the press happened and are not measured again during the
                // drag.
                BuildDictionaryOfSelectableObjectsInGroup();

                // Modifier keys are read once, from the keyboard state at the moment of the press.
                bool Shift = ((Keyboard.Modifiers & ModifierKeys.Shift)
                                    == ModifierKeys.Shift);
                bool Ctrl = ((Keyboard.Modifiers & ModifierKeys.Control)
                                    == ModifierKeys.Control);

                bool wasBeginSelectionValid = _lassoGroup.OnBeginLasso(elem, Shift, Ctrl);
                if (wasBeginSelectionValid)
                {
                    // The start element is reported as a one-element set at once, so the monitor
                    // has a selection even if the mouse never moves.
                    _lassoGroup.OnLassoedElementsChanged(
                        new List<FrameworkElement>
                    {
                        _lassoStartElement
                    });

                    // Capturing on the top-level element keeps move and release events coming here
                    // even when the pointer leaves it.
                    TopLevelElement.CaptureMouse();
                    TopLevelElement.MouseMove += OnTopLevelElementMouseMove;
                    TopLevelElement.LostMouseCapture +=
                            OnTopLevelElementLostMouseCapture;
                    TopLevelElement.MouseLeftButtonUp +=
                            OnTopLevelElementMouseLeftButtonUp;
                }
                else
                {
                    // After a refused start, null keeps a later LostMouseCapture from calling
                    // EndLasso.
                    _lassoStartElement = null;
                }
            }

            private void OnTopLevelElementMouseLeftButtonUp(
                    object sender, MouseButtonEventArgs e)
            {
                // EndLasso runs before the capture is released: it unhooks LostMouseCapture and
                // clears the start element, so releasing capture is not reported as an abort.
                EndLasso(abort: false);
                TopLevelElement.ReleaseMouseCapture();
            }

            private void OnTopLevelElementLostMouseCapture(
                    object sender, MouseEventArgs e)
            {
                // We only want to abort if we (unexpectedly) lost capture
                // while mid-selection.
                if (_lassoStartElement != null)
                {
                    EndLasso(abort: true);
                }
            }

            private void OnTopLevelElementMouseMove(
                    object sender, MouseEventArgs e)
            {
                var endPoint2 = e.GetPosition(TopLevelElement);
                // Rect built from two points normalises the order, so a drag up and to the left
                // also works; for example, a start of (50,40) and a current point of (10,20) give
                // X=10, Y=20, width 40, height 20.
                var rect = new Rect(_startPoint, endPoint2);
                List<FrameworkElement> elems =
                        new List<FrameworkElement>();

                // The set is rebuilt from scratch on every move, and elements that are only partly
                // covered count as well.
                foreach(var elemInDict in SelectableElementMap.Keys)
                {
                    var rectElem = SelectableElementMap[elemInDict];
                    if (rect.IntersectsWith(rectElem))
                    {
                        elems.Add(elemInDict);
                    }
                }

                // The monitor is notified on every move, even when the set is the same as last
                // time.
                _lassoGroup.OnLassoedElementsChanged(elems);
            }

            /// <summary>
            /// Handlers are removed and the start element is cleared before the monitor is told, so
            /// no further move or capture events reach this lasso.
            /// </summary>
            private void EndLasso(bool abort)
            {
                TopLevelElement.MouseMove -=
                        OnTopLevelElementMouseMove;
                TopLevelElement.LostMouseCapture -=
                        OnTopLevelElementLostMouseCapture;
                TopLevelElement.MouseLeftButtonUp -=
                        OnTopLevelElementMouseLeftButtonUp;
                _lassoStartElement = null;
                _lassoGroup.OnEndLasso(abort);
            }

            readonly ILassoGroupMonitor _lassoGroup;
            FrameworkElement _lassoStartElement;

            Point _startPoint;

            // Builds a map between FrameworkElement and their corresponding
            // Rect only in the coordinates of the top level element.
            public Dictionary<FrameworkElement, Rect>
                    SelectableElementMap { get; private set; }
            void BuildDictionaryOfSelectableObjectsInGroup()
            {
                // A new map is made on each press, so elements added or removed since the last
                // lasso are picked up.
                SelectableElementMap =
                            new Dictionary<FrameworkElement, Rect>();
                AddSelectableChildrenToDictionary(TopLevelElement);
                _rectTopLevelElement = new Rect(
                    new Point(0, 0),
                    new Point(TopLevelElement.ActualWidth,
                              TopLevelElement.ActualHeight));
            }

            Rect _rectTopLevelElement;

            /// <summary>
            /// Depth-first walk over the whole visual subtree. Selectable elements nested inside
            /// other selectable elements are visited too, and invisible ones get no entry, so they
            /// cannot be lassoed.
            /// </summary>
            private void AddSelectableChildrenToDictionary(
                    DependencyObject obj)
            {
                if (GetSelectableObject(obj) != null)
                {
                    // Any element carrying SelectableObject must be a FrameworkElement, or this
                    // cast throws.
                    var elem = (FrameworkElement)obj;
                    if (elem.IsVisible)
                    {
                        // Only the top-left and bottom-right corners are mapped into top-level
                        // coordinates, and the rectangle spans those two points.
                        var pt1 = elem.TranslatePoint(new Point(0, 0), TopLevelElement);
                        var pt2 = elem.TranslatePoint(new Point(
                            elem.ActualWidth, elem.ActualHeight), TopLevelElement);
                        Rect rect = new Rect(pt1, pt2);
                        SelectableElementMap.Add(elem, rect);
                    }
                }

                int count = VisualTreeHelper.GetChildrenCount(obj);
                for (int i = 0; i < count; i++)
                {
                    AddSelectableChildrenToDictionary(
                            VisualTreeHelper.GetChild(obj, i));
                }
            }
        }
    }
}
