// Stand-in for Microsoft.Xaml.Behaviors (the XAML behaviors library, not served as a package here):
// the members the application's files call. A behavior attaches to one element and gets
// OnAttached / OnDetaching around that; it is compiled into App (it needs WPF).
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : DependencyObject
    {
        private readonly Type _associatedType;

        protected Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObjectBase { get; private set; }

        /// <summary>
        /// Attaches to the element; an element of another type, or a second element, is refused.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObjectBase)
            {
                return;
            }

            if (AssociatedObjectBase != null)
            {
                throw new InvalidOperationException("The behavior is attached to another element already.");
            }

            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"The behavior attaches to {_associatedType.Name} elements only.");
            }

            AssociatedObjectBase = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObjectBase = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected T AssociatedObject => (T)AssociatedObjectBase;
    }
}
