using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// An automation peer that reports the element's visual descendants to UI automation clients:
    /// every framework element below it, or, given a list of types, only those of these types (a
    /// reported element's own descendants are reported through its peer).
    /// </summary>
    public class GenericAutomationPeer : FrameworkElementAutomationPeer
    {
        private readonly IList<Type> _reportedTypes;

        public GenericAutomationPeer(FrameworkElement owner) : this(owner, null)
        {
        }

        public GenericAutomationPeer(FrameworkElement owner, IList<Type> reportedTypes) : base(owner)
        {
            _reportedTypes = reportedTypes;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            var children = new List<AutomationPeer>();
            AddChildren(Owner, children);
            return children;
        }

        private void AddChildren(DependencyObject parent, List<AutomationPeer> children)
        {
            var count = parent is Visual ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is UIElement element && IsReported(element))
                {
                    var peer = UIElementAutomationPeer.CreatePeerForElement(element);
                    if (peer != null)
                    {
                        children.Add(peer);
                        continue;
                    }
                }

                AddChildren(child, children);
            }
        }

        private bool IsReported(UIElement element)
        {
            return _reportedTypes == null
                ? element is FrameworkElement
                : _reportedTypes.Any(t => t.IsInstanceOfType(element));
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }
    }
}
