using ProFit.Framework.Components;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ProFit.Setup.ViewModel
{
    /// <summary>
    /// Base for the setup view models. Each instance subscribes to the static
    /// TranslationContext.ContextChanged event on construction, so the static event holds a
    /// reference to it until Dispose is called.
    /// </summary>
    public abstract class BaseViewModel : NotifyPropertyChanged, IDisposable
    {
        protected BaseViewModel()
        {
            // Subscribing here means every derived view model hears language changes without
            // wiring it up itself. The matching unsubscribe is in OnDispose, so an override of
            // OnDispose must call the base.
            TranslationContext.ContextChanged += TranslationManager_ContextChanged;
        }

        private void TranslationManager_ContextChanged(object sender, EventArgs e)
        {
            LanguageChange();
        }

        /// <summary>
        /// Override to refresh text that depends on the current language. It runs on each
        /// translation context change and does nothing by default.
        /// </summary>
        protected virtual void LanguageChange()
        {
        }

        public virtual string DisplayName { get; protected set; }

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Cafe Testing")]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
#pragma warning disable S2201 // Return values from functions without side effects should not be ignored
                else
                    Debug.Fail(msg);
#pragma warning restore S2201 // Return values from functions without side effects should not be ignored
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown, or if a Debug.Fail() is used
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might 
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        #region IDisposable Members

        /// <summary>Invoked when this object is being removed from the application
        /// and will be subject to garbage collection.</summary>
        public void Dispose()
        {
            // Dispose only forwards to OnDispose. A subclass that overrides OnDispose without
            // calling the base leaves the static event handler attached.
            OnDispose();
        }

        /// <summary>
        /// Child classes can override this method to perform 
        /// clean-up logic, such as removing event handlers.
        /// </summary>
        protected virtual void OnDispose()
        {
            // Removing the handler releases the reference that the static event keeps to this view
            // model.
            TranslationContext.ContextChanged -= TranslationManager_ContextChanged;
        }
        #endregion
    }
}
