using System;

namespace Shared.Framework.Components
{
    /// <summary>
    /// An attribute that specifies the corresponding target object to
    /// begin listening weakly to events.  This is useful for cases where the
    /// event handler doesn't have a reason to keep track of the weak delegate to
    /// the weak event handler to unsubscribe when the target object is destroyed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event, Inherited = false, AllowMultiple = false)]
    public class WeakEventAttribute : Attribute
    {
        #region Construction
        /// <summary>
        /// Marks an event as listened to weakly without naming a target (the form 065 and 105 use).
        /// </summary>
        public WeakEventAttribute()
        {
        }

        /// <summary>
        /// Initializes a new instance of a WeakEventAttribute.
        /// </summary>
        /// <param name="weakEventTarget">The name of the parameter that the event can listen to weakly.</param>
        public WeakEventAttribute(string weakEventTarget)
        {
            // The name is required; a null name would give the attribute nothing to look up.
            if (weakEventTarget == null)
                throw new ArgumentNullException("weakEventTarget");
            _weakEventTarget = weakEventTarget;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the parameter name of the event handler passed in that can listen to an event weakly.
        /// </summary>
        public string WeakEventTarget
        {
            get { return _weakEventTarget; }
        }
        #endregion

        #region Private
        /// <summary>
        /// Set only in the constructor, so the value never changes after the attribute is built.
        /// </summary>
        string _weakEventTarget;
        #endregion
    }
}
