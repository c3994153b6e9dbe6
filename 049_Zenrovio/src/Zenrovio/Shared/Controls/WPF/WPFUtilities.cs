/*
 * Helpers that walk the WPF visual and logical trees, place a window over an element, and set
 * rendering options. Upward searches share GetParent, which prefers the visual parent and falls
 * back to the logical one, so a walk can cross into elements that only one tree links. Downward
 * searches go breadth first through VisualTreeHelper and are lazy iterators, yielding as they
 * find, so a caller that stops early does not walk the whole tree.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// Searches of the visual and logical trees, window placement and rendering helpers.
    /// </summary>
    public static class WPFUtilities
    {
        /// <summary>
        /// Centres the window on the element's area on screen.
        /// </summary>
        public static void CenterWindowOnElement(Window window, FrameworkElement element)
        {
            // An element outside any presentation source has no screen position and PointToScreen
            // would throw, so the window stays where it is.
            if (window == null || element == null || PresentationSource.FromVisual(element) == null)
            {
                return;
            }

            var topLeft = element.PointToScreen(new Point(0, 0));
            var bottomRight = element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight));
            var source = PresentationSource.FromVisual(element);
            if (source?.CompositionTarget != null)
            {
                // PointToScreen returns device pixels, and TransformFromDevice turns them into the
                // device-independent units that Window.Left and Top use. Example: at 150% scaling,
                // device x 300 becomes 200.
                topLeft = source.CompositionTarget.TransformFromDevice.Transform(topLeft);
                bottomRight = source.CompositionTarget.TransformFromDevice.Transform(bottomRight);
            }

            // Element centre minus half the window size. Example: an element spanning 100 to 500
            // with a 200-wide window gives Left = 200. ActualWidth is 0 before the window is laid
            // out, which puts its corner at the centre.
            window.Left = (topLeft.X + bottomRight.X - window.ActualWidth) / 2;
            window.Top = (topLeft.Y + bottomRight.Y - window.ActualHeight) / 2;
        }

        /// <summary>
        /// Renders the visual's window in software.
        /// </summary>
        public static void DisableHardwareAcceleration(Visual visual)
        {
            if (visual != null && PresentationSource.FromVisual(visual) is HwndSource source)
            {
                source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            }
        }

        /// <summary>
        /// The rendering tier of this machine (0 software, 1 partial, 2 full hardware).
        /// </summary>
        public static int GetRenderingTier()
        {
            // RenderCapability.Tier holds the tier in its high word, so shifting right by 16 gives
            // 0, 1 or 2.
            return RenderCapability.Tier >> 16;
        }

        public static DependencyObject FindVisualAncestor(this DependencyObject start, Func<object, bool> match)
        {
            // The start itself is never tested: the walk begins at its parent and returns the
            // nearest match, or null after the root.
            for (var current = start == null ? null : GetParent(start); current != null; current = GetParent(current))
            {
                if (match(current))
                {
                    return current;
                }
            }

            return null;
        }

        public static T FindVisualAncestorByType<T>(this DependencyObject start) where T : DependencyObject
        {
            return (T)FindVisualAncestor(start, x => x is T);
        }

        public static T FindLogicalAncestorByType<T>(this DependencyObject start) where T : DependencyObject
        {
            // Unlike the other upward searches, this one follows only the logical tree.
            for (var current = start == null ? null : LogicalTreeHelper.GetParent(start); current != null; current = LogicalTreeHelper.GetParent(current))
            {
                if (current is T found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The outermost ancestor of the type, the start itself counting.
        /// </summary>
        public static T FindTopmostAncestorOfType<T>(this DependencyObject start) where T : DependencyObject
        {
            // The start counts, and each later match overwrites it, so the last one found on the
            // way up is the outermost. The result is null when neither the start nor any ancestor
            // is a T.
            T found = start as T;
            for (var current = start == null ? null : GetParent(start); current != null; current = GetParent(current))
            {
                if (current is T t)
                {
                    found = t;
                }
            }

            return found;
        }

        public static DependencyObject FindVisualRoot(this DependencyObject start)
        {
            var current = start;
            // Keeps the last node reached through GetParent; a start with no parent is its own
            // root, and null gives null.
            for (var parent = current == null ? null : GetParent(current); parent != null; parent = GetParent(parent))
            {
                current = parent;
            }

            return current;
        }

        /// <summary>
        /// The first descendant, breadth first, that matches.
        /// </summary>
        public static DependencyObject FindVisualDescendant(this DependencyObject start, Func<object, bool> match)
        {
            return FindVisualDescendants(start, match).FirstOrDefault();
        }

        public static T FindVisualDescendantByType<T>(this DependencyObject start) where T : DependencyObject
        {
            return (T)FindVisualDescendant(start, x => x is T);
        }

        public static IEnumerable<DependencyObject> FindVisualDescendants(this DependencyObject start, Func<object, bool> match)
        {
            if (start == null)
            {
                yield break;
            }

            var queue = new Queue<DependencyObject>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                // Only a Visual or Visual3D can be asked for children, so any other
                // DependencyObject is treated as a leaf. Children are enqueued whether or not they
                // match, so matches below a match are found too.
                var count = current is Visual || current is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetChildrenCount(current) : 0;
                for (var i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (match(child))
                    {
                        yield return child;
                    }

                    queue.Enqueue(child);
                }
            }
        }

        public static IEnumerable<T> FindVisualDescendants<T>(this DependencyObject start) where T : DependencyObject
        {
            return FindVisualDescendants(start, x => x is T).Cast<T>();
        }

        /// <summary>
        /// Descendants of the type at most maxDepth levels below the start.
        /// </summary>
        public static IEnumerable<T> FindVisualDescendants<T>(this DependencyObject start, int maxDepth) where T : DependencyObject
        {
            // Depth counts whole levels: maxDepth 1 yields only direct children and 0 yields
            // nothing. A null start yields nothing because it is not a Visual.
            var level = new List<DependencyObject> { start };
            for (var depth = 0; depth < maxDepth && level.Count > 0; depth++)
            {
                var next = new List<DependencyObject>();
                foreach (var parent in level.Where(p => p is Visual || p is System.Windows.Media.Media3D.Visual3D))
                {
                    for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                    {
                        var child = VisualTreeHelper.GetChild(parent, i);
                        if (child is T found)
                        {
                            yield return found;
                        }

                        next.Add(child);
                    }
                }

                level = next;
            }
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            // A Visual with no visual parent falls back to its logical parent. Anything that is
            // not a Visual, such as a FrameworkContentElement, is followed only through the
            // logical tree.
            return child is Visual || child is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child)
                : LogicalTreeHelper.GetParent(child);
        }
    }
}
